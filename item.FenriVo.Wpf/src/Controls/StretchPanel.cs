/*
 * Lays children out left to right in one row, splitting the available width among them. By default
 * every child gets an equal share; with UseProportionalSizing each child is first measured
 * unconstrained and receives a share proportional to that natural width. MeasureOverride fills
 * finalWidths and ArrangeOverride reads it, so arranging depends on a measure pass over the same
 * children.
 */
namespace item.FenriVo.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public class StretchPanel : Panel
    {
        private Dictionary<UIElement, double> originalWidths;
        private double totalOriginalWidth;
        /// <summary>
        /// Width assigned to each child by the last measure pass; cleared at the start of every
        /// measure.
        /// </summary>
        private Dictionary<UIElement, double> finalWidths;

        public bool UseProportionalSizing { get; set; }

        public StretchPanel()
            : base()
        {
            originalWidths = new Dictionary<UIElement, double>();
            finalWidths = new Dictionary<UIElement, double>();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var desiredSize = new Size(0d, 0d);
            finalWidths.Clear();

            if (UseProportionalSizing)
            {
                MeasureOriginalWidths();
            }

            foreach (UIElement childElement in Children)
            {
                if (!UseProportionalSizing)
                {
                    CalculateUnifiedWidth(childElement, availableSize.Width);
                }
                else
                {
                    CalculateProportionalWidth(childElement, availableSize.Width);
                }

                if (!finalWidths.ContainsKey(childElement))
                {
                    throw new Exception("An element has not been measured correctly!");
                }

                childElement.Measure(new Size(finalWidths[childElement], availableSize.Height));
                if (childElement.DesiredSize.Height > desiredSize.Height)
                {
                    desiredSize.Height = childElement.DesiredSize.Height;
                }

                // The reported width is the sum of the children's desired widths rather than the
                // available width, and the height is that of the tallest child.
                desiredSize.Width += childElement.DesiredSize.Width;
            }

            return desiredSize;
        }

        private void MeasureOriginalWidths()
        {
            this.totalOriginalWidth = 0d;
            this.originalWidths.Clear();

            foreach (UIElement childElement in this.Children)
            {
                double inf = double.PositiveInfinity;
                childElement.Measure(new Size(inf, inf));
                this.originalWidths.Add(childElement, childElement.DesiredSize.Width);
                this.totalOriginalWidth += childElement.DesiredSize.Width;
            }
        }

        private void CalculateProportionalWidth(UIElement element, double availableWidth)
        {
            if (!this.originalWidths.ContainsKey(element))
            {
                throw new Exception("Call \"MeasureOriginalWidths()\" before calculating proportional!");
            }

            // Example: natural widths 50 and 150 give shares of 25% and 75%, so 400 available
            // yields 100 and 300.
            double percentage = this.totalOriginalWidth > 0d ? this.originalWidths[element] / this.totalOriginalWidth : 0d;
            // A zero share stays 0 also under unlimited width, where 0 times infinity gives NaN.
            this.finalWidths.Add(element, percentage > 0d ? percentage * availableWidth : 0d);
        }

        private void CalculateUnifiedWidth(UIElement element, double availableWidth)
        {
            // Example: 300 wide with three children gives each child 100.
            this.finalWidths.Add(element, availableWidth / this.Children.Count);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double totalWidth = 0d;

            foreach (UIElement childElement in this.Children)
            {
                // A child not seen by the last measure pass has no entry here, and the lookup
                // throws.
                double width = this.finalWidths[childElement];
                if (double.IsInfinity(width))
                {
                    width = childElement.DesiredSize.Width;
                }
                childElement.Arrange(new Rect(totalWidth, 0d, width, finalSize.Height));
                totalWidth += width;
            }

            return finalSize;
        }
    }
}
