/*
 * Declares setting an element by index and refreshing all values from a controller.
 */
using item.EvsaLin;

namespace item.FenriVo.Interop.DataWrapper;

internal interface IArrayWrapper
{
    void SetValue(int index, object value);
    void RefreshAllValues(IControllerCore objectService);
}
