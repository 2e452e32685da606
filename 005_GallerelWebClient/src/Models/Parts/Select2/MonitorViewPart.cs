/*
 * Extends DefaultPart with a Filter string; it holds settings only, with no logic.
 */
#region Imports

using System.Web;
using IBSS.Libraries.Common.Generic;
using Gallerel.WebClient.Models.Parts.Filters.Base;

#endregion

namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class MonitorViewPart : DefaultPart
    {
        public string Filter { get; set; }
    }
}
