/*
 * Holds a chat member's Id and DisplayName as a view model.
 */
using WPFCommonViewModel.ViewModel;

namespace Teams.ViewModels
{
	public sealed class TeamsChatMember : ViewModelBase
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
	}
}
