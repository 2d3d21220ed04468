using System;
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Interop.DataDefinition
{
    /// <summary>
    /// Extension class for the <see cref="RangeDefinition"/> class.
    /// </summary>
    public static class DefinitionExtension
    {
        /// <summary>
        /// Defines the minimum calculation of the definition.
        /// </summary>
        /// <param name="target">The target definition.</param>
        /// <param name="calculation">The minimum calculation.</param>
        /// <returns>The target definition.</returns>
        public static RangeDefinition WithMinimum(this RangeDefinition target, Func<double> calculation)
        {
            target.MinimumCalculation = calculation;
            return target;
        }

        /// <summary>
        /// Defines the maximum calculation of the definition.
        /// </summary>
        /// <param name="target">The target definition.</param>
        /// <param name="calculation">The maximum calculation.</param>
        /// <returns>The target definition.</returns>
        public static RangeDefinition WithMaximum(this RangeDefinition target, Func<double> calculation)
        {
            target.MaximumCalculation = calculation;
            return target;
        }

        /// <summary>
        /// Defines the dependency of the calculation with other <see cref="ComObjectType"/>(s).
        /// </summary>
        /// <param name="target">The target definition.</param>
        /// <param name="dependency">The dependency identifier.</param>
        /// <returns>The target definition.</returns>
        public static RangeDefinition WithDependency(this RangeDefinition target, ComObjectType dependency)
        {
            target.Dependencies.Add(dependency);
            return target;
        }
    }
}
