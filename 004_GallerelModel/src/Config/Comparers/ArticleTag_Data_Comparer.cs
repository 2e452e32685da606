/*
 * Treats two article tags as equal when they are the same instance or when their IsDeleted and
 * IsActive flags match. Name and every other field are ignored. GetHashCode folds the same two
 * flags into a seeded multiply-then-XOR hash, so equal tags always hash alike.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class ArticleTag_Data_Comparer : IEqualityComparer<Model.Config.ArticleTag>
{
    public bool Equals(Model.Config.ArticleTag x, Model.Config.ArticleTag y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x == null || y == null)
            return false;

        if (x.IsDeleted != y.IsDeleted)
            return false;

        if (x.IsActive != y.IsActive)
            return false;

        return true;
    }

    public int GetHashCode(Model.Config.ArticleTag obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = (int)2166136261;

            hash = (hash * prime) ^ obj.IsDeleted.GetHashCode();
            hash = (hash * prime) ^ obj.IsActive.GetHashCode();

            return hash;
        }
    }
}
