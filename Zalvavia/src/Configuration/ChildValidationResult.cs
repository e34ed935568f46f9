/*
 * Extends a data-annotations validation result so it can carry nested results for child objects,
 * alongside its own error message and optional member names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Zalvavia.Configuration
{
    // ValidationResult doesn't allow us to return child/grandchildren. This class does.
    public class ChildValidationResult : ValidationResult
    {
        public IEnumerable<ValidationResult> Results { get; }

        public ChildValidationResult(string errorMessage, IEnumerable<ValidationResult> results)
            : base(errorMessage)
        {
            // Materialized with ToArray so later reads see a fixed array and never re-run a
            // deferred query passed in.
            Results = results.ToArray();
        }

        public ChildValidationResult(string errorMessage, IEnumerable<string> memberNames, IEnumerable<ValidationResult> results)
            : base(errorMessage, memberNames)
        {
            Results = results.ToArray();
        }

        protected ChildValidationResult(ValidationResult validationResult)
            : base(validationResult)
        {
        }
    }
}
