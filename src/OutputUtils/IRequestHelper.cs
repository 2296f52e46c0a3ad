using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace OutputUtils
{
    /// <summary>
    /// Interfaces for <see cref="RequestHelper"/>
    /// </summary>
    public interface IRequestHelper : IDisposable
    {
        /// <summary>
        /// Authenticate requests with an access token
        /// </summary>
        /// <param name="accessToken">access to be included in request headers</param>
        void AuthenticateRequests(string accessToken);

        /// <summary>
        /// Generic method for handling GET requests to Microsoft Teams
        /// Uses the base Uri and endpoint to construct the request, adds necessary headers and attempts the request
        /// </summary>
        /// <param name="endpoint">The end piece of the request uri</param>
        /// <returns>Asynchronous task containing the serialized response</returns>
        Task<string> SendGetRequestAsync(string endpoint);

        /// <summary>
        /// Gets the current <see cref="HttpClient"/>.  This is used by the <see cref="ApiErrorCodeManager"/> to get an HttpClient so
        /// that is shares the same cookies.
        /// </summary>
        /// <returns>The current <see cref="HttpClient"/>used by the various requests.</returns>
        HttpClient GetHttpClient();
        
        /// <summary>
        /// Generic method for handling GET requests to Microsoft Teams
        /// Uses the base Uri and endpoint to construct the request, adds necessary headers and attempts the request
        /// Response is returned as a <see cref="HttpResponseMessage"/>
        /// </summary>
        /// <param name="endpoint">The end piece of the request uri</param>
        /// <returns>Asynchronous task containing the http response</returns>
        Task<HttpResponseMessage> SendGetRequestResponseMessageAsync(string endpoint);
    }
}
