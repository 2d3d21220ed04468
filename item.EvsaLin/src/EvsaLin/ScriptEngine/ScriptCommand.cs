/*
 * Turns one line of script text into a command object and later runs it against the script engine.
 * ParseScriptCommand uppercases the line and picks a subclass from the first word. It calls that
 * subclass's Parse to fill fields from the remaining tokens, and only then attaches the engine.
 * Execute later reads those fields and forwards them to engine calls for movement, outputs,
 * signals, waypoints and waiting. Parse returns null on success, or the line followed by " ->
 * Error: ..." text. Every Execute except TAG's sets IsRunning and CommandStarted for the length of
 * the call, and the wait commands poll engine state until a condition holds, a timeout passes or
 * the script stops.
 */
using System;
using System.Linq;
using System.Globalization;

namespace item.EvsaLin.ScriptEngine
{
    /// <summary>
    /// Each name except NULL is also the script keyword that must equal the translated first word
    /// of a line.
    /// </summary>
    enum ScriptCommandType
    {
        NULL,
        MOVE,
        WAITSIGNAL,
        PAUSE,
        SETDOUT,
        SIGNAL,
        GOTO,
        TAG,
        ENABLE,
        DISABLE,
        RESET,
        REF,
        WAITDIN,
        SETWP,
        MOVEWP
    }

    abstract class ScriptCommand
    {
        public ScriptCommandType Command;
        /// <summary>
        /// Set to UtcNow at the start of Execute; PAUSE, WAITDIN and WAITSIGNAL measure their
        /// elapsed time from it.
        /// </summary>
        public DateTime CommandStarted;
        /// <summary>
        /// True only while Execute runs on the calling thread; the TAG command never sets it.
        /// </summary>
        public bool IsRunning = false;
        /// <summary>
        /// Assigned by ParseScriptCommand after Parse returns, so no Parse implementation may use
        /// it, while Execute needs it set.
        /// </summary>
        public ScriptEngine ScriptEngine;

        /// <summary>
        /// Receives the whole uppercased line with the keyword still in it, so arguments start at
        /// token 1; returns null on success or an error text built from the line.
        /// </summary>
        public abstract string Parse(string line);
        public abstract LogErrorCodes Execute();

        public ScriptCommand(ScriptCommandType _Command)
        {
            Command = _Command;
        }

        /// <summary>
        /// The command is returned even when its Parse sets LineError, so a caller must check
        /// LineError as well as a null result.
        /// </summary>
        public static ScriptCommand ParseScriptCommand(ScriptEngine engine, string line, out string LineError)
        {
            ScriptCommand Command = null;
            LineError = null;

            // A line with no space is a tag when it ends with ':', otherwise a command without
            // arguments (ENABLE, REF, ...); an unknown single word returns null with no error.
            if (!line.Contains(" ") && !line.EndsWith(":"))
                line += " ";

            // Uppercasing comes after the tag test but before any parsing, so tag names, keywords
            // and words such as REPLACE or TRUE are all compared in uppercase.
            line = line.ToUpper();

            // A tag is a single word ending in ':', so 'loop:' becomes TagName 'LOOP:'. A line
            // like 'loop: x' has a space and goes to keyword lookup instead.
            if (!line.Contains(" ") && line.EndsWith(":"))
            {
                Command = new ScriptCommand_TAG();
                if (Command != null)
                {
                    LineError = Command.Parse(line);
                    Command.ScriptEngine = engine;
                }
                return Command;
            }

            // Only the first word is translated and then compared with the enum names; NULL has
            // no case here, so it produces no command.
            var str = ScriptParser.Translate(line.Substring(0, line.IndexOf(' ')));
            var names = Enum.GetNames(typeof(ScriptCommandType));
            for (int i = 0; i < names.Length; i++)
            {
                if (str == names[i])
                {
                    // Index i selects the same member in both arrays because Enum.GetNames and
                    // Enum.GetValues both list members in value order.
                    switch ((ScriptCommandType)Enum.GetValues(typeof(ScriptCommandType)).GetValue(i))
                    {
                        case ScriptCommandType.MOVE:
                            Command = new ScriptCommand_MOVE();
                            break;
                        case ScriptCommandType.WAITSIGNAL:
                            Command = new ScriptCommand_WAITSIGNAL();
                            break;
                        case ScriptCommandType.PAUSE:
                            Command = new ScriptCommand_PAUSE();
                            break;
                        case ScriptCommandType.SETDOUT:
                            Command = new ScriptCommand_SETDOUT();
                            break;
                        case ScriptCommandType.SIGNAL:
                            Command = new ScriptCommand_SIGNAL();
                            break;
                        case ScriptCommandType.GOTO:
                            Command = new ScriptCommand_GOTO();
                            break;
                        case ScriptCommandType.TAG:
                            Command = new ScriptCommand_TAG();
                            break;
                        case ScriptCommandType.ENABLE:
                            Command = new ScriptCommand_ENABLE();
                            break;
                        case ScriptCommandType.DISABLE:
                            Command = new ScriptCommand_DISABLE();
                            break;
                        case ScriptCommandType.RESET:
                            Command = new ScriptCommand_RESET();
                            break;
                        case ScriptCommandType.REF:
                            Command = new ScriptCommand_REF();
                            break;
                        case ScriptCommandType.WAITDIN:
                            Command = new ScriptCommand_WAITDIN();
                            break;
                        case ScriptCommandType.SETWP:
                            Command = new ScriptCommand_SETWP();
                            break;
                        case ScriptCommandType.MOVEWP:
                            Command = new ScriptCommand_MOVEWP();
                            break;
                    }

                    break;
                }
            }

            // Parse runs before the engine is attached, and a parse error still yields a returned
            // command.
            if (Command != null)
            {
                LineError = Command.Parse(line);
                Command.ScriptEngine = engine;
            }

            return Command;
        }
    }

