using System.ComponentModel;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Interop.DataWrapper
{
    /// <summary>
    /// Special wrapper class for processing two <see cref="IntData"/> objects as a single <see cref="long"/> object.
    /// </summary>
    /// <seealso cref="item.FenriVo.Models.DataObjects.LongData" />
    internal class LongWrapper : LongData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LongWrapper"/> class.
        /// </summary>
        /// <param name="high">The high value.</param>
        /// <param name="low">The low value.</param>
        public LongWrapper(IntData high, IntData low)
            : base(high, low)
        {
            // Subscribe to change events in the two input parameters.
            high.PropertyChanged += SourcePropertyChanged;
            low.PropertyChanged += SourcePropertyChanged;
        }

        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NumericalData<int>.Value))
            {
                var high = (long)High.Value << 32;
                var low = (long)(uint)Low.Value;

                Value = high + low;
            }
        }
    }
}
