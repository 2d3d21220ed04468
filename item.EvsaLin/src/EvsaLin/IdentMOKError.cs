namespace item.EvsaLin
{
    /// <summary>
    /// Codes step by 0x100, so the low byte is always zero; the codes are grouped into app-layer
    /// and transport-layer errors.
    /// </summary>
    public enum IdentMOKError
    {
		NoError = 0x0000,

		// app layer
		UserCanceled = 0x0100,	/* no error: user canceled or aborted due to transport error */
		ServoError = 0x0200,	/* amplifier over temperatur, or signal short circuit */
		LockBitsSet = 0x0300,	/* lock bits, writing and controller switch not possible */
		MasterSlaveNotSupported = 0x0400,
		DualEncoderNotSupported = 0x0500,
		Reserved = 0x0600,

		// transport layer
		MOTID_IError = 0x0700,	/* I_ErrorType of MOTID */
		PowerNotEnabled = 0x0800,	/* power relais was not closed */
		AxisMoveTimeout = 0x0900,	/* axis move movement was not fast enough, maybe it is not moved manually */
		MOTID_WError = 0x0A00,	/* W_ErrorType of MOTID */
		SuddenDrop = 0x0B00,	/* sudden drop >50% of actual value */
		WrongMoveDirection = 0x0C00,	/* sign of settled value has not been preserved */
		AxisBlockedBoth = 0x0D00,	/* hard block in both directions */
		AxisBlockedPos = 0x0E00,	/* hard block in positive mechanical direction */
		AxisBlockedNeg = 0x0F00,	/* hard block in negative mechanical direction */
		InternalSequenceError = 0x1000,	/* error to control amplifier turn on off */
		NoServoStandstill = 0x1100,	/* position is changing */
		NoDriveControl = 0x1200,	/* controller amplifier setup failed */
		DiracNoData = 0x1300,	/* no steps or error calculated */
		DiracCorruptPos = 0x1400,	/* problem with positive moves */
		DiracCorruptNeg = 0x1500,	/* problem with negative moves */
		/// <summary>
		/// The 50 percent limit is the area bound stated for this error.
		/// </summary>
		DiracAreaTooBigPos = 0x1600,	/* positive dirac area too big 50% */
		DiracAreaTooBigNeg = 0x1700,	/* negative dirac area too big 50% */
		/// <summary>
		/// Unstable means more than 400 steps were measured and the gap between maximum and rise
		/// time is over 100 percent.
		/// </summary>
		DiracDriveUnstablePos = 0x1800,	/* drive becomes unstable steps measured >400 and difference between max. and rise time > 100% */
		DiracDriveUnstableNeg = 0x1900,	/* drive becomes unstable steps measured >400 and difference between max. and rise time > 100% */
		NoBetterParaFound = 0x2000,
		NoIntersection = 0x2100,	/* overshoot limit to low no intersection */
		TooManyIntersections = 0x2200,
		/// <summary>
		/// The best overshoot the tuning can support is 10 percent.
		/// </summary>
		OvershootTooBig = 0x2300,	/* best supportable overshoot 10% */
		RPMTooHigh = 0x2400,	/* speed too high for this amplifier */
		/// <summary>
		/// Valid rise times run from 2 up to 220 samples; a settling time over 110 samples raises
		/// SettlingTimeTooBig.
		/// </summary>
		RiseTimeTooSmall = 0x2500,	/* min. possible rise time 2 samples */
		RiseTimeTooBig = 0x2600,	/* rise time required more than 220 samples */
		SettlingTimeTooBig = 0x2700,	/* done settling time 110 samples */
		GainTooManyRetries = 0x2800,	/* first gain optimization, cannot find stable loop */
		TimeTooManyRetries = 0x2900,	/* second gain optimization, cannot find fast loop */
		NoAxisFound = 0x2A00,	/* presence check failed */
		/// <summary>
		/// Codes 0x3000 to 0x3200 are reported by firmware older than version 1.2.
		/// </summary>
		UZKWasUnloaded = 0x3000,	/* as of firmware update older than version 1.2 */
		PowerWasDisabled = 0x3100,	/* as of firmware update older than version 1.2 */
		ControlWasDisabled = 0x3200,	/* as of firmware update older than version 1.2 */
		/// <summary>
		/// Codes from 0x4000 upward are initialization-state errors.
		/// </summary>
		InitUZKNotLoaded = 0x4000,	/* initialization state files */
		InitDin4NotSet = 0x4100,
		InitDin5NotSet = 0x4200

	}
}