    class ScriptCommand_DISABLE : ScriptCommand
    {
        public ScriptCommand_DISABLE() : base(ScriptCommandType.DISABLE) { }

        public override string ToString()
        {
            return "DISABLE";
        }

        /// <summary>
        /// Takes no arguments; anything after the keyword is ignored.
        /// </summary>
        public override string Parse(string line)
        {
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            var result = ScriptEngine.DisableController();

            IsRunning = false;
            return result;
        }
    }

    class ScriptCommand_ENABLE : ScriptCommand
    {
        public ScriptCommand_ENABLE() : base(ScriptCommandType.ENABLE) { }

        public override string ToString()
        {
            return "ENABLE";
        }

        public override string Parse(string line)
        {
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            var result = ScriptEngine.EnableController();

            IsRunning = false;
            return result;
        }
    }

    class ScriptCommand_GOTO : ScriptCommand
    {
        /// <summary>
        /// Stored with a trailing ':', the same form a TAG line keeps in TagName, so 'GOTO loop'
        /// gives 'LOOP:'.
        /// </summary>
        public string Tag;
        /// <summary>
        /// Parse never sets this, so it stays -1 unless something assigns it after parsing; Execute
        /// hands it to GotoLine as is.
        /// </summary>
        public int TagIndex = -1;

        public ScriptCommand_GOTO() : base(ScriptCommandType.GOTO) { }

        public override string ToString()
        {
            return "GOTO " + Tag;
        }

        public override string Parse(string line)
        {
            // Split(' ') keeps empty tokens, so 'GOTO  loop' with two spaces yields an empty token
            // and the Tag becomes ':'.
            var param = line.Split(' ');
            if (param.Length < 2)
                return line + " -> Error: Command missing arguments";
            Tag = param[1];
            if (!Tag.EndsWith(":"))
                Tag += ":";
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            ScriptEngine.GotoLine(TagIndex);

            IsRunning = false;
            return LogErrorCodes.OK;
        }
    }

    class ScriptCommand_MOVE : ScriptCommand
    {
        public double Position = 0;
        public double Speed = 100;
        public double Accel = 3000;
        public PositioningMode Mode = PositioningMode.PosAppend;

        public ScriptCommand_MOVE() : base(ScriptCommandType.MOVE) { }

        public override string ToString()
        {
            // The '0.' format rounds to whole numbers, so re-parsing this text loses fractions.
            // The mode name, such as PosReplace, still matches after uppercasing because the mode
            // search uses Contains.
            return "MOVE " + Position.ToString("0.") + " MM " + Speed.ToString("0.") + " MM/S " + Accel.ToString("0.") + " MM/S2 " + Mode.ToString();
        }
        
