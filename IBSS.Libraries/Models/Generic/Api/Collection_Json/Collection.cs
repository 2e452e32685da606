using System;
using System.Collections.Generic;

namespace IBSS.Libraries.Models.Generic.Api.Collection_Json
{
    /// <summary>
    /// The body of the envelope: items or an error, with paging.
    /// </summary>
    public class Collection
    {
        public string Version { get; set; }

        public Uri Href { get; set; }

        public List<Item> Items { get; set; }

        public Error Error { get; set; }

        public Pagination Pagination { get; set; }

        public List<Link> Links { get; set; }
    }
}
