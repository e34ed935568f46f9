using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Zalvavia.Configuration;

/// <summary>
/// Attribute used to validate child classes of a DataContract class marked with the ValidationMetadataTypeAttribute.
/// </summary>
public class ValidateChildAttribute : ValidationAttribute
{
    /// <summary>
    /// Additional validation logic that can be specified by the inheriting classes.
    /// </summary>
    /// <param name="value">The value of the attribute.</param>
    /// <param name="validationContext">The validation test context.</param>
    /// <returns>The resulting value.</returns>
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        // Null is treated as valid, so whether a value is required is left to other attributes.
        if (value == null)
        {
            return ValidationResult.Success;
        }

        List<ValidationResult> validationResults = [];
        
        if (value is System.Collections.ICollection collection)
        {
            // Each element is validated through this same method under an indexed name, such as
            // "Items[2]". Only failures are kept.
            validationResults.AddRange(collection.Cast<object>().Select((element, i) => element == null ? ValidationResult.Success : IsValid(element,
                    new ValidationContext(element)
                    {
                        DisplayName = $"{validationContext.DisplayName}[{i}]",
                        MemberName = $"{validationContext.MemberName}[{i}]"
                    }))
                .Where(result => result != ValidationResult.Success));
        }
        else
        {
            // All properties are validated, so nested ValidateChild attributes recurse into deeper
            // children.
            Validator.TryValidateObject(value, new ValidationContext(value), validationResults, true);
        }

        if (!validationResults.Any())
        {
            return ValidationResult.Success;
        }

        // Child failures are grouped under this member's name.
        return new ChildValidationResult("Validation for " + validationContext.DisplayName + " failed!",
            new[] {validationContext.MemberName},
            validationResults);
    }
}
