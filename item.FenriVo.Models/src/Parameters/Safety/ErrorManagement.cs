/*
 * Holds two integer arrays, important errors and minimal actions, with no ProductData entry.
 */
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Models.Parameters.Safety;

public class ErrorManagement
{
    public IntArrayData ImportantErrors { get; set; }
    public IntArrayData MinimalActions { get; set; }
}
