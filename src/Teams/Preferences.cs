using Teams.ViewModels;

namespace Teams
{
	/// <summary>
	/// What TeamSettings.xml remembers: the signed-in account, its organization and the last destination.
	/// </summary>
	public sealed class Preferences
	{
		public string UserPrincipalName { get; set; }
		public string UserId { get; set; }
		public string OrganizationName { get; set; }
		/// <summary>
		/// Channel by default, like the dialog's initially checked radio button.
		/// </summary>
		public TeamsDestinationType TeamsDestination { get; set; } = TeamsDestinationType.Channel;
		public TeamsTeam SelectedTeam { get; set; }
		public TeamsChannel SelectedChannel { get; set; }
		public TeamsChat SelectedChat { get; set; }
	}
}