        /// <summary>
        /// The defaults are restored on every call, so a reused instance never keeps values from an
        /// earlier line.
        /// </summary>
        public override string Parse(string line)
        {
            Position = 0;
            Speed = 100;
            Accel = 3000;
            Mode = PositioningMode.PosAppend;
            // Empty tokens are kept. An extra space before the position leaves Position at 0,
            // while extra spaces further on are skipped as non-numbers.
            var param = line.Split(' ');
            if (param.Length < 2)
                return line + " -> Error: Command missing arguments";

            // Commas become dots, so '12,5' reads as 12.5. A failed TryParse writes 0 into
            // Position, and no error is returned.
            double.TryParse(param[1].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out Position);

            int e = 2;
            // Tokens that do not parse are skipped, so "MOVE 100 MM 50 MM/S" reads the position
            // 100 and the speed 50. If no token parses, Speed keeps its default of 100.
            for (; param.Length > e; e++)
            {
                if (double.TryParse(param[e].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out double speed))
                {
                    Speed = speed;
                    ++e;
                    break;
                }
            }
            // The accel search resumes where the speed search stopped. For 'MOVE 100,5 MM 50 MM/S
            // 2000 MM/S2 R', the position is 100.5, 'MM' is skipped, the speed is 50, 'MM/S' is
            // skipped and the accel is 2000. The mode loop then skips 'MM/S2' and reads R as
            // PosReplace.
            for (; param.Length > e; e++)
            {
                if (double.TryParse(param[e].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out double accel))
                {
                    Accel = accel;
                    ++e;
                    break;
                }
            }
            // The mode is recognized only when numeric speed and accel tokens come before it,
            // because each earlier search moves e past every token it rejects; 'MOVE 100 REPLACE'
            // keeps PosAppend. IGNORE is tested first, so a token containing several keywords
            // takes the earliest one tested.
            for (; param.Length > e; e++)
            {
                if (param[e].Contains("IGNORE") || param[e] == "I")
                {
                    Mode = PositioningMode.PosIgnore;
                    ++e;
                    break;
                }
                else if (param[e].Contains("REPLACE") || param[e] == "R")
                {
                    Mode = PositioningMode.PosReplace;
                    ++e;
                    break;
                }
                else if (param[e].Contains("APPEND") || param[e] == "A")
                {
                    Mode = PositioningMode.PosAppend;
                    ++e;
                    break;
                }
            }

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // The result code comes straight from the engine's movement call.
            var result = ScriptEngine.SendMovementCommandToController(MovementMode.MoveToPosition, Position, Speed, Accel, Mode);

            IsRunning = false;
            return result;
        }
    }

        class ScriptCommand_MOVEWP : ScriptCommand
    {
        //MOVEWP <wpIndex>
        
        public int WPIndex = 0;

        public ScriptCommand_MOVEWP() : base(ScriptCommandType.MOVEWP) { }

        public override string ToString()
        {
            return "MOVEWP " + WPIndex.ToString();
        }

        public override string Parse(string line)
        {
            var param = line.Split(' ');
            if (param.Length < 2)
                return line + " -> Error: Command missing arguments";

            // There is no comma handling here. A non-integer index such as '2,5' fails, and
            // TryParse writes 0 without any error being returned.
            int.TryParse(param[1], NumberStyles.Number, CultureInfo.InvariantCulture, out WPIndex);

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // The waypoint index travels in the position argument, with speed and accel passed as
            // 0 and the mode as PosAppend.
            var result = ScriptEngine.SendMovementCommandToController(MovementMode.MoveToWaypoint, WPIndex, 0, 0, PositioningMode.PosAppend);

            IsRunning = false;
            return result;
        }
    }

    class ScriptCommand_PAUSE : ScriptCommand
    {
        public double DurationMS = 0;

        public ScriptCommand_PAUSE() : base(ScriptCommandType.PAUSE) { }

        public override string ToString()
        {
            return "PAUSE " + DurationMS + " MS";
        }

        public override string Parse(string line)
        {
            // Set before the argument check, so a PAUSE without arguments reports an error but
            // still holds 1000 ms.
            DurationMS = 1000;
            // Limiting the split to two parts keeps the value and its unit together in one string
            // for ReadValueWithUnit.
            var param = line.Split(' ', 2);
            if (param.Length < 2)
                return line + " -> Error: Command missing arguments";
            var value = ScriptParser.ReadValueWithUnit(param[1]);
            // A NaN in Key marks a number that ReadValueWithUnit could not read.
            if (double.IsNaN(value.Key))
                return line + " -> Error: Parsing Duration failed";
            DurationMS = value.Key;
            if (!string.IsNullOrWhiteSpace(value.Value))
            {
                // Only SEC and MIN scale the value, and any other unit leaves it in milliseconds.
                // With SEC, 2 becomes 2000 ms; with MIN, 1.5 becomes 90000 ms.
                switch(value.Value)
                {
                    case "SEC":
                        DurationMS *= 1000;
                        break;
                    case "MIN":
                        DurationMS *= 60000;
                        break;
                }
            }

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // Polls in a tight loop without sleeping, so the calling thread stays busy for the
            // whole pause. Stopping the script ends the pause early and still returns OK, and a
            // duration of 0 or less returns on the first check.
            do
            {
                TimeSpan t = DateTime.UtcNow - CommandStarted;
                if (t.TotalMilliseconds >= DurationMS || !ScriptEngine.ScriptRunning)
                    break;
            }
            while (true);

            IsRunning = false;
            return LogErrorCodes.OK;
        }
    }

