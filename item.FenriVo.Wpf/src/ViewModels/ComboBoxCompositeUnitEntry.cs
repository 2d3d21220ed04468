using System;
using System.Linq.Expressions;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels
{
    /// <summary>
    /// Holds an value, a corresponding composite unit name (e.g. /min), and its denominator (the predefined divisor).
    /// <br/>
    /// The resulting name (e.g. mm/min) is created dynamically through the INotifyPropertyChange mechanics and it's
    /// <see cref="ViewModel{TModel}.OnPropertyChanged(PropertyName)"/> method.
    /// </summary>
    public class ComboBoxCompositeUnitEntry : ViewModel
    {
        private string _name;
        private string _numeratorUnit;

        /// <summary>
        /// Gets the entry's name.
        /// <br/>
        /// Format: "{<see cref="NumeratorUnit"/>}/{<see cref="DivisorUnit"/>}" e.g. mm/min.
        /// </summary>
        public string Name
        {
            get => _name;
            private set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Gets or sets the numerator unit.
        /// <br/>
        /// Format: "{<see cref="NumeratorUnit"/>}/{<see cref="DivisorUnit"/>}" e.g. mm/min.
        /// </summary>
        public string NumeratorUnit
        {
            get => _numeratorUnit;
            set
            {
                _numeratorUnit = value;
                OnPropertyChanged(() => NumeratorUnit);
            }
        }
        
        /// <summary>
        /// Gets the divisor unit.
        /// <br/>
        /// Format: "{<see cref="NumeratorUnit"/>}/{<see cref="DivisorUnit"/>}" e.g. mm/min.
        /// </summary>
        public string DivisorUnit { get; private set; }
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        public uint Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComboBoxCompositeUnitEntry"/> class.
        /// </summary>
        /// <param name="divisorUnit">The divisor unit.</param>
        /// <param name="value">The value.</param>
        public ComboBoxCompositeUnitEntry(string divisorUnit, uint value)
        {
            DivisorUnit = divisorUnit;
            // Placeholder numerator; the setter already builds the Name, e.g. "?/min", before a
            // real unit is assigned.
            NumeratorUnit = "?";
            Value = value;
        }

        /// <summary>
        /// Executes an action whenever any property changes.
        /// </summary>
        /// <param name="property">The changed property.</param>
        protected override void OnPropertyChanged(PropertyName property)
        {
            // Recomputes Name whenever NumeratorUnit changes, e.g. "mm" with divisor "min" gives
            // "mm/min". A changed DivisorUnit does not update Name, but it is set only in the
            // constructor.
            if (property.Equals(() => NumeratorUnit))
            {
                Name = string.Join("/", NumeratorUnit, DivisorUnit);
            }
            base.OnPropertyChanged(property);
        }
    }
}
