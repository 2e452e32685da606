/*
 * Plain serializable record for a log agent category: its ids, name, description and web site,
 * plus who created and last changed it and when; it has no behaviour.
 */
using System;

namespace Gallerel.Model.Config
{
    [global::System.Serializable]
    public class LogAgentCategory
    {
        public int LogAgentCategoryId { get; set; }
        public int LogAgentId { get; set; }
        public int LogAgentCategoryValueId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
        public int CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public int ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }
}
