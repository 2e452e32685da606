/*
 * Decides whether two articles carry the same data. Content is compared case-sensitively, then the
 * IsDeleted and IsActive flags, then the tag collections as case-insensitive sets of names through
 * ArticleTag_Name_Comparer. Title takes no part in the comparison. GetHashCode combines the same
 * inputs and reduces the tags to an order-free sum, so it agrees with Equals.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Gallerel.Model.Config.Comparers;

public class Article_Data_Comparer : IEqualityComparer<Model.Config.Article>
{
    public bool Equals(Model.Config.Article x, Model.Config.Article y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x == null || y == null)
            return false;

        if (string.Compare(x.Content, y.Content, false) != 0)
            return false;

        if (x.IsDeleted != y.IsDeleted)
            return false;

        if (x.IsActive != y.IsActive)
            return false;

        var comparer = new Model.Config.Comparers.ArticleTag_Name_Comparer();
        
        // Except returns distinct elements, so testing both directions amounts to set equality.
        // For example, tags [News, news, Tips] and [tips, NEWS] leave both sides empty and match.
        var elementsInFirstButMissingInSecond = x.ArticleTags.Except(y.ArticleTags, comparer);
        var elementsInSecondButMissingInFirst = y.ArticleTags.Except(x.ArticleTags, comparer);

        if (elementsInFirstButMissingInSecond.Count() > 0 || elementsInSecondButMissingInFirst.Count() > 0) {
            Trace.WriteLine("TransportContract - mismatch on Article Tags");
            return false;
        }

        return true;
    }

    public int GetHashCode(Model.Config.Article obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = (int)2166136261;

            // Hash the content of each collection
            var artCompare = new Model.Config.Comparers.ArticleTag_Name_Comparer();
            // Distinct tags are summed, so tag order and duplicates do not change the hash,
            // matching how Equals compares tags.
            var tagHash = 0;
            foreach (var item in obj.ArticleTags.Distinct(artCompare))
            {
                tagHash += artCompare.GetHashCode(item);
            }
            hash = (hash * prime) ^ tagHash;

            // A null Content contributes the fixed value -2, so the hash still mixes in a value
            // for this field.
            hash = (hash * prime) ^ (obj.Content != null ? obj.Content.GetHashCode() : -2);
            hash = (hash * prime) ^ obj.IsDeleted.GetHashCode();
            hash = (hash * prime) ^ obj.IsActive.GetHashCode();

            return hash;
        }
    }
}
