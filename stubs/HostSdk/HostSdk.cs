// Stand-in for the host application's plug-in SDK (the TechSmith.ExtensibilityFramework namespaces).
// The host itself is not rebuilt: this holds only the members the plug-in uses, plus the public calls a
// host makes to hand in its context, get the modules and run an output.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TechSmith.ExtensibilityFramework.Plugins;

namespace TechSmith.ExtensibilityFramework
{
	/// <summary>
	/// What the host hands a plug-in: where its settings live and the context of the running host.
	/// </summary>
	public interface IAppContextProvider
	{
		string SettingsDirectory { get; }
		IPluginContext PluginContext { get; }
	}

	public interface IFeatureModule
	{
		string ModuleId { get; }
	}
}

namespace TechSmith.ExtensibilityFramework.Plugins
{
	public interface IPluginContext
	{
		IntPtr GetParentWindowHwnd();
		string GetServerEnvironment();
		string GetProductName();
	}

	public abstract class TechSmithPlugin
	{
		public abstract string Id { get; }
		public abstract string Name { get; }
		public abstract Icon PluginIcon { get; }
		public IAppContextProvider ContextProvider { get; private set; }

		protected abstract IEnumerable<IFeatureModule> CreateModules(string moduleId);

		/// <summary>
		/// Called by the host: hands in its context, then asks for the plug-in's modules.
		/// </summary>
		public IEnumerable<IFeatureModule> LoadModules(IAppContextProvider contextProvider, string moduleId)
		{
			ContextProvider = contextProvider;
			return CreateModules(moduleId);
		}
	}
}

namespace TechSmith.ExtensibilityFramework.Plugins.Output
{
	public enum OutputResult
	{
		Success,
		Cancelled,
		Error,
	}

	public sealed class OutputResultInfo
	{
		public OutputResult Result { get; set; }
		public string Message { get; set; }
		public Action OpenOutputDestinationAction { get; set; }
		public string ClipboardData { get; set; }
		public IList<string> OutputLocations { get; set; }
	}

	public sealed class FileMetadata
	{
		public string FilePath { get; set; }
		public long FileSize { get; set; }
		public System.Windows.Size Dimensions { get; set; }
	}

	public interface IOutputListener
	{
		void ReportOutputProgress(int percentComplete, int fileIndex);
	}

	public abstract class TechSmithOutput : IFeatureModule
	{
		readonly IAppContextProvider _appContextProvider;

		protected TechSmithOutput(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId)
		{
			_appContextProvider = appContextProvider;
			ModuleId = moduleId;
			Directory.CreateDirectory(SettingsDirectory);
		}

		public string ModuleId { get; }
		public string SettingsDirectory => _appContextProvider.SettingsDirectory;
		public IPluginContext PluginContext => _appContextProvider.PluginContext;
		public virtual bool CanCancel => false;
		public virtual bool CanReportProgress => false;
		protected OutputResultInfo CancelledResult => new OutputResultInfo { Result = OutputResult.Cancelled };

		protected abstract Task<OutputResultInfo> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken);

		/// <summary>
		/// Called by the host with the finished recording.
		/// </summary>
		public Task<OutputResultInfo> RunOutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken)
		{
			return OutputAsync(files, listener, cancelToken);
		}
	}
}
