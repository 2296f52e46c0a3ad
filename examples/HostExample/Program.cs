// Does the host application's part, through the host stand-in in stubs/HostSdk: loads the plug-in, hands it
// a context and runs its output on the recording given on the command line.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace HostExample
{
	/// <summary>
	/// A single object serves as app context, plug-in context (PluginContext returns this) and
	/// output listener, so LoadModules and RunOutputAsync get the same instance.
	/// </summary>
	sealed class HostContext : IAppContextProvider, IPluginContext, IOutputListener
	{
		public string SettingsDirectory { get; } = Path.Combine(Path.GetTempPath(), "HostExample", "Teams");
		public IPluginContext PluginContext => this;
		/// <summary>
		/// PluginDialog centers its window on the screen when it is given a zero handle.
		/// </summary>
		public IntPtr GetParentWindowHwnd() => IntPtr.Zero;
		public string GetServerEnvironment() => "Production";
		public string GetProductName() => "HostExample";
		public void ReportOutputProgress(int percentComplete, int fileIndex) => Console.WriteLine($"progress: {percentComplete} %");
	}

	static class Program
	{
		static int Main(string[] args)
		{
			// Exit codes are 2 for bad arguments, 1 when the output throws, and 0 otherwise.
			if (args.Length != 1 || !File.Exists(args[0]))
			{
				Console.Error.WriteLine("usage: HostExample.exe RECORDING");
				return 2;
			}

			var host = new HostContext();
			var plugin = new Teams.TeamsPlugin();
			Console.WriteLine($"plug-in: {plugin.Name} {plugin.Id}, icon {plugin.PluginIcon.Width}x{plugin.PluginIcon.Height}");
			// Single and the cast sit outside the try, so a plug-in that returns zero, several or
			// another kind of module ends the process unhandled.
			var output = (TechSmithOutput)plugin.LoadModules(host, "output").Single();

			var recording = new FileMetadata { FilePath = Path.GetFullPath(args[0]), FileSize = new FileInfo(args[0]).Length, Dimensions = new System.Windows.Size(1920, 1080) };
			try
			{
				// A console app has no synchronization context, so this blocking wait cannot
				// deadlock. GetResult rethrows the original exception rather than an
				// AggregateException.
				var result = output.RunOutputAsync(new[] { recording }, host, CancellationToken.None).GetAwaiter().GetResult();
				Console.WriteLine($"result: {result.Result}; message: {result.Message}; url: {result.ClipboardData}");
				return 0;
			}
			catch (Exception ex)
			{
				Console.WriteLine($"output ended with {ex.GetType().FullName}: {ex.Message}");
				return 1;
			}
		}
	}
}
