/*
 * Numbers the log messages for the axis controller, from general state through database, read and
 * write, movement, configuration, backup, connection, command, telegram and motor parameter
 * messages. No member has an explicit value, so the values run from 0 in declaration order. The
 * connection code passes raw integers to its log events, and these match the positions here.
 */
namespace item.EvsaLin
{
    public enum LogErrorCodes
    {
        #region Allgemeine Meldungen
        /// <summary>
        /// Adding, removing or moving any member changes the number of every member after it. The
        /// raw integers used in logging would then name different members.
        /// </summary>
        OK,//=0
        NotConnected,
        NoPowerOrNotEnabled,
        ControllerErrorsPresent,
        NoReferencePosition,
        ControllerNotEnabled,

        #endregion

        #region Datenbankmeldungen

        IMD_IMS_Write_UnableToWrite,
        IMD_IMS_Write_UnsupportedVersion,
        IMD_IMS_Read_UnsupportedVersion,
        IMD_IMS_Read_BadFormat,
        IMD_IMS_Read_VersionNotDetected,
        MIN_MAX_Write_UnableToWrite,
        MIN_MAX_Read_BadFormat,
        ProductData_Read_BadFormat,

        #endregion

        #region lesen/schreiben fehlgeschlagen

        /// <summary>objekt wurde nicht geschrieben, objekt ist read only objekt</summary>
        NoWrite_NoPermission,//14
        NoWrite_ObjectNotWritable,
        NoWrite_ObjectNotFound,
        NoWrite_ConnectionFailed,
        NoWrite_ErrorReturned,
        NoWrite_UnknownError,

        NoRead_ConnectionFailed,
        NoRead_ErrorReturned,
        NoRead_UnknownError,
        NoRead_ObjectNotReadable,
        NoRead_ObjectNotFound,

        /// <summary>
        /// SDOWriteException is 25, KOWriteException 26, SDOReadException 27 and KOReadException
        /// 28. The connection class logs SDO and KO exceptions with exactly these integers.
        /// </summary>
        SDOWriteException,
        KOWriteException,
        SDOReadException,
        KOReadException,

        #endregion

        /// <summary>
        /// InvalidHexConversion is 29. This is the integer logged when hex parsing of a controller
        /// reply fails.
        /// </summary>
        InvalidHexConversion,

        #region Fahrt wird abgebrochen

        MovementAbortedForException,
        MovementAbortedForError,

        #endregion

        #region Allgemeine Config-Meldungen

        ConfigWriteFail,
        ConfigReadFail,

        #endregion

        #region Sicherung und laden

        SaveParamsCompleted,
        SaveParamsFailed,

        DeviceResetCompleted,

        LoadFromSDCompleted,
        SaveToSDCompleted,

        DeviceToFactorySettingsCompleted,

        #endregion

        #region Allg. Verbindungsmeldungen

        ConnectionAttempt,
        ConnectionAttemptFailed,
        ConnectionLastTryFailed,

        #endregion

        #region lesen/schreiben ERFOLGREICH

        MinMaxReadCompleted,
        MinMaxReadFailure,

        ReadCompleted,
        WriteCompleted,

        #endregion

        #region Kommandos an den Controller

        MovementCommand,
        ControllerCommand,
        EncoderCommand,
        NoEncoderCommandIgnored,

        #endregion

        #region ProfiBusTelegramm Meldungen

        /// <summary>
        /// TelegramReadException is 51. This matches the integer logged when fetching telegram data
        /// throws.
        /// </summary>
        TelegramReadException,
        TelegramNoSerialDevice,

        #endregion

        #region MotorParam Meldungen

        MessfahrtTimeout,
        MessfahrtAlreadyStarted,

        MotorParameters_WriteFailed,
        MotorParameters_MotorNotFound,

        #endregion

        #region Sonstiges

        CommandTimeout,
        CommandFailed,

        ArithmeticOverflow,

        /// <summary>Der Feed Constant wurde verändert wodurch TeachIn Positionen invalid wurden.</summary>
        TotalFeedConstantInvalidatedPositions,

        /// <summary>The iMD/iMS hat noch keine (gültige) Seriennummer</summary>
        NoWrite_BackupNoValidSerial,
        /// <summary>Previous operating mode did not support requested movement command.( eg Jog or ?e?)</summary>
        MovementFailed_WrongMode
        #endregion

    }
}
