using item.EvsaLin;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Interop.DataWrapper
{
    /// <summary>
    /// Unsigned integer wrapper based on the <see cref="UIntData"/> object.
    /// </summary>
    /// <seealso cref="item.FenriVo.Models.DataObjects.UIntData" />
    /// <seealso cref="item.FenriVo.Interop.DataWrapper.IDataWrapper" />
    internal class UIntWrapper : UIntData, IDataWrapper
    {
        /// <inheritdoc />
        ComObjectType IDataWrapper.ObjectId => ObjectId;

        /// <summary>
        /// Gets the com object identifier.
        /// </summary>
        internal ComObjectType ObjectId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UIntWrapper"/> class.
        /// </summary>
        /// <param name="objectId">The com object identifier.</param>
        internal UIntWrapper(ComObjectType objectId)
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
            Value = (uint)(dynamic)source.GetValue();
            VolatileValue = Value;
            ControllerMinimum = (uint)source.iMinValue;
            ControllerMaximum = (uint)source.iMaxValue;
            HasChanged = false;
            IsRefreshing = false;
        }
    }
}
