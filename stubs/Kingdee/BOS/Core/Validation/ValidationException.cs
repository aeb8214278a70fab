// Stand-in for the platform's Kingdee.BOS.Core.Validation.ValidationException: thrown when an operation's checks found errors and the caller asked for them as an exception.
using System;

namespace Kingdee.BOS.Core.Validation
{
    public class ValidationException : Exception
    {
        public ValidationException(string message, ValidationErrorInfo[] errors)
            : base(message)
        {
            this.ValidationErrors = errors;
        }

        public ValidationErrorInfo[] ValidationErrors { get; private set; }
    }
}
