using System.Collections.Generic;
using Gallerel.Model.Config;

namespace IBSS.Libraries.DAL.Config
{
    /// <summary>
    /// The repository as a tree.
    /// </summary>
    public static class RepositoryContext
    {
        /// <summary>
        /// A repository item with the items below it.
        /// </summary>
        public class TreeItem
        {
            public int Id { get; set; }

            public RepositoryTypes RepositoryType { get; set; }

            public string Name { get; set; }

            public bool IsDeleted { get; set; }

            public List<TreeItem> Children { get; set; }
        }
    }
}