    class ScriptCommand_REF : ScriptCommand
    {
        public ScriptCommand_REF() : base(ScriptCommandType.REF) { }

        public override string ToString()
        {
            return "REF";
        }

        public override string Parse(string line)
        {
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            var result = ScriptEngine.StartReferencing();

            IsRunning = false;
            return result;
        }
    }

    class ScriptCommand_RESET : ScriptCommand
    {
        public ScriptCommand_RESET() : base(ScriptCommandType.RESET) { }

        public override string ToString()
        {
            return "RESET";
        }

        public override string Parse(string line)
        {
            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            var result = ScriptEngine.ClearWarningsAndErrors();

            IsRunning = false;
            return result;
        }
    }

    class ScriptCommand_SETDOUT : ScriptCommand
    {
        public int DOUT = 0;
        public bool Value = false;

        public ScriptCommand_SETDOUT() : base(ScriptCommandType.SETDOUT) { }

        public override string ToString()
        {
            return "SETDOUT " + DOUT + " " + Value.ToString().ToUpper();
        }
        
        public override string Parse(string line)
        {
            DOUT = 0;
            Value = false;
            var param = line.Split(' ');
            // Both an output number and a value are required. DOUT uses a plain int parse, so a
            // non-integer returns an error instead of becoming 0.
            if (param.Length < 3)
                return line + " -> Error: Command missing arguments";

            if (!int.TryParse(param[1], out DOUT))
                return line + " -> Error: Parsing DOUT failed";
            // Any other word, including FALSE or 0, gives false. ENABLE is matched with Contains,
            // so ENABLED also counts as true.
            if (param[2] == "1" || param[2].ToUpper() == "TRUE" || param[2].ToUpper() == "WAHR" || param[2].ToUpper().Contains("ENABLE") || param[2].ToUpper() == "YES" || param[2].ToUpper() == "ACTIVE")
                Value = true;

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // The outcome of the engine call is not inspected, so this command always reports OK.
            ScriptEngine.SetDOUT(DOUT, Value);

            IsRunning = false;
            return LogErrorCodes.OK;
        }
    }

        class ScriptCommand_SETWP : ScriptCommand
    {
        //SETWP <ID> <Position> <Speed> <Accel> <PositioningMode> S1: <Successor1> S2: <Successor2>
        
        public int WPIndex = 264;
        public double Position = 0;
        public double Speed = 100;
        public double Accel = 3000;
        public PositioningMode Mode = PositioningMode.PosAppend;
        /// <summary>
        /// -1 is what stays when no successor number is given.
        /// </summary>
        public int Successor1 = -1;
        public int Successor2 = -1;

        /// <summary>
        /// Read from the first number after the successors. ToString writes it after an 'EndSpeed:'
        /// label, which Parse skips as a non-number.
        /// </summary>
        public double EndSpeed = 0;

        public ScriptCommand_SETWP() : base(ScriptCommandType.SETWP) { }

        public override string ToString()
        {
            return "SETWP " + WPIndex + " " + Position.ToString("0.") + " MM " + Speed.ToString("0.") + " MM/S " + Accel.ToString("0.") + " MM/S2 " + Mode.ToString() + " S1: " + Successor1 + " S2: " + Successor2 + " EndSpeed: " + EndSpeed.ToString("0.");
        }

