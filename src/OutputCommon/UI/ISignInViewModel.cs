using System.Windows.Controls;
using WPFCommonViewModel.Command;

namespace OutputCommon.UI
{
    /// <summary>
    /// Interface for a ViewModel object which will need
    /// to handle Signing into an organizational datapool.
    /// </summary>
    internal interface ISignInViewModel
    {
        /// <summary>
        /// Message that gets displayed when a user is signed in.
        /// </summary>
        string SignedInAsText { get; set; }

        /// <summary>
        /// Message that is displayed when a user is not signed in.
        /// </summary>
        string NotSignedInText { get; set; }

        /// <summary>
        /// Username associated with the login in that's currently signed in.
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// Indicates whether or not there is currently a user signed in.
        /// Activating the DependentPropertyChanged method will update
        /// the SignedInDescriptor text based on whether or not a user is
        /// currently signed in.
        /// </summary>
        bool IsSignedIn { get; set; }

        /// <summary>
        /// Command used to trigger behavior when a user performs a sign-in
        /// action in a right panel.
        /// </summary>
        RelayCommand SignInCommand { get; }

        /// <summary>
        /// Command used to trigger behavior when a user performs a
        /// sign-out action in a right panel.
        /// </summary>
        RelayCommand SignOutCommand { get; }

        /// <summary>
        /// Text to display to the user for how they can sign in/link with their account
        /// </summary>
        string SignInButtonText { get; set; }

        /// <summary>
        /// Text for display as an option to sign out, lets the user know they will lose some settings if they sign out
        /// </summary>
        string SignOutButtonText { get; set; }
    }
}
