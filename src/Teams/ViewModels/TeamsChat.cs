/*
 * View model for one chat, holding its id, topic and members, with a display name taken from the
 * topic or from the member names. Equality and hashing use Id only, so two instances with the same
 * id compare equal.
 */
using WPFCommonViewModel.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace Teams.ViewModels
{
  public sealed class TeamsChat : ViewModelBase
  {
    public string Id { get; set; }
    public string Topic { get; set; }
    public List<TeamsChatMember> Members
    {
      get { return _members; }
      set { SetProperty(ref _members, value); }
    }
    private List<TeamsChatMember> _members = new List<TeamsChatMember>();

    /// <summary>
    /// A non-empty topic wins, and null members give an empty string. Otherwise the members'
    /// display names are joined with ", ", and the self id is dropped only when there are several
    /// members. For example, members A (id 1) and B (id 2) with self id 1 give "B", while a lone
    /// member keeps its own name.
    /// </summary>
    public static string GetChatNameString(string topic, IList<TeamsChatMember> teamMembers,
      string selfId)
    {
      if (!string.IsNullOrEmpty(topic))
      {
        return topic;
      }

      if (teamMembers == null)
      {
        return string.Empty;
      }

      string chatName = string.Empty;

      // Remove own id from members list so that the chat name
      // only shows the names of the other members
      if (teamMembers.Count > 1)
      {
        teamMembers = teamMembers.Where(member => member.Id != selfId).ToList();
      }

      var lastMember = teamMembers.LastOrDefault();

      foreach (TeamsChatMember chatMember in teamMembers)
      {
        chatName += chatMember.DisplayName;
        if (chatMember != lastMember)
        {
          chatName += ", ";
        }
      }

      return chatName;
    }

    public override bool Equals(object obj)
    {
      return (obj as TeamsChat)?.Id == Id;
    }

    public override int GetHashCode()
    {
      return Id?.GetHashCode() ?? 0;
    }

    public override string ToString()
    {
      // With a null self id, the filter removes only members whose Id is null.
      return GetChatNameString(Topic, Members, null) ?? base.ToString();
    }
  }
}
