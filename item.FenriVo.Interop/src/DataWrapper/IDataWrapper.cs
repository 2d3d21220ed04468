/*
 * Declares a per-object wrapper that writes its changes out and reads values in.
 */
using item.EvsaLin;

namespace item.FenriVo.Interop.DataWrapper;

internal interface IDataWrapper
{
    ComObjectType ObjectId { get; }
        
    void WriteChanges(IControllerCore objectService);
    void ReadValues(ComObjectValue source);
}
