/*
 * Holds the data-annotation validation results of one entity and reports whether there are any.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace IBSS.Libraries.Models.Generic.Validation
{
    /// <summary>
    /// The validation errors of one entity.
    /// </summary>
    public class EntityValidationResult
    {
        public EntityValidationResult(IList<ValidationResult> errors)
        {
            Errors = errors;
        }

        public IList<ValidationResult> Errors { get; }

        /// <summary>
        /// A null list passed to the constructor makes this throw.
        /// </summary>
        public bool HasError => Errors.Count > 0;
    }
}
