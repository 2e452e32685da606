/*
 * Matches articles by Title alone, ignoring case. The hash lower-cases the title so case variants
 * collide as Equals requires, and a null Title hashes to -1.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class Article_Title_Comparer : IEqualityComparer<Model.Config.Article>
{
    public bool Equals(Model.Config.Article x, Model.Config.Article y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x == null || y == null)
            return false;

        return string.Compare(x.Title, y.Title, true) == 0;
    }

    public int GetHashCode(Model.Config.Article obj)
    {
        if (obj == null)
            return 0;

        if (obj.Title == null)
            return -1;

        return obj.Title.ToLower().GetHashCode();
    }
}
