/*
 * Declares the Microsoft Graph property names the Teams code uses, and the contract for the
 * account client. That contract covers app registration values, the signed-in user's name and ID,
 * interactive sign-in and sign-out, a GraphServiceClient and the organization name.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graph;

namespace Teams.Graph
{
    /// <summary>
    /// These match the camelCase property names of Graph team, channel and chat resources.
    /// </summary>
    public static class GraphProperties
    {
        public const string DisplayName = "displayName";
        public const string IsArchived = "isArchived";
        public const string Id = "id";
        public const string WebUrl = "webUrl";
        public const string Members = "members";
        public const string Viewpoint = "viewpoint";
        public const string IsHidden = "isHidden";
        public const string CreatedDateTime = "createdDateTime";
        public const string ChatType = "chatType";
        public const string Topic = "topic";
        public const string LastMessagePreview = "lastMessagePreview";
    }

    public interface IGraphClientApplication
    {
        string ClientId { get; }
        string RedirectUri { get;  }
        string[] Scopes { get; }
        string UserPrincipalName { get; }
        string UserId { get; }
        Task<bool> SignInAsync();
        /// <summary>
        /// Sign-out clears the cache unless the caller passes false.
        /// </summary>
        Task<bool> SignOutAsync(bool clearCache = true);
        GraphServiceClient GetGraphServiceClient();
        Task<string> GetOrganizationNameAsync(CancellationToken cancelToken = default);
    }
}
