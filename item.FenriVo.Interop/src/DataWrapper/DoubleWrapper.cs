using item.EvsaLin;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Interop.DataWrapper
{
    /// <summary>
    /// Double wrapper based on the <see cref="DoubleData"/> object.
    /// </summary>
    /// <seealso cref="item.FenriVo.Models.DataObjects.DoubleData" />
    /// <seealso cref="item.FenriVo.Interop.DataWrapper.IDataWrapper" />
    internal class DoubleWrapper : DoubleData, IDataWrapper
    {
        /// <inheritdoc />
        ComObjectType IDataWrapper.ObjectId => ObjectId;

        /// <summary>
        /// Gets the com object identifier.
        /// </summary>
        internal ComObjectType ObjectId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleWrapper"/> class.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        internal DoubleWrapper(ComObjectType objectId)
        {
            ObjectId = objectId;
        }

        /// <inheritdoc />
        void IDataWrapper.WriteChanges(IControllerCore objectService)
        {
            objectService.WriteComObject(ObjectId, Value);
        }

        /// <inheritdoc />
        void IDataWrapper.ReadValues(ComObjectValue source)
        {
            IsRefreshing = true;
            // The object's value in its own registered type, converted: a page may show it as another type.
            Value = (double)(dynamic)source.GetValue();
            VolatileValue = Value;
            ControllerMinimum = source.MinValue;
            ControllerMaximum = source.MaxValue;
            HasChanged = false;
            IsRefreshing = false;
        }

        /// <summary>
        /// Sets the frontend minimum value.
        /// </summary>
        /// <param name="minimum">The minimum value.</param>
        internal void SetFrontendMinimum(double? minimum)
        {
            FrontendMinimum = minimum;
        }

        /// <summary>
        /// Sets the frontend maximum value.
        /// </summary>
        /// <param name="maximum">The maximum value.</param>
        internal void SetFrontendMaximum(double? maximum)
        {
            FrontendMaximum = maximum;
        }
    }
}
