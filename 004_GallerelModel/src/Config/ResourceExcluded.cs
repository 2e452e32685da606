/*
 * A Resource with a note and optional end time for its exclusion.
 */
using System;

namespace Gallerel.Model.Config
{
    public class ResourceExcluded : Resource
    {
        public string ExcludeNote { get; set; }

        public DateTime? ExcludeUntilDateTime { get; set; }

    }
}
