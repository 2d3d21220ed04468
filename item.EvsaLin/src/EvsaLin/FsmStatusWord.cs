using System;

namespace item.EvsaLin
{
    /// <summary>
    /// Flags enum: the low four bits hold the StateMachine flags and the high six bits hold mode
    /// and status flags, all tested independently.
    /// </summary>
    [Flags]
    public enum FsmStatusWord
    {
        None = 0,

        /// <summary>
        /// Bits 0 to 3 are separate flags, so several state machine bits can be set at once.
        /// </summary>
        StateMachine1 = (1 << 0),
        StateMachine2 = (1 << 1),
        StateMachine3 = (1 << 2),
        StateMachine4 = (1 << 3),

        Bit4 = (1 << 4),
        Bit5 = (1 << 5),
        Bit6 = (1 << 6),
        Bit7 = (1 << 7),
        Bit8 = (1 << 8),
        Bit9 = (1 << 9),

        /// <summary>
        /// Warning stays set while any warning exists, even one that is not displayed, so it can be
        /// set when no warning is shown.
        /// </summary>
        Warning = (1 << 10), ///*!< Bit set as long at least one warning exists (even not displayed warnings) */
        GeneralError = (1 << 11), ///*!< Wert aktueller Status bei einem Anlagenfehlerzustand (FBA, Drahtbruch, MotorÜT, KS, ...) */
        SafetyReached = (1 << 12), ///*!< Sicherer Zustand hergestellt (GLR für STOA, STOP oder Klemmen AUS für STOD) */
        SafetyRequested = (1 << 13), ///*!< Sichere Abschaltung angefordert (Öffnen (bzw. STOP für STOA) der SID bzw. Geberfehler bzw. STOP-Aufforderung am Bus) */
        /// <summary>
        /// ServiceMode and NormalMode are separate bits; the shown code does not make them
        /// exclusive.
        /// </summary>
        ServiceMode = (1 << 14), ///*!< Bit set, if service mode is active */
        NormalMode = (1 << 15) ////*!< Bit set, if controller is in normal operational mode */
    }
}
