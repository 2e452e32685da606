/*
 * Matches article tags by Name, ignoring case. The hash lower-cases the name first, so names that
 * differ only in case collide as Equals requires. A null Name hashes to -1.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class ArticleTag_Name_Comparer : IEqualityComparer<Model.Config.ArticleTag>
{
    public bool Equals(Model.Config.ArticleTag x, Model.Config.ArticleTag y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x == null || y == null)
            return false;

        return string.Compare(x.Name, y.Name, true) == 0;
    }

    public int GetHashCode(Model.Config.ArticleTag obj)
    {
        if (obj == null)
            return 0;

        if (obj.Name == null)
            return -1;

        return obj.Name.ToLower().GetHashCode();
    }
}
