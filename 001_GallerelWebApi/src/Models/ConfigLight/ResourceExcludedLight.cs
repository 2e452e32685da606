/*
 * Light model of a resource exclusion: id, note and optional end time.
 */
using System;

namespace Gallerel.WebApi.Models.ConfigLight
{
    public class ResourceExcludedLight
    {
        public int ResourceId { get; set; }
        public string ExcludeNote { get; set; }

        public DateTime? ExcludeUntilDateTime { get; set; }
    }
}
