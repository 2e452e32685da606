using System;

namespace IBSS.Libraries.Models.Generic.Api.Collection_Json
{
    /// <summary>
    /// A link of a collection, e.g. to the next page.
    /// </summary>
    public class Link
    {
        public string Rel { get; set; }

        public string Name { get; set; }

        public Uri Href { get; set; }
    }
}
