using System;

namespace item.EvsaLin
{
    /// <summary>
    /// Abbildung der Statusbits für Identifikation und MOK-Lauf
    /// </summary>
    [Flags]
    public enum IdentMOKStatus
    {
        /// <summary>
        /// IdleNoError is 0, so HasFlag(IdleNoError) is always true; check for idle with equality
        /// instead.
        /// </summary>
        IdleNoError = 0x00,	/* offen                     aus         aus     */
		IdentRunning = 0x01,	/* Identifikation gestartet  an          aus     */
		IdentSuccess = 0x02,	/* Identifikation erfolgreich offen      an      */
		/// <summary>
		/// The two MOK-start bits record whether the run began with command 0x11 or 0x12; both can
		/// be set in the same status.
		/// </summary>
		MOKStartedWith0x11 = 0x04,	/* 0x11 ausgeführt           an          an      */
		MOKStartedWith0x12 = 0x08,	/* 0x12 ausgeführt           offen       an      */
		MOKRunning = 0x10,	/* Fehler                    an          an      */
		/// <summary>
		/// Each status bit is independent, so identification and MOK bits can be read from one
		/// value together.
		/// </summary>
		SpeedGovernorOptimizerRunning = 0x20    /* Fehler                    offen       offen   */
	}
}
