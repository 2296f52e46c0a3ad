/*
 * Declares one event that implementers raise to request a text-validation update.
 */
using System;

namespace OutputCommon.ValidationRules
{
    internal interface ITextValidationOperation
    {
        event EventHandler<TextValidationArgs> RequestUpdateTextValidation;
    }
}
