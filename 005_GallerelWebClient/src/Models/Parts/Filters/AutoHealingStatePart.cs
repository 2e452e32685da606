/*
 * Select-director filter part named autoHealingState, or autoHealingStates when multiple, with an
 * icon helper string.
 */
using Gallerel.Model.Api.v4.FlowSearch;
using Gallerel.WebClient.Models.Parts.Filters.Base;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class AutoHealingStatePart : SelectDirectorPart
    {
        public AutoHealingStatePart() : base("autoHealingState")
        {

        }

        public string IconHelper { get; set; }
    }
}
