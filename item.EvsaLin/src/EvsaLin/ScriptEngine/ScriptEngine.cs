/*
 * Runs a parsed script on a background thread, one command per loop pass, against the controller
 * reached through Service. LoadScript stops any run and parses text into Script via ScriptParser.
 * StartScript resets the position and signal flags and then starts or reuses the thread.
 * StopScript clears ScriptRunning and joins the thread. The loop thread and callers on other
 * threads share CurrentCommand, ScriptRunning and Signals. Completion, disconnection and failed
 * commands are reported through LogMessage, and the wrappers at the end forward calls to Service.
 */
using item.Shared.Logger;

namespace item.EvsaLin.ScriptEngine;

internal class ScriptEngine
{
    #region Fields

    internal string                               RawScript;
    internal List<ScriptCommand>                  Script;
    /// <summary>
    /// Index of the next command to execute; the loop increments it after each command and GotoLine
    /// overwrites it.
    /// </summary>
    internal int                                  CurrentCommand;
    internal DateTime                             ScriptStarted;
    /// <summary>
    /// Cleared by StopScript or by the loop itself to end a run; volatile so the loop thread sees
    /// writes made on other threads.
    /// </summary>
    internal volatile bool                        ScriptRunning;

    internal IControllerCore                      Service;
    internal Thread?                               ScriptEngineThread;

    /// <summary>
    /// Signal numbers set by SendScriptSignal; emptied on every start and stop.
    /// </summary>
    internal System.Collections.Concurrent.ConcurrentDictionary<int, bool> Signals = new();

    #endregion Fields

    #region Events

    public event Action<ScriptEngine, LogMessageEventArgs>? LogMessage;

    public event Action<ScriptEngine, ScriptSignal>? ScriptSignal;

    #endregion Events

    #region Constructors

    internal ScriptEngine(IControllerCore _Service)
    {
        Service = _Service;
    }

    #endregion Constructors

    /// <summary>
    /// A new thread is created only when none exists or the old one has stopped or is stopping. If
    /// the old thread is still alive, nothing is created and that loop carries on with the values
    /// StartScript has just reset.
    /// </summary>
    private void ReStartScriptingThread()
    {
        // Set before any thread starts so the loop's while condition holds on its first check.
        ScriptRunning = true;
        if (ScriptEngineThread != null)
            switch (ScriptEngineThread.ThreadState)
            {
                case ThreadState.Stopped:
                case ThreadState.Aborted:
                case ThreadState.AbortRequested:
                case ThreadState.StopRequested:
                    ScriptEngineThread =
                        new(Heartbeat)
                        {
                            Name = "ScriptingEngine"
                        };
                    ScriptEngineThread.Start();
                    return;
            }
        else
        {
            ScriptEngineThread = new Thread(Heartbeat) { Name = "ScriptingEngine" };
            ScriptEngineThread.Start();
        }
    }

    internal void Heartbeat()
    {
        while (ScriptRunning)
        {
            // Sleeps at least 1 ms per pass, so commands run at most about one per millisecond.
            Thread.Sleep(1);
            // validate connection
            if (!Service.IsConnected)
            {
                ScriptRunning = false;
                //! EVENT
                LogMessage?.Invoke(this, new LogMessageEventArgs { EventType = LogType.PROCESS_DISCONNECTED, Message = "DISCONNECTED" });
                return;
            }
            // Past the last command the run ends, and because ScriptRunning is now false, continue
            // leaves the loop; for a three-command script this happens when CurrentCommand reaches
            // 3.
            if (Script.Count <= CurrentCommand)
            {
                ScriptRunning = false;
                //! EVENT
                LogMessage?.Invoke(this, new LogMessageEventArgs { EventType = LogType.PROCESS_ENDED, Message = "COMPLETED" });
                continue;
            }

            var command = Script[CurrentCommand];
            var result = command.Execute();
            // A failed command is reported but does not stop the script; execution carries on with
            // the next command. A wait cut short by StopScript is not reported.
            if (result != LogErrorCodes.OK && ScriptRunning)
            {
                //! EVENT
                LogMessage?.Invoke(this, new
                                   LogMessageEventArgs {
                                       ErrorCode = (int)result,
                                       EventType = LogType.UNSPECIFIED_ERROR,
                                       Message = $"Script Error Line {CurrentCommand}: '{command.ToString()}' returned: {result.ToString()}"
                                   });
            }
            // Incremented after the command, so a command that calls GotoLine(n) during Execute
            // continues at n + 1, the command after the tag.
            CurrentCommand++;
        }
    }

    internal Dictionary<int, string> LoadScript(string rawScript)
    {
        // Stops and joins any running thread before Script is replaced.
        StopScript();

        RawScript = rawScript;
        Dictionary<int, string> ScriptErrors = new();
        // Errors are keyed by the parser's line index; an empty dictionary means none were found.
        Script = ScriptParser.ParseToCommandQueue(this, rawScript, ref ScriptErrors);
        return ScriptErrors;
    }

