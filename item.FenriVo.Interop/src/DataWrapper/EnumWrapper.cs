using System.Collections.Generic;
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Interop.DataWrapper
{
    /// <summary>
    /// Enumeration wrapper based on the <see cref="EnumData"/> object.
    /// </summary>
    /// <seealso cref="item.FenriVo.Models.DataObjects.EnumData" />
    internal class EnumWrapper : EnumData, IDataWrapper
    {
        /// <inheritdoc />
        ComObjectType IDataWrapper.ObjectId => ObjectId;

        /// <summary>
        /// Gets the com object identifier.
        /// </summary>
        internal ComObjectType ObjectId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumWrapper"/> class.
        /// </summary>
        /// <param name="objectId">The com object identifier.</param>
        /// <param name="translations">The translations.</param>
        internal EnumWrapper(ComObjectType objectId, IDictionary<int, string> translations)
            : base(translations)
        {
            ObjectId = objectId;
        }

        /// <inheritdoc />
        void IDataWrapper.ReadValues(ComObjectValue source)
        {
            if (source.VariableType == typeof(int))
            {
                Value = source.GetValue<int>();
            }
            else
            {
                Value = (int)source.GetValue<uint>();
            }
        }

        /// <inheritdoc />
        void IDataWrapper.WriteChanges(IControllerCore objectService)
        {

        }
    }
}
