using System.Windows;
using WPFCommonViewModel.ViewModel;

namespace Teams.ViewModels
{
	/// <summary>
	/// Selectable channel; two instances are equal when their Id matches.
	/// </summary>
	public sealed class TeamsChannel : ViewModelBase
	{
		public string DisplayName { get; set; }
		public string Id { get; set; }

		public override bool Equals(object obj)
		{
			return (obj as TeamsChannel)?.Id == Id;
		}

		public override int GetHashCode()
		{
			// Follows Id, like Equals, so equal channels hash alike in hashed collections.
			return Id?.GetHashCode() ?? 0;
		}

		public override string ToString()
		{
			return DisplayName ?? base.ToString();
		}
	}
}
