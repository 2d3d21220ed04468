using item.EvsaLin;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Interop.DataWrapper
{
    /// <summary>
    /// Integer wrapper based on the <see cref="IntData"/> object.
    /// </summary>
    /// <seealso cref="item.FenriVo.Models.DataObjects.IntData" />
    /// <seealso cref="item.FenriVo.Interop.DataWrapper.IDataWrapper" />
    internal class IntWrapper : IntData, IDataWrapper
    {
        /// <inheritdoc />
        ComObjectType IDataWrapper.ObjectId => ObjectId;

        /// <summary>
        /// Gets the com object identifier.
        /// </summary>
        internal ComObjectType ObjectId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntWrapper"/> class.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        internal IntWrapper(ComObjectType objectId)
        {
            // Save to the variables.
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
            Value = (int)(dynamic)source.GetValue();
            VolatileValue = Value;
            ControllerMinimum = (int)source.iMinValue;
            ControllerMaximum = (int)source.iMaxValue;
            HasChanged = false;
            IsRefreshing = false;
        }
    }
}
