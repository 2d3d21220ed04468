/*
 * Models a positioning course as a tree of view-model nodes, each with up to two successors
 * (Next1, Next2) and a link back to its parent. The successor setters keep the Parent links
 * consistent by moving a node away from any previous parent. The overridden change notification
 * writes each successor's PositionIndex into the node's PositionData model. After SetNewData, a
 * node follows the shared start, home, active-waypoint and moving values and recomputes its icon
 * and waypoint flags when they change. Nodes enumerate their subtree post-order by default, or
 * pre-order and upward on request, and CourseTree picks the single root out of a set of nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using item.FenriVo.Models.DataObjects;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using System.ComponentModel;
using item.FenriVo.Wpf.Controls;
using item.FenriVo.Models.Positioning;
using System.Linq.Expressions;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning
{
    /// <summary>
    /// Holds only the root node; the tree itself lives in the nodes' Next1/Next2 links.
    /// </summary>
    public class CourseTree
    {
        public CourseTreeNode Root { get; set; }

        public CourseTree(CourseTreeNode root)
        {
            Root = root;
        }

        /// <summary>
        /// Throws InvalidOperationException unless exactly one of the given nodes has a parent
        /// outside the set; having no candidate root and having several both fail.
        /// </summary>
        public CourseTree(
            IEnumerable<CourseTreeNode> nodes)
        {
            Root = GetCommonRoot(nodes);
            if (Root == null)
            {
                throw new InvalidOperationException("No common root found");
            }
        }

        /// <summary>
        /// Returns the only root among the nodes, or null when there is none or more than one. For
        /// two separate chains A→B and C→D, the roots are A and C, so the result is null.
        /// </summary>
        public static CourseTreeNode GetCommonRoot(
            IEnumerable<CourseTreeNode> nodes)
        {
            var roots = FindRoots(nodes);
            if (roots.Count != 1)
            {
                return null;
            }
            return roots[0];
        }

        /// <summary>
        /// A node counts as a root when its Parent is null or is not itself in the set, so a subset
        /// cut out of a larger tree yields its topmost nodes. The sequence is enumerated twice,
        /// once into the hash set and once for filtering, and the roots keep the input order.
        /// </summary>
        public static IList<CourseTreeNode> FindRoots(
            IEnumerable<CourseTreeNode> nodes)
        {
            var hash = new HashSet<CourseTreeNode>(nodes);
            return nodes.Where(x => !hash.Contains(x.Parent)).ToList();
        }
    }

    /// <summary>
    /// One position in the course tree; its Model holds the PositionData and stays null until
    /// SetNewData supplies one.
    /// </summary>
    public class CourseTreeNode
        : ViewModel<PositionData>
        , IEnumerable<CourseTreeNode>
    {
        #region public event
        public event PropertyChangedEventHandler ModelPropertyChanged;
        #endregion public event

        #region private Fields
        private bool _isSelected = false;
        private bool _isEditing = false;
        /// <summary>
        /// When true, changes to Next1/Next2 are not written back into Model.IndexNext1/IndexNext2.
        /// </summary>
        private bool _isDuplicate = false;
        private int _positionIndex;
        private TranslatedString _next1Trigger;
        private TranslatedString _next2Trigger;
        private CourseTreeNode _next1 = null;
        private CourseTreeNode _next2 = null;
        private CourseTreeNode _parent = null;
        private bool _isStartPosition = false;
        private bool _isHomePosition = false;
        private bool _isHighlighted = false;
        private bool _isActiveWaypoint = false;
        #endregion private Fields

        #region public Properties
        public bool IsSelected
        {
            get => _isSelected;
            internal set
            {
                _isSelected = value;
                OnPropertyChanged(() => IsSelected);
            }
        }

        public bool IsEditing
        {
            get => _isEditing;
            internal set
            {
                _isEditing = value;
                OnPropertyChanged(() => IsEditing);
            }
        }

        public bool IsDuplicate
        {
            get => _isDuplicate;
            internal set
            {
                _isDuplicate = value;
                OnPropertyChanged(() => IsDuplicate);
            }
        }

        public enum TransitionTypes
        {
            None,
            Static,
            Dynamic,
        }

        /// <summary>
        /// Derived from the successors: Dynamic whenever Next2 is set (even without Next1), Static
        /// with only Next1, and None with neither. It has no backing field, so the Next1 and Next2
        /// setters raise its change notification.
        /// </summary>
        public TransitionTypes TransitionType
        {
            get
            {
                if (Next2 != null)
                {
                    return TransitionTypes.Dynamic;
                }
                if (Next1 != null)
                {
                    return TransitionTypes.Static;
                }
                return TransitionTypes.None;
            }
        }

        /// <summary>
        /// Setting it also refreshes IsStartPosition and IsHomePosition through the
        /// OnPropertyChanged override.
        /// </summary>
        public int PositionIndex
        {
            get => _positionIndex;
            set
            {
                _positionIndex = value;
                OnPropertyChanged(() => PositionIndex);
            }
        }

        public TranslatedString Next1Trigger {
            get => _next1Trigger;
            set
            {
                _next1Trigger = value;
                OnPropertyChanged(() => Next1Trigger);
            }
        }

        public TranslatedString Next2Trigger {
            get => _next2Trigger;
            set
            {
                _next2Trigger = value;
                OnPropertyChanged(() => Next2Trigger);
            }
        }

        /// <summary>
        /// Replacing Next1 clears the old child's Parent. If the new child is attached to another
        /// node, it is first detached from that node's Next1 or Next2, and then this node becomes
        /// its parent.
        /// </summary>
        public CourseTreeNode Next1
        {
            get => _next1;
            set
            {
                // Remove Parent of old next
                if (_next1 != null)
                {
                    // The old child is orphaned even when the same node is assigned again; the
                    // check below then re-attaches it, because its Parent is now null.
                    _next1.Parent = null;
                }

                _next1 = value;

                // Set new Parent
                if (value != null && value.Parent != this)
                {
                    var oldParent = value.Parent;
                    if (oldParent?._next1 == value)
                    {
                        // The old parent's setters are used here, so it raises change
                        // notifications and its Model index is updated.
                        oldParent.Next1 = null;
                    }
                    if (oldParent?._next2 == value)
                    {
                        oldParent.Next2 = null;
                    }
                    value.Parent = this;
                }
                // Raising Next1 also updates Model.IndexNext1 in the OnPropertyChanged override.
                OnPropertyChanged(() => Next1);
                OnPropertyChanged(() => TransitionType);
            }
        }

        /// <summary>
        /// Mirrors Next1 for the second successor, with the same re-parenting steps.
        /// </summary>
        public CourseTreeNode Next2
        {
            get => _next2;
            set
            {
                // Remove Parent of old Next
                if(_next2 != null)
                {
                    _next2.Parent = null;
                }

                _next2 = value;

                // Set new Parent
                if (value != null && value.Parent != this)
                {
                    var oldParent = value.Parent;
                    if (oldParent?._next1 == value)
                    {
                        oldParent.Next1 = null;
                    }
                    if (oldParent?._next2 == value)
                    {
                        oldParent.Next2 = null;
                    }
                    value.Parent = this;
                }
                OnPropertyChanged(() => Next2);
                OnPropertyChanged(() => TransitionType);
            }
        }

        /// <summary>
        /// Set only by the Next1 and Next2 setters of this class.
        /// </summary>
        public CourseTreeNode Parent
        {
            get => _parent;
            private set
            {
                // The left operand reads the old value before the assignment inside the
                // parentheses runs, so the notification fires only when the parent actually
                // changes.
                if (_parent != (_parent = value))
                {
                    OnPropertyChanged(() => Parent);
                }
            }
        }

        public BoolData IsNext1Active { get; set; }
        public BoolData IsNext2Active { get; set; }

        /// <summary>
        /// StartPosition and HomePosition, like ActiveWaypoint and IsMoving below, must be assigned
        /// before SetNewData, which subscribes only to those that are non-null at that moment.
        /// </summary>
        public IntData StartPosition { get; set; }
        public IntData HomePosition { get; set; }

        /// <summary>
        /// True when StartPosition's Value equals PositionIndex; it is recomputed by
        /// RefreshPositionIcons.
        /// </summary>
        public bool IsStartPosition
        {
            get => _isStartPosition;
            internal set
            {
                _isStartPosition = value;
                OnPropertyChanged(() => IsStartPosition);
            }
        }

        public bool IsHomePosition
        {
            get => _isHomePosition;
            internal set
            {
                _isHomePosition = value;
                OnPropertyChanged(() => IsHomePosition);
            }
        }

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                OnPropertyChanged(() => IsHighlighted);
            }
        }

        public UIntData ActiveWaypoint { get; set; }
        public BoolData IsMoving { get; set; }

        /// <summary>
        /// True only while IsMoving is true and ActiveWaypoint's Value equals PositionIndex; it is
        /// re-evaluated on every Value change of either.
        /// </summary>
        public bool IsActiveWaypoint
        {
            get => _isActiveWaypoint;
            internal set
            {
                _isActiveWaypoint = value;
                OnPropertyChanged(() => IsActiveWaypoint);
            }
        }
        #endregion public Properties

        #region Constructors
        /// <summary>
        /// Starts without a model. Setting PositionIndex here already runs RefreshPositionIcons,
        /// which yields false flags because StartPosition and HomePosition are still null.
        /// </summary>
        public CourseTreeNode(int positionIndex) : base(null)
        {
            PositionIndex = positionIndex;
        }
        #endregion Constructors

        #region protected Methods
        /// <summary>
        /// Keeps the model's successor indices in step with the tree: after Next1 changes,
        /// Model.IndexNext1 becomes the new child's PositionIndex, or null when the child was
        /// removed. Nodes marked IsDuplicate and nodes without a model skip this write. The base
        /// notification is passed on after these updates.
        /// </summary>
        protected override void OnPropertyChanged(PropertyName property)
        {
            if (property.Equals(() => Next1) && Model != null && !IsDuplicate)
            {
                Model.IndexNext1 = GetChildIndex(Next1);
            }
            if (property.Equals(() => Next2) && Model != null && !IsDuplicate)
            {
                Model.IndexNext2 = GetChildIndex(Next2);
            }
            if (property.Equals(() => PositionIndex))
            {
                RefreshPositionIcons();
            }
            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Forwards model changes as the ModelPropertyChanged event, with this node as sender and
        /// the property's name.
        /// </summary>
        protected override void OnModelPropertyChanged(PropertyName property)
        {
            ModelPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));
        }
        #endregion protected Methods

        #region private Methods
        /// <summary>
        /// Maps a successor to the index stored in the model, and a missing successor to null. For
        /// example, a Next1 with PositionIndex 7 gives IndexNext1 = 7.
        /// </summary>
        private int? GetChildIndex(CourseTreeNode child)
        {
            if (child == null) return null;
            return child.PositionIndex;
        }

        /// <summary>
        /// Compares the shared start and home values with this node's index; an unassigned data
        /// object gives false.
        /// </summary>
        private void RefreshPositionIcons()
        {
            IsStartPosition = StartPosition?.Value == PositionIndex;
            IsHomePosition = HomePosition?.Value == PositionIndex;
        }
        #endregion private Methods

        #region public Methods
        /// <summary>
        /// Follows Parent links up to the topmost ancestor; a node without a parent is its own
        /// root.
        /// </summary>
        public CourseTreeNode FindRootNode()
        {
            var root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            return root;
        }

        /// <summary>
        /// Non-null data subscribes this node to the shared position objects, and null data
        /// unsubscribes it. Each subscribing call adds the handlers again, so pair it with a later
        /// null call. The flags are recomputed before the model is replaced.
        /// </summary>
        public void SetNewData(PositionData data)
        {
            if(data != null)
            {
                if(StartPosition != null)
                    StartPosition.PropertyChanged += ParameterPositionPropertyChanged;
                if (HomePosition != null)
                    HomePosition.PropertyChanged += ParameterPositionPropertyChanged;
                if (ActiveWaypoint != null)
                    ActiveWaypoint.PropertyChanged += ActiveWaypointPropertyChanged;
                if (IsMoving != null)
                    IsMoving.PropertyChanged += ActiveWaypointPropertyChanged;
            }
            else
            {
                if (StartPosition != null)
                    StartPosition.PropertyChanged -= ParameterPositionPropertyChanged;
                if (HomePosition != null)
                    HomePosition.PropertyChanged -= ParameterPositionPropertyChanged;
                if (ActiveWaypoint != null)
                    ActiveWaypoint.PropertyChanged -= ActiveWaypointPropertyChanged;
                if (IsMoving != null)
                    IsMoving.PropertyChanged -= ActiveWaypointPropertyChanged;
            }
            RefreshPositionIcons();
            ResetModel(data);
        }

        private void ParameterPositionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of the Value property matter; other notifications from the data object
            // are ignored.
            if (e.PropertyName == nameof(item.FenriVo.Models.DataObjects.NumericalData<int>.Value))
            {
                RefreshPositionIcons();
            }
        }

        /// <summary>
        /// Shared by ActiveWaypoint and IsMoving, so a change in either re-evaluates the same
        /// condition.
        /// </summary>
        private void ActiveWaypointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(item.FenriVo.Models.DataObjects.NumericalData<int>.Value))
            {
                if(IsMoving?.Value == true && ActiveWaypoint?.Value == PositionIndex)
                {
                    IsActiveWaypoint = true;
                }
                else
                {
                    IsActiveWaypoint = false;
                }
            }
        }
        #endregion

        #region Enumerable Methods
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Controls the the DFS order of nodes so that Node1 is processed first,
        /// then Node2 and then Self.
        /// </summary>
        public IEnumerator<CourseTreeNode> GetEnumerator()
        {
            // Post-order walk without recursion: each node is pushed while descending along Next1,
            // and its Next2, if present, is pushed beneath it as a marker. For A with Next1 B and
            // Next2 C, the walk yields B, then C, then A.
            var stack = new Stack<CourseTreeNode>();
            var current = this;
            do
            {
                // Push all branches till they cannot go further
                while (current != null)
                {
                    if (current.Next2 != null)
                    {
                        stack.Push(current.Next2);
                    }
                    stack.Push(current);
                    current = current.Next1;
                }

                current = stack.Pop();
                // When the entry under the popped node is its own Next2, that branch has not been
                // visited yet, so the node is pushed back and the walk descends into Next2.
                // Otherwise both branches are done and the node is yielded.
                if (stack.Any() && stack.Peek() == current.Next2)
                {
                    // Branch continues
                    stack.Pop();
                    stack.Push(current);
                    current = current.Next2;
                }
                else
                {
                    // Self must be returned
                    yield return current;
                    // Clearing current keeps the inner loop from descending again, so the next
                    // pass pops the parent.
                    current = null;
                }
            }
            while (stack.Count > 0);
        }

        /// <summary>
        /// Every node is initialized by its parent. That is, root is initialized at first 
        /// and leaf at last.
        /// </summary>
        public IEnumerable<CourseTreeNode> GetPreOrder()
        {
            // Pre-order walk: Next2 is pushed before Next1, so Next1's subtree is yielded first.
            // For A with Next1 B and Next2 C, the order is A, B, C.
            var stack = new Stack<CourseTreeNode>();
            stack.Push(this);
            while(stack.Count > 0)
            {
                var node = stack.Pop();
                if(node.Next2 != null)
                {
                    stack.Push(node.Next2);
                }
                if(node.Next1 != null)
                {
                    stack.Push(node.Next1);
                }
                yield return node;
            }
        }

        /// <summary>
        /// Yields ancestors from the nearest parent up to the root, with this node first when
        /// includingSelf is true; a root yields only itself or nothing.
        /// </summary>
        public IEnumerable<CourseTreeNode> GetParents(bool includingSelf = false)
        {
            var node = this;
            if (includingSelf)
            {
                yield return node;
            }
            while(node.Parent != null)
            {
                yield return node.Parent;
                node = node.Parent;
            }
        }
        #endregion Enumerable Methods

        public override string ToString()
        {
            return $"Index: {PositionIndex}, Next1: {Next1?.PositionIndex}, Next2: {Next2?.PositionIndex}, Parent: {Parent?.PositionIndex}";
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Both return null when the drag source or target is not a CourseTreeNode.
        /// </summary>
        public static CourseTreeNode GetSourceNode(this DragDropParameter parameter) => parameter.Source as CourseTreeNode;
        public static CourseTreeNode GetTargetNode(this DragDropParameter parameter) => parameter.Target as CourseTreeNode;
    }
}
