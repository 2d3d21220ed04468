/*
 * Defines event payloads that carry either a ControllerAction or an Exception, and the set of
 * actions a controller can report, including two SD-card parameter failure values.
 */
using System;

namespace item.FenriVo.Interop
{
    public class ActionEventArgs
    {
        /// <summary>
        /// Set only in the constructor, so the payload is fixed once created.
        /// </summary>
        public ControllerAction Action { get; private set; }
        public ActionEventArgs(ControllerAction action)
        {
            Action = action;
        }
    }

    public class ErrorEventArgs
    {
        public Exception Error { get; private set; }
        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }
    }

    public enum ControllerAction
    {
        None,
        Save,
        SaveToTable,
        SaveAndReset,
        Reset,
        ResetToDefaults,
        LoadFromTable,
        LoadFromSD,
        SaveSDCard,
        LoadSDCardParameterFail,
        SaveSDCardParameterFail
    }
}
