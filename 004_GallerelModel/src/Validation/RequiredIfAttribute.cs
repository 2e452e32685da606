/*
 * An attribute's IsValid reads the named property by reflection from the object being validated,
 * and fails only when that property holds true and this value is empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Validation;

/// <summary>
/// The value is required when the named boolean property of the same object is true.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class RequiredIfAttribute : ValidationAttribute
{
    public RequiredIfAttribute(string dependentProperty)
    {
        DependentProperty = dependentProperty;
    }

    public string DependentProperty { get; }

    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        // With no property of that name, dependent is null and the check passes.
        var dependent = validationContext.ObjectType.GetProperty(DependentProperty)?.GetValue(validationContext.ObjectInstance);

        // Only a null or empty string counts as empty. Whitespace-only text passes.
        if (dependent is true && (value == null || value is string text && string.IsNullOrEmpty(text)))
            return new ValidationResult($"The {validationContext.DisplayName} field is required.", new[] { validationContext.MemberName });

        return ValidationResult.Success;
    }
}
