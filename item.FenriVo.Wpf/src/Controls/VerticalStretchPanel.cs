/*
 * Stacks its children top to bottom at full panel width and shares the available height among
 * them, either in equal slices or in proportion to the height each child asks for when
 * unconstrained. MeasureOverride fills finalHeights for every child and then measures the child at
 * that height. ArrangeOverride reads the same dictionary, so arrange must follow a measure over
 * the same children. With proportional sizing, MeasureOriginalHeights runs first and stores each
 * unconstrained height and their sum.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace item.FenriVo.Wpf.Controls
{
    public class VerticalStretchPanel : Panel
    {
        /// <summary>
        /// Unconstrained desired height per child, rebuilt by MeasureOriginalHeights and read only
        /// in proportional mode.
        /// </summary>
        private Dictionary<UIElement, double> originalHeights;
        private double totalOriginalHeights;
        /// <summary>
        /// Height given to each child in the last measure pass, reused unchanged by
        /// ArrangeOverride.
        /// </summary>
        private Dictionary<UIElement, double> finalHeights;

        public bool UseProportionalSizing { get; set; }

        public VerticalStretchPanel()
        {
            originalHeights = new Dictionary<UIElement, double>();
            finalHeights = new Dictionary<UIElement, double>();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size mySize = new Size(0, 0);

            // In a VirtualStretchPanel, height and width of all children is determined by the StretchPanel --> clear
            finalHeights.Clear();

            if (UseProportionalSizing)
            {
                MeasureOriginalHeights();
            }

            // has to be done in two phases to ensure that heights are set first, then width
            foreach (UIElement child in Children)
            {
                if (!UseProportionalSizing)
                {
                    CalculateUnifiedHeight(child, availableSize.Height);
                } else
                {
                    CalculateProportionalHeight(child, availableSize.Height);
                }

                // Guards the rule that every child received a height; a second height for the same
                // child would already make Dictionary.Add throw.
                if (!finalHeights.ContainsKey(child))
                {
                    throw new Exception("An element has not been measured correctly!");
                }

                child.Measure(new Size(availableSize.Width, finalHeights[child]));
                // the real minsize might be larger than the value calculated above
                // we calculate the max value of all arranged elements
                if (child.DesiredSize.Width > mySize.Width)
                {
                    mySize.Width = child.DesiredSize.Width;
                }
                // we also calculate the height to return later, which is the sum of all child heights
                mySize.Height += child.DesiredSize.Height;
            }

            // Width is that of the widest child and height the sum of desired heights, which can
            // differ from the heights handed out.
            return mySize;
        }

        private void MeasureOriginalHeights()
        {
            totalOriginalHeights = 0;
            originalHeights.Clear();

            foreach (UIElement child in Children)
            {
                // a child's constraint width should be infinite to get the original desired width and height
                double inf = double.PositiveInfinity;
                child.Measure(new Size(inf, inf));
                originalHeights.Add(child, child.DesiredSize.Height);
                totalOriginalHeights += child.DesiredSize.Height;
            }
        }

        private void CalculateProportionalHeight(UIElement element, double availableHeight)
        {
            if (!originalHeights.ContainsKey(element))
            {
                throw new Exception("Call \"MeasureOriginalWidths()\" before calculating proportional!");
            }

            double originalHeight = originalHeights[element];
            // Example: children with unconstrained heights 20 and 60 give ratios 0.25 and 0.75, so
            // 400 available pixels become 100 and 300.
            double ratio = totalOriginalHeights > 0 ? originalHeight / totalOriginalHeights : 1.0 / Children.Count;

            // A zero share stays 0 also under unlimited height, where 0 times infinity gives NaN.
            finalHeights.Add(element, ratio > 0 ? ratio * availableHeight : 0);
        }

        private void CalculateUnifiedHeight(UIElement element, double availableHeight)
        {
            // Equal share: with 4 children and 400 available pixels, each child gets 100.
            finalHeights.Add(element, availableHeight / Children.Count);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double currentVerticalOffset = 0;

            foreach (UIElement child in Children)
            {
                double h = finalHeights[child];
                if (double.IsInfinity(h))
                {
                    h = child.DesiredSize.Height;
                }

                // Children are laid end to end at their stored heights, each stretched to the full
                // final width.
                child.Arrange(new Rect(0, currentVerticalOffset, finalSize.Width, h));
                currentVerticalOffset += h;
            }

            return finalSize; // Returns the final Arranged size
        }
    }
}
