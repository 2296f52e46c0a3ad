using System;
using Teams.Graph;

namespace Teams
{
	/// <summary>
	/// The plug-in's Azure AD public client: signs in through the Windows broker and asks for the delegated
	/// Graph permissions that the Teams calls need.
	/// </summary>
	public sealed class TeamsClientApplication : GraphClientApplication
	{
		public TeamsClientApplication(string authFilePath, Func<IntPtr> getParentWindow) : base(authFilePath, getParentWindow)
		{
		}

		// The real app registration id is not in this code base: this placeholder must be replaced by the
		// id of the registered Microsoft Teams output application.
		public override string ClientId => "5c1a9f3e-7d2b-4e8a-9b61-0f3d2c4a8e17";

		// The Windows broker's redirect URI form for desktop apps.
		public override string RedirectUri => "ms-appx-web://microsoft.aad.brokerplugin/" + ClientId;

		public override string[] Scopes => new[]
		{
			"User.Read",
			"Team.ReadBasic.All",
			"Channel.ReadBasic.All",
			"Chat.ReadWrite",
			"ChannelMessage.Send",
			"ChatMessage.Send",
			"Files.ReadWrite.All",
		};
	}
}
