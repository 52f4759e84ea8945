/*
 * Checks a path filter whose repeat node wraps a sub-path. Concrete PropertyPaths are built node
 * by node over a small Node tree, each node carrying the value read at that step. They are then
 * tested against a filter of root, repeat of Children.[*], then Name.
 */
using System.Collections.Generic;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;
using Xunit;

namespace SelroLia.DOCs.Tests.Part078
{
    // 078's subscription helper: which change paths a handler's path filter takes.
    public class PropertyPathFilterTests
    {
        private sealed class Node
        {
            public string Name { get; set; }
            public List<Node> Children { get; } = new List<Node>();
        }

        /// <summary>
        /// A concrete property node holds the value it read; the filter nodes below pass null in
        /// that slot, except the repeat node, which passes its body path there.
        /// </summary>
        private static PathNode Property(string name, System.Type type, object value) => new PathNode(PathNodeType.Property, name, type, value);

        // Root.(Children.[*]).Name: the name of the root or of a child at any depth, and nothing
        // below a name.
        [Fact]
        public void RepeatTakesAnyNumberOfRepetitions()
        {
            // The repeated body has its own root of type Node, then the Children list, then one
            // item of it, so each repetition goes one level down.
            var body = new FilterPropertyPath(new FilterPathNode(PathNodeType.Root, null, typeof(Node), null))
                .AddNode(new FilterPathNode(PathNodeType.Property, "Children", typeof(List<Node>), null))
                .AddNode(new FilterPathNode(PathNodeType.CollectionItem, null, typeof(Node), null));
            var filter = new PropertyPathFilter(new FilterPropertyPath(new FilterPathNode(PathNodeType.Root, null, typeof(Node), null))
                .AddNode(new FilterPathNode(PathNodeType.Repeat, null, typeof(Node), body))
                .AddNode(new FilterPathNode(PathNodeType.Property, "Name", typeof(string), null)));

            var grandChild = new Node { Name = "g" };
            var child = new Node { Children = { grandChild } };
            var root = new Node { Name = "r", Children = { child } };
            var rootPath = new PropertyPath(new PathNode(PathNodeType.Root, null, typeof(Node), root));
            var rootName = rootPath.AddNode(Property("Name", typeof(string), root.Name));
            // Two Children-and-item pairs reach the grandchild, so this path takes the repeat
            // twice.
            var grandChildName = rootPath
                .AddNode(Property("Children", typeof(List<Node>), root.Children)).AddNode(new PathNode(PathNodeType.CollectionItem, null, typeof(Node), child))
                .AddNode(Property("Children", typeof(List<Node>), child.Children)).AddNode(new PathNode(PathNodeType.CollectionItem, null, typeof(Node), grandChild))
                .AddNode(Property("Name", typeof(string), grandChild.Name));

            // The root's name takes the repeat zero times.
            Assert.True(filter.IsMatch(rootName));
            Assert.True(filter.IsMatch(grandChildName));
            // Length after Name is one node past the filter's end, so this path does not match.
            Assert.False(filter.IsMatch(rootName.AddNode(Property("Length", typeof(int), 1))));
        }
    }
}
