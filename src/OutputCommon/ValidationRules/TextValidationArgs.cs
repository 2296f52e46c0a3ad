using System;

namespace OutputCommon.ValidationRules
{
    /// <summary>
    /// Arguments of <see cref="ITextValidationOperation.RequestUpdateTextValidation"/>; the request carries no data.
    /// </summary>
    internal sealed class TextValidationArgs : EventArgs
    {
    }
}
