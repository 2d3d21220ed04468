using System.Collections.Generic;
using System.Linq;
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Interop.DataWrapper
{
    /// <summary>
    /// Unsigned integer array wrapper based on the <see cref="UIntArrayData"/> object.
    /// </summary>
    /// <seealso cref="item.FenriVo.Models.DataObjects.UIntArrayData" />
    /// <seealso cref="IArrayWrapper" />
    /// <seealso cref="item.FenriVo.Interop.DataWrapper.IDataWrapper" />
    internal class UIntArrayWrapper : UIntArrayData, IArrayWrapper, IDataWrapper
    {
        /// <summary>
        /// The available indices to read or write the values of the <see cref="NumericalArrayData{T}.Values"/> collection from.
        /// </summary>
        private readonly List<int> _availableIndices;

        /// <summary>
        /// Gets the com object identifier.
        /// </summary>
        internal ComObjectType ObjectId { get; private set; }

        /// <summary>
        /// Gets the com object index identifier.
        /// </summary>
        internal ComObjectType IndexId { get; private set; }

        /// <inheritdoc />
        ComObjectType IDataWrapper.ObjectId => ObjectId;

        /// <summary>
        /// Initializes a new instance of the <see cref="UIntArrayWrapper"/> class.
        /// </summary>
        /// <param name="index">The input <see cref="UIntData"/> index object.</param>
        /// <param name="value">The input <see cref="UIntData"/> containing the value.</param>
        /// <param name="indices">The available indices available to read or write the values from.</param>
        internal UIntArrayWrapper(UIntData index, UIntData value, params int[] indices)
            : base(value)
        {
            // Convert the input number of availableIndices into a list of integers.
            _availableIndices = indices.ToList();

            // Directly obtain the ObjectId and IndexId variable from the IDataWrapper input parameters.
            var wrapper = (IDataWrapper)value;
            var indexWrapper = (IDataWrapper)index;

            ObjectId = wrapper.ObjectId;
            IndexId = indexWrapper.ObjectId;
        }

        /// <inheritdoc />
        void IArrayWrapper.SetValue(int index, object value)
        {
            RefreshValue(index, (uint)value);
        }

        /// <inheritdoc />
        void IArrayWrapper.RefreshAllValues(IControllerCore objectService)
        {
            foreach (var index in _availableIndices)
            {
                objectService.GetComObjectValue(IndexId, index, ObjectId);
            }
        }

        /// <inheritdoc />
        void IDataWrapper.WriteChanges(IControllerCore objectService)
        {
            lock (Changes)
            {
                foreach (var change in Changes)
                {
                    objectService.WriteComObject(IndexId, change.Key, ObjectId, change.Value);
                }

                Changes.Clear();
                HasChanged = false;
            }
        }

        void IDataWrapper.ReadValues(ComObjectValue source)
        {

        }
    }

}
