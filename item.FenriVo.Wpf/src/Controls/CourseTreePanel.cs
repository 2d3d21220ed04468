/*
 * Lays out several binary course trees side by side, with one ContentControl child for each node.
 * Measuring first brings the children in line with the nodes of all trees, then measures each tree
 * recursively. Arranging places the roots left to right in PositionIndex order. Each subtree puts
 * its node on top, the Next1 subtree below it left-aligned, and the Next2 subtree below it shifted
 * right by the node's width. Changes to the Trees collection and to a node's Next1 or Next2 only
 * invalidate measure, so the rebuild happens in the next measure pass.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning;

namespace item.FenriVo.Wpf.Controls
{
    /// <summary>
    /// Panel for layouting multiple course trees on a single drawing area.
    /// Place this panel in a <code>ScrollViewer</code> to enable scrolling.
    /// </summary>
    public class CourseTreePanel : Panel
    {
        #region Properties and consts

        public static readonly DependencyProperty TreesProperty
            = DependencyProperty.Register(nameof(Trees), typeof(IEnumerable<CourseTree>), typeof(CourseTreePanel),
            new PropertyMetadata(OnTreesChanged));

        /// <summary>
        /// Collection of course trees to be layouted.
        /// </summary>
        public IEnumerable<CourseTree> Trees
        {
            get => (IEnumerable<CourseTree>)GetValue(TreesProperty);
            set => SetValue(TreesProperty, value);
        }

        /// <summary>
        /// Maps each node to its wrapper element. ArrangeOverride reads it without rebuilding it,
        /// so it relies on the MeasureOverride pass that runs before it.
        /// </summary>
        private readonly Dictionary<CourseTreeNode, Child> _children = new Dictionary<CourseTreeNode, Child>();

        #endregion

        public CourseTreePanel()
        {
            // Unloading detaches every node handler and element. A later measure recreates them
            // from Trees.
            Unloaded += (sender, e) => ClearChildren();
        }

        private void UpdateChildren()
        {
            if (Trees == null)
            {
                // No trees to layout - remove all children and exit
                ClearChildren();
                return;
            }

            // Detect all children to remove
            var childrenToRemove = new Dictionary<CourseTreeNode, Child>(_children);

            // Create missing children
            foreach (var node in Trees.SelectMany(x => x.Root))
            {
                // Each node must appear only once across all trees. A repeat finds itself already
                // struck from the copy, calls CreateChild again, and Dictionary.Add throws.
                if (!childrenToRemove.Remove(node))
                    CreateChild(node);
            }

            // Remove redundant children
            foreach (var child in childrenToRemove.Values)
            {
                RemoveChild(child);
            }
        }

        private void ClearChildren()
        {
            // ToList snapshots the values, because RemoveChild removes entries from the dictionary
            // being enumerated.
            foreach (var child in _children.Values.ToList())
            {
                RemoveChild(child);
            }
        }

        private void CreateChild(CourseTreeNode node)
        {
            // Content is the node itself, so the node's template (for example through
            // CourseTreeNodeTemplateSelector) renders it.
            var element = new ContentControl { Content = node, Focusable = false };
            // Tab navigation Once makes Tab enter each node's content a single time before moving
            // on to the next node.
            element.SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Once);
            var child = new Child(node, element);
            node.PropertyChanged += OnNodePropertyChanged;
            InternalChildren.Add(element);
            _children.Add(node, child);
        }

        private void RemoveChild(Child child)
        {
            child.Node.PropertyChanged -= OnNodePropertyChanged;
            InternalChildren.Remove(child.Element);
            _children.Remove(child.Node);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            UpdateChildren();

            if (Trees == null)
                return new Size(0, 0);

            var treeSize = new Size();

            foreach (var node in Trees.Select(x => x.Root).OrderBy(x => x.PositionIndex))
            {
                // Looking up roots and, inside Measure, Next1 and Next2 only succeeds for nodes
                // enumerated by some tree's Root, since only those got children.
                var childMeasure = Measure(_children[node]);

                treeSize.Width += childMeasure.Width;
                treeSize.Height = Math.Max(treeSize.Height, childMeasure.Height);
            }

            return treeSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Trees == null)
                return new Size(0, 0);

            int index = 0;
            var treeSize = new Size();

            foreach (var node in Trees.Select(x => x.Root).OrderBy(x => x.PositionIndex))
            {
                var childSize = Arrange(_children[node], new Point(treeSize.Width, 0), ref index);

                treeSize.Width += childSize.Width;
                treeSize.Height = Math.Max(treeSize.Height, childSize.Height);
            }

            return treeSize;
        }

        private Size Measure(Child child)
        {
            // Recursion measures both subtrees first, because the node's own width depends on the
            // left subtree.
            Size leftTree = (child.Node.Next1 != null) ? Measure(_children[child.Node.Next1]) : new Size(0, 0);
            Size rightTree = (child.Node.Next2 != null) ? Measure(_children[child.Node.Next2]) : new Size(0, 0);

            // Stretching the node to at least the left subtree's width means the Next2 subtree,
            // placed at the node's right edge, never overlaps the left subtree.
            child.Element.MinWidth = leftTree.Width;
            child.Element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            return GetTreeSize(child.Element.DesiredSize, leftTree, rightTree);
        }

        /// <summary>
        /// The index is shared by reference across the whole traversal, so nodes are numbered in
        /// pre-order (node, Next1 subtree, Next2 subtree) across all trees.
        /// </summary>
        private Size Arrange(Child child, Point position, ref int index)
        {
            var leftTree = new Size(0, 0);
            var rightTree = new Size(0, 0);

            // The negative index makes earlier nodes draw above later ones. The same count,
            // incremented, becomes the tab order.
            child.Element.SetValue(ZIndexProperty, -index);
            child.Element.SetValue(KeyboardNavigation.TabIndexProperty, index++);
            child.Element.Arrange(new Rect(position, child.Element.DesiredSize));

            // ActualHeight is read after Arrange, when it holds the arranged size.
            position.Y += child.Element.ActualHeight;

            if (child.Node.Next1 != null)
            {
                leftTree = Arrange(_children[child.Node.Next1], position, ref index);
            }

            if (child.Node.Next2 != null)
            {
                position.X += child.Element.ActualWidth;
                rightTree = Arrange(_children[child.Node.Next2], position, ref index);
            }

            return GetTreeSize(child.Element.DesiredSize, leftTree, rightTree);
        }

        private Size GetTreeSize(Size element, Size leftTree, Size rightTree)
        {
            // For a node of 100×20 with a left subtree of 80×40 and a right subtree of 50×30: the
            // width is max(80,100)+50 = 150, and the height is max(40,30)+20 = 60.
            return new Size(Math.Max(leftTree.Width, element.Width) + rightTree.Width,
                Math.Max(leftTree.Height, rightTree.Height) + element.Height);
        }

        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CourseTreeNode.Next1) || e.PropertyName == nameof(CourseTreeNode.Next2))
            {
                InvalidateMeasure();
            }
        }

        private void OnTreeCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        private static void OnTreesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The subscription moves from the old collection to the new one, so only the current
            // collection can invalidate this panel.
            var panel = d as CourseTreePanel;
            if (e.OldValue is INotifyCollectionChanged observableOld)
                observableOld.CollectionChanged -= panel.OnTreeCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged observableNew)
                observableNew.CollectionChanged += panel.OnTreeCollectionChanged;
            panel.InvalidateMeasure();
        }

        private class Child
        {
            public CourseTreeNode Node { get; private set; }

            public FrameworkElement Element { get; private set; }

            public Child(CourseTreeNode node, FrameworkElement element)
            {
                Node = node;
                Element = element;
            }
        }
    }
}