        public override string Parse(string line)
        {
            WPIndex = 264;
            Position = 0;
            Speed = 100;
            Accel = 3000;
            Mode = PositioningMode.PosAppend;
            Successor1 = -1;
            Successor2 = -1;
            EndSpeed = 0;
            // Unlike MOVE, empty tokens are dropped, so repeated spaces never shift token
            // positions.
            var param = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Index and position are required. WPIndex keeps 264 only on this error path, because
            // the TryParse below writes 0 when the index is not an integer.
            if (param.Length < 3)
                return line + " -> Error: Command missing arguments";

            int.TryParse(param[1], NumberStyles.Number, CultureInfo.InvariantCulture, out WPIndex);
            double.TryParse(param[2].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out Position);
            // For 'SETWP 3 250 80 1500 R S1: 4 S2: 5 20' the result is index 3, position 250,
            // speed 80, accel 1500, PosReplace, successors 4 and 5 and end speed 20. The same
            // ordering rule as MOVE applies, so the mode is found only after a numeric speed and
            // accel.
            int e = 3;
            for (; param.Length > e; e++)
            {
                if (double.TryParse(param[e].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out double speed))
                {
                    Speed = speed;
                    ++e;
                    break;
                }
            }
            for (; param.Length > e; e++)
            {
                if (double.TryParse(param[e].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out double accel))
                {
                    Accel = accel;
                    ++e;
                    break;
                }
            }
            for (; param.Length > e; e++)
            {
                if (param[e].Contains("IGNORE") || param[e] == "I")
                {
                    Mode = PositioningMode.PosIgnore;
                    ++e;
                    break;
                }
                else if (param[e].Contains("REPLACE") || param[e] == "R")
                {
                    Mode = PositioningMode.PosReplace;
                    ++e;
                    break;
                }
                else if (param[e].Contains("APPEND") || param[e] == "A")
                {
                    Mode = PositioningMode.PosAppend;
                    ++e;
                    break;
                }
            }
            // Successors are found as the next integers after the mode; the labels "S1:" and "S2:"
            // fail int parsing and are skipped. If none is found, the default of -1 stays.
            for (; param.Length > e; e++)
            {
                if (int.TryParse(param[e], NumberStyles.Number, CultureInfo.InvariantCulture, out int successor1))
                {
                    Successor1 = successor1;
                    ++e;
                    break;
                }
            }
            for (; param.Length > e; e++)
            {
                // NumberStyles.Number accepts a leading sign, so the '-1' that ToString writes for
                // an unset successor reads back as -1.
                if (int.TryParse(param[e], NumberStyles.Number, CultureInfo.InvariantCulture, out int successor2))
                {
                    Successor2 = successor2;
                    ++e;
                    break;
                }
            }
            for (; param.Length > e; e++)
            {
                // TryParse writes straight into EndSpeed and sets it to 0 on each rejected token,
                // so it ends as the first number found or as 0.
                if (double.TryParse(param[e].Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out EndSpeed))
                {
                    ++e;
                    break;
                }
            }

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // The result code comes straight from the engine.
            var result = ScriptEngine.SetPosition(WPIndex, Mode, Position, Speed, Accel, Successor1, Successor2, EndSpeed);

            IsRunning = false;
            return result;
        }
    }

    class ScriptCommand_SIGNAL : ScriptCommand
    {
        public uint ILMUSerial = 0;
        public int SignalID = 0;

        public ScriptCommand_SIGNAL() : base(ScriptCommandType.SIGNAL) { }

        public override string ToString()
        {
            return "SIGNAL <" + ILMUSerial + "> " + SignalID;
        }
        
        public override string Parse(string line)
        {
            ILMUSerial = 0;
            SignalID = 0;
            var param = line.Split(' ');
            // Both the serial and the signal id are required and must parse as unsigned and signed
            // integers, otherwise the matching error text is returned.
            if (param.Length < 3)
                return line + " -> Error: Command missing arguments";

            if (!uint.TryParse(param[1], out ILMUSerial))
                return line + " -> Error: Parsing ILMUSerial failed";
            if (!int.TryParse(param[2], out SignalID))
                return line + " -> Error: Parsing SignalID failed";

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;
            // The signal is keyed 'SIGNAL', carries SignalID as its value and is addressed to
            // ILMUSerial. The command reports OK without checking delivery.
            ScriptEngine.TransmitScriptSignal(new ScriptSignal()
            {
                Destination = ILMUSerial,
                Key = "SIGNAL",
                Value = SignalID
            });
            IsRunning = false;
            return LogErrorCodes.OK;
        }
    }

    class ScriptCommand_TAG : ScriptCommand
    {
        public string TagName;

        public ScriptCommand_TAG() : base(ScriptCommandType.TAG) { }

        public override string ToString()
        {
            return TagName;
        }

        public override string Parse(string line)
        {
            // Keeps the whole uppercased line with its trailing ':'.
            TagName = line;
            return null;
        }

