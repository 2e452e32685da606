using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using IBSS.Libraries.Models.Generic.Validation;

namespace IBSS.Libraries.Common.Validation
{
    /// <summary>
    /// Validates an object by its data annotations, all properties included.
    /// </summary>
    public static class EntityValidator
    {
        public static EntityValidationResult Validate<T>(T entity)
        {
            var errors = new List<ValidationResult>();
            Validator.TryValidateObject(entity, new ValidationContext(entity, null, null), errors, true);
            return new EntityValidationResult(errors);
        }
    }
}
