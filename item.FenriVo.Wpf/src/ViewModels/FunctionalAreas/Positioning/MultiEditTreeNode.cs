/*
 * Edits several course nodes at once through a single node-shaped view model. Each speed property
 * reads the value shared by all wrapped nodes' models, or null when they differ. Writing a value
 * stores it into every model and raises the model-change event. Editing state is pushed to every
 * wrapped node, while highlighting goes only to the last one.
 */
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.Positioning;
using System;
using System.Collections.Generic;
using System.Linq;
using TriniDat.AFW.Shared;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning
{
    public class MultiEditTreeNode : CourseTreeNode
    {
        /// <summary>
        /// Copied into a read-only list at construction, so later changes to the source sequence
        /// are not seen.
        /// </summary>
        private readonly IReadOnlyList<CourseTreeNode> _nodes;
        public IEnumerable<CourseTreeNode> Nodes => _nodes;

        /// <summary>
        /// Assigning null leaves all models unchanged and raises nothing.
        /// </summary>
        public double? DrivingSpeed
        {
            get => GetValue(x => x.DrivingSpeed);
            set
            {
                if (value.HasValue)
                {
                    SetValue(x => x.DrivingSpeed = value.Value);
                    OnModelPropertyChanged(x => x.DrivingSpeed);
                }
            }
        }

        public double? Acceleration
        {
            get => GetValue(x => x.Acceleration);
            set
            {
                if (value.HasValue)
                {
                    SetValue(x => x.Acceleration = value.Value);
                    OnModelPropertyChanged(x => x.Acceleration);
                }
            }
        }

        public double? Deceleration
        {
            get => GetValue(x => x.Deceleration);
            set
            {
                if (value.HasValue)
                {
                    SetValue(x => x.Deceleration = value.Value);
                    OnModelPropertyChanged(x => x.Deceleration);
                }
            }
        }

        /// <summary>
        /// The node's own PositionIndex is the default 0.
        /// </summary>
        public MultiEditTreeNode(IEnumerable<CourseTreeNode> nodes)
            : base(default)
        {
            _nodes = nodes.ToList().AsReadOnly();

        }

        /// <summary>
        /// Applies the setter to each wrapped node's Model, in list order.
        /// </summary>
        private void SetValue(Action<PositionData> setValue)
        {
            foreach (var node in Nodes)
            {
                setValue(node.Model);
            }
        }

        /// <summary>
        /// Models with speeds 1.5, 1.5 and 2.0 give the distinct values {1.5, 2.0}, so the result
        /// is null, while all 1.5 gives 1.5. An empty node list also gives null.
        /// </summary>
        private double? GetValue(Func<PositionData, double> getValue)
        {
            var results = Nodes.Select(x => getValue(x.Model)).Distinct().ToList();
            if (results.Count == 1)
            {
                return results.First();
            }
            return null;
        }

        /// <summary>
        /// Takes the name of the member that LinqAnalyzer.ResolveMember returns for the expression
        /// and, unless that name is blank, raises the change through the ModelPropertyChanged
        /// event.
        /// </summary>
        private void OnModelPropertyChanged<T>(System.Linq.Expressions.Expression<Func<PositionData, T>> property)
        {
            var modelProp = LinqAnalyzer.ResolveMember(property);
            var name = modelProp.Name;
            if (!string.IsNullOrWhiteSpace(name))
            {
                OnModelPropertyChanged(new PropertyName(name));
            }
        }

        /// <summary>
        /// The base override runs first, so successor indices and icons are handled before the
        /// change is passed to the wrapped nodes.
        /// </summary>
        protected override void OnPropertyChanged(PropertyName property)
        {
            base.OnPropertyChanged(property);
            if (property.Equals(() => IsEditing))
            {
                foreach (var node in Nodes)
                {
                    node.IsEditing = IsEditing;
                }
            }
            else if(property.Equals(() => IsHighlighted))
            {
                Nodes.Last().IsHighlighted = IsHighlighted;
            }
        }
    }
}
