using item.EvsaLin;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Interop.DataWrapper
{
    /// <summary>
    /// String wrapper based on the <see cref="StringData"/> object.
    /// </summary>
    /// <seealso cref="item.FenriVo.Models.DataObjects.StringData" />
    /// <seealso cref="item.FenriVo.Interop.DataWrapper.IDataWrapper" />
    internal class StringWrapper : StringData, IDataWrapper
    {
        /// <inheritdoc />
        ComObjectType IDataWrapper.ObjectId => ObjectId;

        /// <summary>
        /// Gets the com object identifier.
        /// </summary>
        internal ComObjectType ObjectId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringWrapper"/> class.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        internal StringWrapper(ComObjectType objectId)
        {
            ObjectId = objectId;
        }

        /// <inheritdoc />
        void IDataWrapper.WriteChanges(IControllerCore objectService)
        {
            if (ObjectId >= ComObjectType.ILMUNAME1 && ObjectId <= ComObjectType.ILMUNAME3)
            {
                objectService.Name = Value;
            }
            else
            {
                objectService.WriteComObject(ObjectId, Value);
            }
        }

        /// <inheritdoc />
        void IDataWrapper.ReadValues(ComObjectValue source)
        {
            IsRefreshing = true;
            Value = source.GetValue<string>();
            HasChanged = false;
            IsRefreshing = false;
        }
    }
}
