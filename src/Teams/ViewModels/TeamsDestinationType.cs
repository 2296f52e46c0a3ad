/*
 * Chooses a share's target kind: Chat is 0 and Channel is 1.
 */
namespace Teams.ViewModels
{
    public enum TeamsDestinationType : int
    {
        Chat,
        Channel
    }
}
