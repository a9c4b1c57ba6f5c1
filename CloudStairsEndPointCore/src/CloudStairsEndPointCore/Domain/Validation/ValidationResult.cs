/*
 * A validation outcome as lists of errors and warnings, where null inputs become empty lists. Only
 * errors make RaiseIfNotOk throw, and the error messages are joined one per line. The builder's
 * ToResult always returns a result with no messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CloudStairsEndPointCore.Domain.Validation
{
    public class ValidationResult
    {
        public ValidationResult(IEnumerable<string> errorMessages, IEnumerable<string> warningMessages)
        {
            ErrorMessages = (errorMessages ?? new string[0]).ToList();
            WarningMessages = (warningMessages ?? new string[0]).ToList();
        }

        public IReadOnlyList<string> ErrorMessages { get; }
        public IReadOnlyList<string> WarningMessages { get; }

        public void RaiseIfNotOk()
        {
            if (ErrorMessages.Count > 0)
                throw new ApplicationException(string.Join(Environment.NewLine, ErrorMessages));
        }
    }

    public class ValidationResultBuilder
    {
        public ValidationResult ToResult()
        {
            return new ValidationResult(null, null);
        }
    }
}
