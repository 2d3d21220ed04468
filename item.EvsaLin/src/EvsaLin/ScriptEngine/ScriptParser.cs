/*
 * Turns script text into a list of ScriptCommand objects and normalizes the words users type.
 * ParseToCommandQueue fills the translation tables on first use and splits the text on CRLF. It
 * hands each line to ScriptCommand.ParseScriptCommand and collects that call's errors, then
 * resolves every GOTO's tag to an index in the finished list. Translate and ReadValueWithUnit use
 * the same static table to map German and English synonyms and unit spellings onto one canonical
 * token.
 */
using System.Collections.Generic;

namespace item.EvsaLin.ScriptEngine;

public static class ScriptParser
{
    #region Fields

    /// <summary>
    /// Maps a synonym to its canonical token; keys match exactly and case-sensitively, so 'METER'
    /// becomes 'M' but 'Meter' is left as is.
    /// </summary>
    static readonly Dictionary<string, string> ScriptTranslations = new();
    static readonly List<string> ScriptCommands = new();

    #endregion Fields

    internal static List<ScriptCommand> ParseToCommandQueue(ScriptEngine engine, string input, ref Dictionary<int, string> ScriptErrors)
    {
        // Tables are filled once, on the first parse; a second fill would throw because Add
        // rejects duplicate keys.
        if (ScriptTranslations.Count <= 0)
            LoadTranslationTables();
        List<ScriptCommand> queue = new();

        // Only CRLF separates lines, and blank lines are dropped, so error keys count non-empty
        // lines: in "A", blank, "B" an error on B is stored under 1.
        var lines = input.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        for (int x = 0; x < lines.Length; x++)
        {
            // Convert line to a ScriptCommand and receive error if appropriate
            var command = ScriptCommand.ParseScriptCommand(engine, lines[x], out string error);
            // Lines that yield no command are left out, so queue positions can differ from line
            // indexes.
            if (command != null)
                queue.Add(command);
            if (!string.IsNullOrWhiteSpace(error))
                ScriptErrors[x] = error;
        }

        // validate commands
        foreach (var command in queue)
            if (command.Command == ScriptCommandType.GOTO)
            {
                // Resolved only after the whole queue is built, so forward jumps find later tags;
                // a missing tag gives TagIndex -1. The static GetTagIndex is used because
                // engine.Script is not yet assigned.
                var tg = command as ScriptCommand_GOTO;
                tg.TagIndex = ScriptEngine.GetTagIndex(queue, tg.Tag);
            }

        return queue;
    }

    public static string Translate(string word)
    {
        // Words without an entry come back unchanged.
        if (ScriptTranslations.ContainsKey(word))
            return ScriptTranslations[word];
        else
            return word;
    }

