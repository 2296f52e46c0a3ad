namespace OutputCommon.UI
{
    /// <summary>
    /// Interface used to control behavior surrounding
    /// validating the Title and Description boxes on the
    /// share window.
    /// </summary>
    internal interface ITitleAndDescriptionViewModel
    {
        /// <summary>
        /// Get the maximum number of acceptable characters for Titles.
        /// </summary>
        int MaxTitleChars { get; }

        /// <summary>
        /// Title of the media file that's going to be uploaded.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// String used to indicate whether or not a title properly validated.
        /// Example use would be in a red asterisk on the right side of a textbox.
        /// </summary>
        string TitleText { get; }

        /// <summary>
        /// Gets whether or not the Title is required.
        /// </summary>
        string Required { get; }

        /// <summary>
        /// Gets the maximum number of acceptable characters for descriptions.
        /// </summary>
        int MaxDescriptionChars { get; }

        /// <summary>
        /// Description that will be attached to the media file.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// String used to indicate whether or not a description properly validated.
        /// Example use would be in a red asterisk on the right side of a textbox.
        /// </summary>
        string DescriptionText { get; }

        /// <summary>
        /// String containing text representing the amount of characters
        /// used in the text box compared to the max number of text boxes.
        /// </summary>
        string DescriptionLimitIndicator { get; }
    }
}
