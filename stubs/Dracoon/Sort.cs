// Replacement for the client SDK's sort orders (Dracoon.Sdk.Sort): a field with a direction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dracoon.Sdk.Sort
{
    public abstract class SortOrder<TSelf> where TSelf : SortOrder<TSelf>, new()
    {
        private Func<object, IComparable> key;
        private bool isDescending;

        internal static TSelf By(Func<object, IComparable> key) => new TSelf { key = key };

        public TSelf Ascending() => new TSelf { key = key, isDescending = false };

        public TSelf Descending() => new TSelf { key = key, isDescending = true };

        internal IEnumerable<T> Apply<T>(IEnumerable<T> items) => isDescending ? items.OrderByDescending(i => key(i)) : items.OrderBy(i => key(i));
    }

    public sealed class SearchNodesSort : SortOrder<SearchNodesSort>
    {
        public static readonly SearchNodesSort UpdatedAt = By(n => ((Model.Node)n).UpdatedAt);
    }

    /// <summary>Sorts the store's download and upload share records alike.</summary>
    public sealed class SharesSort : SortOrder<SharesSort>
    {
        public static readonly SharesSort Name = By(s => ((StoreShare)s).Name);
        public static readonly SharesSort CreatedAt = By(s => ((StoreShare)s).CreatedAt);
        public static readonly SharesSort ExpireAt = By(s => ((StoreShare)s).ExpireAt);
    }
}
