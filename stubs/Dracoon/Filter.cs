// Replacement for the client SDK's filters (Dracoon.Sdk.Filter). A filter field such as
// SearchNodesFilter.Type is a shared template; EqualTo and Contains return a new condition, so
// the two call styles the add-in uses (NodeTypeFilterExtension.EqualTo(field, v).Build() and
// field.EqualTo(a).Or().EqualTo(b).Build()) both work without changing the template.
using System.Collections.Generic;
using System.Linq;
using Dracoon.Sdk.Model;

namespace Dracoon.Sdk.Filter
{
    /// <summary>
    /// Conditions here keep their values in memory and are checked against nodes and shares by this
    /// stub's own code; the SDK's filters only build the filter text that the server applies to its
    /// query.
    /// </summary>
    public abstract class FilterCondition<TSelf, TValue> where TSelf : FilterCondition<TSelf, TValue>, new()
    {
        internal List<TValue> Values { get; private set; } = new List<TValue>();

        internal TSelf With(TValue value) => new TSelf { Values = Values.Concat(new[] { value }).ToList() };

        internal bool Matches(TValue value) => Values.Count == 0 || Values.Contains(value);

        public TSelf Or() => (TSelf)this;

        public TSelf Build() => (TSelf)this;
    }

    public sealed class NodeTypeFilter : FilterCondition<NodeTypeFilter, NodeType> { }
    public sealed class NodeNameFilter : FilterCondition<NodeNameFilter, string>
    {
        internal bool MatchesName(string name) => Values.All(part => name.IndexOf(part, System.StringComparison.OrdinalIgnoreCase) >= 0);
    }
    public sealed class NodeIsFavoriteFilter : FilterCondition<NodeIsFavoriteFilter, bool> { }
    public sealed class UpdatedByFilter : FilterCondition<UpdatedByFilter, string> { }
    public sealed class UserIdFilter : FilterCondition<UserIdFilter, long> { }

    public static class NodeTypeFilterExtension
    {
        public static NodeTypeFilter EqualTo(this NodeTypeFilter filter, NodeType value) => filter.With(value);
    }

    public static class NodeNameFilterExtension
    {
        public static NodeNameFilter Contains(this NodeNameFilter filter, string value) => filter.With(value);
    }

    public static class NodeIsFavoriteFilterExtension
    {
        public static NodeIsFavoriteFilter EqualTo(this NodeIsFavoriteFilter filter, bool value) => filter.With(value);
    }

    public static class UpdatedByFilterExtension
    {
        public static UpdatedByFilter EqualTo(this UpdatedByFilter filter, string value) => filter.With(value);
    }

    public static class UserIdFilterExtension
    {
        public static UserIdFilter EqualTo(this UserIdFilter filter, long value) => filter.With(value);
    }

    public class GetNodesFilter
    {
        public static readonly NodeTypeFilter Type = new NodeTypeFilter();
        public static readonly NodeNameFilter Name = new NodeNameFilter();
        internal readonly List<NodeTypeFilter> TypeFilters = new List<NodeTypeFilter>();
        internal readonly List<NodeNameFilter> NameFilters = new List<NodeNameFilter>();

        public void AddNodeTypeFilter(NodeTypeFilter filter) => TypeFilters.Add(filter);
        public void AddNameFilter(NodeNameFilter filter) => NameFilters.Add(filter);
    }

    public class SearchNodesFilter
    {
        public static readonly NodeTypeFilter Type = new NodeTypeFilter();
        public static readonly NodeIsFavoriteFilter IsFavorite = new NodeIsFavoriteFilter();
        public static readonly UpdatedByFilter UpdatedBy = new UpdatedByFilter();
        internal readonly List<NodeTypeFilter> TypeFilters = new List<NodeTypeFilter>();
        internal readonly List<NodeIsFavoriteFilter> FavoriteFilters = new List<NodeIsFavoriteFilter>();
        internal readonly List<UpdatedByFilter> UpdatedByFilters = new List<UpdatedByFilter>();

        public void AddNodeTypeFilter(NodeTypeFilter filter) => TypeFilters.Add(filter);
        public void AddIsFavoriteFilter(NodeIsFavoriteFilter filter) => FavoriteFilters.Add(filter);
        public void AddUpdatedByFilter(UpdatedByFilter filter) => UpdatedByFilters.Add(filter);
    }

    public class GetDownloadSharesFilter
    {
        public static readonly UserIdFilter UserId = new UserIdFilter();
        internal readonly List<UserIdFilter> UserIdFilters = new List<UserIdFilter>();

        public void AddUserIdFilter(UserIdFilter filter) => UserIdFilters.Add(filter);
    }

    public class GetUploadSharesFilter
    {
        public static readonly UserIdFilter UserId = new UserIdFilter();
        public static readonly NodeNameFilter Name = new NodeNameFilter();
        internal readonly List<UserIdFilter> UserIdFilters = new List<UserIdFilter>();
        internal readonly List<NodeNameFilter> NameFilters = new List<NodeNameFilter>();

        public void AddUserIdFilter(UserIdFilter filter) => UserIdFilters.Add(filter);
        public void AddNameFilter(NodeNameFilter filter) => NameFilters.Add(filter);
    }
}
