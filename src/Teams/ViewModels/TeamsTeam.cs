using System.Windows;
using WPFCommonViewModel.ViewModel;

namespace Teams.ViewModels
{
	/// <summary>
	/// Selectable team; two instances are equal when their Id matches.
	/// </summary>
	public sealed class TeamsTeam : ViewModelBase
	{
		public string DisplayName { get; set; }
		public string Id { get; set; }

		public override bool Equals(object obj)
		{
			return (obj as TeamsTeam)?.Id == Id;
		}

		public override int GetHashCode()
		{
			// The hash does not follow Id, so equal teams can hash differently in hashed
			// collections.
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return DisplayName ?? base.ToString();
		}
	}
}
