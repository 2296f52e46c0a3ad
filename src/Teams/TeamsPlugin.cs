/*
 * Registers a host plugin shown as Microsoft Teams, with a fixed identifier, an icon read from an
 * embedded resource and a single TeamsOutput feature module built from the context provider.
 */
using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Teams
{
  public sealed class TeamsPlugin : TechSmithPlugin
  {
    public override string Id
    {
      // Once in the real world, this must never change for this type of plugin.
      get { return "{5147F54B-C590-4666-9EC4-DBAF293C9061}"; }
    }

    public override string Name
    {
      get { return "Microsoft Teams"; }
    }

    public override Icon PluginIcon
    {
      get
      {
        // The icon is built while the resource stream is still open, and the stream is disposed
        // when the getter returns.
        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MicrosoftTeams.Teams.ico"))
        {
          return new Icon(stream);
        }
      }
    }

    protected override IEnumerable<IFeatureModule> CreateModules(string moduleId)
    {
      return new List<IFeatureModule> { new TeamsOutput(this, ContextProvider, moduleId) };
    }
  }
}
