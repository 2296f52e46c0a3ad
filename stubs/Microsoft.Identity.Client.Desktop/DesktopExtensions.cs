// Stand-in for Microsoft.Identity.Client.Desktop, which is not served: hands the desktop features on to
// the served Microsoft.Identity.Client.Broker (the Windows account broker).
using Microsoft.Identity.Client.Broker;

namespace Microsoft.Identity.Client.Desktop
{
	public static class DesktopExtensions
	{
		public static PublicClientApplicationBuilder WithWindowsDesktopFeatures(this PublicClientApplicationBuilder builder, BrokerOptions brokerOptions)
		{
			return builder.WithBroker(brokerOptions);
		}
	}
}