    /// <summary>
    /// Splits a token such as '250MM' into (250, 'MM'): digits and punctuation build the number and
    /// letters build the unit, while everything else, such as spaces, is dropped.
    /// </summary>
    public static KeyValuePair<double, string> ReadValueWithUnit(string value)
    {
        //  extracts data and unit
        var chunk = "";
        var unit = "";
        double val = double.NaN;
        foreach (var c in value)
            if (char.IsDigit(c) || char.IsPunctuation(c))
                chunk += c;
            else if (char.IsLetter(c))
                unit += c;

        if (chunk.Length > 0)
            try
            {
                // A comma is read as the decimal point, so '1,5SEKUNDEN' gives (1.5, 'SEC');
                // unparsable text such as '1.2.3', or no digits at all, leaves NaN.
                val = double.Parse(chunk.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { }
        if (unit.Length > 0)
            unit = Translate(unit);
        return new KeyValuePair<double, string>(val, unit);
    }

    /// <summary>
    /// ScriptCommands holds the canonical tokens, and ScriptTranslations maps each synonym onto one
    /// of them.
    /// </summary>
    private static void LoadTranslationTables()
    {
        ScriptCommands.Add("STARTSCRIPT");
        ScriptCommands.Add("ENDSCRIPT");
        ScriptCommands.Add("WAITSIGNAL");
        ScriptCommands.Add("MOVE");
        ScriptCommands.Add("SIGNAL");
        ScriptCommands.Add("PAUSE");
        ScriptCommands.Add("MS");
        ScriptCommands.Add("SEC");
        ScriptCommands.Add("MIN");
        ScriptCommands.Add("M");
        ScriptCommands.Add("MM");
        ScriptCommands.Add("CM");

        // waiting
        ScriptTranslations.Add("WAIT", "WAITSIGNAL");
        ScriptTranslations.Add("WART", "WAITSIGNAL");
        ScriptTranslations.Add("WARTE", "WAITSIGNAL");
        ScriptTranslations.Add("WARTEN", "WAITSIGNAL");
        ScriptTranslations.Add("WAITFOR", "WAITSIGNAL");
        ScriptTranslations.Add("WARTEAUF", "WAITSIGNAL");
        // Bewegungs-Befehl
        ScriptTranslations.Add("BEWEG", "MOVE");
        ScriptTranslations.Add("BEWEGE", "MOVE");
        ScriptTranslations.Add("BEWEGEN", "MOVE");
        ScriptTranslations.Add("GEH", "MOVE");
        ScriptTranslations.Add("GEHE", "MOVE");
        ScriptTranslations.Add("GEHEN", "MOVE");
        ScriptTranslations.Add("GO", "MOVE");
        // Zeiteinheiten
        ScriptTranslations.Add("MILLISECONDS", "MS");
        ScriptTranslations.Add("MILISECONDS", "MS");
        ScriptTranslations.Add("MILLISECOND", "MS");
        ScriptTranslations.Add("MILISECOND", "MS");
        ScriptTranslations.Add("MILLISEKUNDE", "MS");
        ScriptTranslations.Add("MILISEKUNDE", "MS");
        ScriptTranslations.Add("MILLISEKUNDEN", "MS");
        ScriptTranslations.Add("MILISEKUNDEN", "MS");
        ScriptTranslations.Add("MSECS", "MS");
        ScriptTranslations.Add("MSEC", "MS");
        ScriptTranslations.Add("SECONDS", "SEC");
        ScriptTranslations.Add("SECOND", "SEC");
        ScriptTranslations.Add("SECS", "SEC");
        ScriptTranslations.Add("SEKUNDE", "SEC");
        ScriptTranslations.Add("SEKUNDEN", "SEC");
        // A lone 'S' is read as seconds.
        ScriptTranslations.Add("S", "SEC");
        ScriptTranslations.Add("MINUTEN", "MIN");
        ScriptTranslations.Add("MINS", "MIN");
        ScriptTranslations.Add("MINUTE", "MIN");
        ScriptTranslations.Add("MINUTES", "MIN");
        // Wegeinheiten (für Eingabe vom Benutzer)
        ScriptTranslations.Add("METER", "M");
        ScriptTranslations.Add("METERS", "M");
        ScriptTranslations.Add("MTR", "M");
        ScriptTranslations.Add("MTRS", "M");
        ScriptTranslations.Add("CENTIMETER", "CM");
        ScriptTranslations.Add("CENTIMETERS", "CM");
        ScriptTranslations.Add("ZENTIMETER", "CM");
        ScriptTranslations.Add("ZENTIMETERS", "CM");
        ScriptTranslations.Add("CMTR", "CM");
        ScriptTranslations.Add("CMTRS", "CM");
        ScriptTranslations.Add("MILIMETER", "MM");
        ScriptTranslations.Add("MILLIMETER", "MM");
        ScriptTranslations.Add("MILIMETERS", "MM");
        ScriptTranslations.Add("MILLIMETERS", "MM");
        ScriptTranslations.Add("MMTR", "MM");
        ScriptTranslations.Add("MMTRS", "MM");

        // German verb forms for SIGNAL and PAUSE.
        ScriptTranslations.Add("SIGNALISIERE", "SIGNAL");
        ScriptTranslations.Add("SIGNALISIER", "SIGNAL");
        ScriptTranslations.Add("PAUSIERE", "PAUSE");
        ScriptTranslations.Add("PAUSIER", "PAUSE");
    }
}