        /// <summary>
        /// A tag only marks a position for GOTO, so running it does nothing and leaves IsRunning
        /// and CommandStarted unchanged.
        /// </summary>
        public override LogErrorCodes Execute()
        {
            return LogErrorCodes.OK;
        }
    }

    class ScriptCommand_WAITDIN : ScriptCommand
    {
        public int DIN = 0;
        /// <summary>
        /// A value of 0 or less means no timeout.
        /// </summary>
        public double HowLongMS = 0;

        public ScriptCommand_WAITDIN() : base(ScriptCommandType.WAITDIN) { }

        public override string ToString()
        {
            return "WAITDIN " + DIN + (HowLongMS > 0 ? " " + HowLongMS + " MS" : "");
        }

        public override string Parse(string line)
        {
            DIN = 0;
            HowLongMS = 0;
            // At most three parts are produced, so everything after the input number stays one
            // string for ReadValueWithUnit.
            var param = line.Split(' ', 3);
            if (param.Length < 2)
                return line + " -> Error: Command missing arguments";

            if (!int.TryParse(param[1], out DIN))
                return line + " -> Error: Parsing DIN failed";

            if (param.Length > 2)
            {
                var value = ScriptParser.ReadValueWithUnit(param[2]);
                if (double.IsNaN(value.Key))
                    return line + " -> Error: Parsing HowLongMS failed";
                HowLongMS = value.Key;
                if (!string.IsNullOrWhiteSpace(value.Value))
                {
                    switch(value.Value)
                    {
                        case "SEC":
                            HowLongMS *= 1000;
                            break;
                        case "MIN":
                            HowLongMS *= 60000;
                            break;
                    }
                }
            }

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // Polls GetDigitalIn without sleeping until the input reads true and returns OK, or
            // the timeout passes, or the script stops. The last two both return CommandTimeout,
            // and with HowLongMS at 0 only the input or stopping the script ends the wait.
            while (ScriptEngine.ScriptRunning && (HowLongMS <= 0 || (DateTime.UtcNow - CommandStarted).TotalMilliseconds < HowLongMS))
            {
                if (ScriptEngine.GetDigitalIn(DIN))
                {
                    IsRunning = false;
                    return LogErrorCodes.OK;
                }
            }

            IsRunning = false;
            return LogErrorCodes.CommandTimeout;
        }
    }

    class ScriptCommand_WAITSIGNAL : ScriptCommand
    {
        public int SignalID = 0;
        public double HowLongMS = 0;

        public ScriptCommand_WAITSIGNAL() : base(ScriptCommandType.WAITSIGNAL) { }

        public override string ToString()
        {
            return "WAITSIGNAL " + SignalID + (HowLongMS > 0 ? " " + HowLongMS + " MS" : "");
        }
        
        public override string Parse(string line)
        {
            SignalID = 0;
            HowLongMS = 0;
            var param = line.Split(' ', 3);
            if (param.Length < 2)
                return line + " -> Error: Command missing arguments";

            if (!int.TryParse(param[1], out SignalID))
                return line + " -> Error: Parsing SignalID failed";

            if (param.Length > 2)
            {
                var value = ScriptParser.ReadValueWithUnit(param[2]);
                if (double.IsNaN(value.Key))
                    return line + " -> Error: Parsing HowLongMS failed";
                HowLongMS = value.Key;
                if (!string.IsNullOrWhiteSpace(value.Value))
                {
                    switch(value.Value)
                    {
                        case "SEC":
                            HowLongMS *= 1000;
                            break;
                        case "MIN":
                            HowLongMS *= 60000;
                            break;
                    }
                }
            }

            return null;
        }

        public override LogErrorCodes Execute()
        {
            IsRunning = true;
            CommandStarted = DateTime.UtcNow;

            // Same exit rules as WAITDIN: stopping the script or passing HowLongMS ends the wait
            // with CommandTimeout.
            while (ScriptEngine.ScriptRunning && (HowLongMS <= 0 || (DateTime.UtcNow - CommandStarted).TotalMilliseconds < HowLongMS))
            {
                // TryUpdate with new value false and expected value true succeeds only while the
                // flag is true, and it resets the flag in the same step. Each received signal
                // therefore satisfies one wait, and a later WAITSIGNAL for the same id waits for a
                // new one.
                if (ScriptEngine.Signals.TryUpdate(SignalID, false, true))
                {
                    IsRunning = false;
                    return LogErrorCodes.OK;
                }
            }

            IsRunning = false;
            return LogErrorCodes.CommandTimeout;
        }
    }
}
