using System;
using System.Collections.Generic;

namespace IBSS.Libraries.Models.Generic.Api.Collection_Json
{
    /// <summary>
    /// One item of a collection.
    /// </summary>
    public class Item
    {
        public Uri Href { get; set; }

        public object Data { get; set; }

        public List<Link> Links { get; set; }
    }
}