    /// <summary>
    /// Each command is listed with its index, framed by STARTSCRIPT and ENDSCRIPT lines and ended
    /// with CRLF.
    /// </summary>
    public string GetScript()
    {
        string res = "STARTSCRIPT\r\n";
        for (int x = 0; x < Script.Count; x++)
            res += $"{x} {Script[x].ToString()}\r\n";
        res += "ENDSCRIPT\r\n";
        return res;
    }

    internal bool StartScript()
    {
        // An empty script is not started and false is returned.
        if (Script.Count == 0)
            return false;

        Signals.Clear();
        ScriptStarted = DateTime.UtcNow;
        CurrentCommand = 0;
        ReStartScriptingThread();

        return true;
    }

    internal void StopScript()
    {
        // The flag is cleared first so the loop exits at its next check before Join waits for it.
        ScriptRunning = false;
        ScriptStarted = DateTime.MinValue;
        Signals.Clear();
        if (ScriptEngineThread != null)
        {
            // Waits for the loop, and a running PAUSE or WAIT, to notice ScriptRunning is false.
            ScriptEngineThread.Join();
            ScriptEngineThread = null;
        }
    }

    /// <summary>
    /// Weiterleiten vom Signal an den Warte-Handler
    /// </summary>
    internal void SendScriptSignal(ScriptSignal signal)
    {
        try
        {
            // Only the key SIGNAL is handled; Value must be a boxed int, and any other type fails
            // the cast and is silently ignored.
            if (signal.Key == "SIGNAL")
                try
                {
                    int nr = (int)signal.Value;
                    Signals[nr] = true;
                }
                catch
                {
                    // Discard all Errors
                }
        }
        catch
        {
            // Discard all Errors
        }
    }

    /// <summary>
    /// Durchsucht das Skript nach gegebenem Tag und gibt den Index des
    /// Tags im Skript zurück. Wird der Tag nicht gefunden, wird -1 zurückgegeben
    /// </summary>
    internal int GetTagIndex(string tag)
    {
        if (Script == null)
            return -1;
        // Both 'LOOP' and 'LOOP:' find the tag named 'LOOP:'; the first match in script order
        // wins.
        if (!tag.EndsWith(":"))
            tag += ":";
        for (int x = 0; x < Script.Count; x++)
        {
            var command = Script[x];
            if ((command.Command == ScriptCommandType.TAG) && (command as ScriptCommand_TAG)?.TagName == tag)
                return x;
        }

        return -1; // error: Tag not existing
    }

    /// <summary>
    /// Durchsucht das gegebene Skript nach gegebenem Tag und gibt den Index
    /// des Tags im Skript zurück. Wird der Tag nicht gefunden, wird -1 zurückgegeben
    /// </summary>
    internal static int GetTagIndex(List<ScriptCommand> Script, string tag)
    {
        // Same search over a given list, used while parsing, before the engine's Script is
        // assigned.
        if (Script == null)
            return -1;
        if (!tag.EndsWith(":"))
            tag += ":";
        for (int x = 0; x < Script.Count; x++)
        {
            var command = Script[x];
            if ((command.Command == ScriptCommandType.TAG) && (command as ScriptCommand_TAG)?.TagName == tag)
                return x;
        }

        return -1; // error: Tag not existing
    }

    internal void GotoLine(int tagIndex)
    {
        CurrentCommand = tagIndex;
    }

    internal void TransmitScriptSignal(ScriptSignal signal)
    {
        // Stamps the signal with this controller's serial number as Source before raising
        // ScriptSignal.
        signal.Source = Service.SerialNumber;
        ScriptSignal?.Invoke(this, signal);
    }

    #region Valley->Engine

    /// <summary>
    /// These wrappers forward script actions to Service and add fixed arguments: true flags, the
    /// CURRENTLY_SET reference direction and the value 5 in SetPosition.
    /// </summary>
    internal LogErrorCodes SendMovementCommandToController(MovementMode MoveAction, double Position, double Speed, double Accel, PositioningMode Mode) =>
        Service.SendMovementCommandToController(MoveAction, Position, Speed, Accel, Mode, true);

    internal LogErrorCodes SetPosition(int PositionIndex, PositioningMode Modus, double Ziel, double Speed, double Accel, int Successor1, int Successor2, double EndSpeed) =>
        Service.SetPosition(PositionIndex, Modus, Ziel, Speed, Accel, 5, Successor1, Successor2, EndSpeed);

    internal LogErrorCodes StartReferencing() => Service.StartReferencing(ReferenceDirection.CURRENTLY_SET, true);

    internal LogErrorCodes EnableController() => Service.SendDeviceCommandToController(IlmuCmd.EnableController);

    internal LogErrorCodes DisableController() => Service.SendDeviceCommandToController(IlmuCmd.DisableController);

    internal LogErrorCodes ClearWarningsAndErrors() => Service.ClearWarningsAndErrors();

    internal bool GetDigitalIn(int DIN) => Service.IsDinEnabled(DIN);

    /// <summary>
    /// The pin number is cast straight to DigitalOut.
    /// </summary>
    internal LogErrorCodes SetDOUT(int DOUT, bool Value) => Service.SetDigitalOutput((DigitalOut)DOUT, Value);

    #endregion Valley->Engine
}
