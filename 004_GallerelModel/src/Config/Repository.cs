/*
 * Serializable repository record with a space-free Name, a free-text DisplayName, active and
 * soft-delete flags, and audit stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class Repository
    {
        public Repository()
        {

        }

        /// <summary>
        /// RepositoryId is a non-nullable int, so an unsaved instance reads 0 rather than null.
        /// </summary>
        public int RepositoryId { get; set; }

        /// <summary>
        /// Can't have spaces
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Can have spaces and other Unicoded characters
        /// </summary>
        [Required]
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }
}
