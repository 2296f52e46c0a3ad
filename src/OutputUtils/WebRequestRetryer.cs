using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace OutputUtils
{
    /// <summary>
    /// Class to manage deciding when to retry a web request, along with showing requests
    /// </summary>
    internal static class WebRequestRetryer
    {
        // How many retries to attempt before throwing for the user to retry
        private const int MaxRetries = 5;

        /// <summary>Set error message box strings</summary>
        /// <param name="title">title text</param>
        /// <param name="body">body text</param>
        public static void SetErrorText(string title, string body)
        {
            // These are shared by all callers and should be set before any request can fail.
            _errorTitle = title;
            _errorBody = body;
        }

        /// <summary>
        /// Get data from a URI with retry logic
        /// </summary>
        /// <param name="request">request method that should be made</param>
        /// <param name="cancelToken">CancellationToken to cancel</param>
        /// <returns>HttpResponseMessage or null if the operation was cancelled</returns>
        public static async Task<HttpResponseMessage> DoRequestAsync(Func<Task<HttpResponseMessage>> request, CancellationToken cancelToken)
        {
            // Identifies this call as the owner of the prompt; a thread id would not, since the
            // awaits below resume on arbitrary pool threads.
            var callId = Interlocked.Increment(ref _lastCallId);
            try
            {
                for (var curRetryCount = 0; curRetryCount < MaxRetries; ++curRetryCount)
                {
                    var isLastTry = curRetryCount == MaxRetries - 1;
                    try
                    {
                        return await request().ConfigureAwait(false);
                    }
                    catch (HttpRequestException)
                    {
                        // The wait is 2^n seconds plus 0–1000 ms of jitter: 1–2, 2–3, 4–5 and 8–9 s.
                        // Cancellation during the wait escapes as TaskCanceledException.
                        if (!isLastTry) await Task.Delay((1 << curRetryCount) * 1000 + new Random().Next(1001), cancelToken);
                    }
                    catch (TaskCanceledException)
                    {
                        // A TaskCanceledException without token cancellation is a timeout, so it is
                        // retried like a network failure.
                        if (!cancelToken.IsCancellationRequested && !isLastTry) await Task.Delay((1 << curRetryCount) * 1000 + new Random().Next(1001), cancelToken);
                    }

                    // Any other exception escapes uncaught.
                    // Otherwise let this go through the whole loop
                    if (cancelToken.IsCancellationRequested) break;

                    if (isLastTry)
                    {
                        // Other calls block here while the owner's box is open, then reuse its
                        // answer.
                        if (ShowOrWaitForErrorMessageBox(callId))
                        {
                            // The loop's ++ then makes this 1, so later rounds make 4 attempts, with
                            // waits starting at 2 s.
                            curRetryCount = 0;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // Reached when cancelled or when the user chose not to retry.
                return null;
            }
            finally
            {
                // However this call ends (success, cancel, the user's No or an escaping exception),
                // it releases the prompt it owns, so a later failure prompts again.
                lock (ThreadLock)
                {
                    if (_masterCallId == callId) _masterCallId = -1;
                }
            }
        }

        /// <summary>
        /// Show a dialog box to the user with options retry or cancel, or wait
        /// until another thread has shown one for them, waiting for a response.
        /// Display code which handles the errors from the web request - should
        /// not include the prefix "Error: "
        /// </summary>
        /// <returns>the owner's answer, read under the lock: true to retry</returns>
        private static bool ShowOrWaitForErrorMessageBox(int callId)
        {
            lock (ThreadLock)
            {
                // Show a new message box if there's:
                // 1. No owning call yet, OR
                // 2. This call already was the owner and attempted again.
                if (_masterCallId == -1 || _masterCallId == callId)
                {
                    _masterCallId = callId;
                    _shouldRetry = MessageBox.Show(_errorBody, _errorTitle,
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                }
                return _shouldRetry;
            }
        }

        /// <summary>
        /// -1 means no call currently owns the prompt.
        /// </summary>
        private static int _masterCallId = -1;
        private static int _lastCallId;
        private static readonly object ThreadLock = new object();

        private static bool _shouldRetry;
        private static string _errorTitle;
        private static string _errorBody;
    }
}
