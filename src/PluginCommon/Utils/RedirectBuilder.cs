using System;
using System.Linq;

namespace PluginCommon.Utils
{
    /// <summary>
    /// A server environment of the host, with the address of its redirect service.
    /// </summary>
    public sealed class Server
    {
        // The maker's redirect service addresses are not part of this code base: these are placeholders.
        public static readonly Server Production = new Server("Production", "https://redirect.example.com/");
        public static readonly Server Staging = new Server("Staging", "https://redirect-staging.example.com/");
        public static readonly Server Development = new Server("Development", "https://redirect-dev.example.com/");

        private Server(string name, string redirectBase)
        {
            Name = name;
            RedirectBase = redirectBase;
        }

        public string Name { get; }
        internal string RedirectBase { get; }

        /// <summary>
        /// Reads an environment name, ignoring case; an unknown or empty name is Production.
        /// </summary>
        public static Server FromString(string environment)
        {
            return new[] { Staging, Development }.FirstOrDefault(server => string.Equals(server.Name, environment, StringComparison.OrdinalIgnoreCase)) ?? Production;
        }
    }

    /// <summary>
    /// Builds the links that open a help or product page through a server's redirect service.
    /// </summary>
    public static class RedirectBuilder
    {
        public static string GetRedirectUrl(Server server, string target, string productName, string productVersion)
        {
            return server.RedirectBase + "redirect?target=" + Uri.EscapeDataString(target ?? "") +
                   "&product=" + Uri.EscapeDataString(productName ?? "") +
                   "&ver=" + Uri.EscapeDataString(productVersion ?? "");
        }
    }
}
