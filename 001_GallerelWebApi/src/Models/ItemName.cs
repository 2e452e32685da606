/*
 * Input model whose required Name allows at most 255 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.WebApi.Models
{
    public class ItemName
    {
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
    }
}
