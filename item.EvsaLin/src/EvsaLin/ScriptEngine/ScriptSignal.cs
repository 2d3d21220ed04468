/*
 * Key/value message passed between script engines; Source is stamped on transmit.
 */
namespace item.EvsaLin.ScriptEngine;

public class ScriptSignal
{
    public uint Source = 0;
    public uint Destination = 0;
    public string Key;
    public object Value = null;

    public ScriptSignal()
    {
    }
}
