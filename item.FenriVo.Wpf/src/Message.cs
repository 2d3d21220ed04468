/*
 * A modal message dialog whose Result records which button closed it. The constructors resolve
 * title and message keys into translated text, optionally format the message with values, and
 * preset the button texts to OK and Cancel. Show configures one of these for a button set and runs
 * it once. With canBeDisabled, a result stored earlier under the message key in AppSettings is
 * returned at once without showing the dialog. When a dialog that offered the checkbox closes with
 * it ticked, its result is stored under that key, so IsDisabled finds it on later calls.
 */
using item.FenriVo.Services;
using item.FenriVo.Translation;
using item.FenriVo.Wpf.ViewModels;

namespace item.FenriVo.Wpf
{
    public class Message : DialogModel
    {
        #region Properties

        public MessageResult Result { get; protected set; }
        public bool DontShowAgain { get; set; }
        /// <summary>
        /// Write-only: each assignment translates the key at once into AcceptText, so a later
        /// assignment replaces the earlier text. Show relies on this to swap OK for Yes.
        /// </summary>
        public string AcceptKey { set => AcceptText = new TranslatedString(value).Text; }
        public string DeclineKey { set => DeclineText = new TranslatedString(value).Text; }
        public string MessageKey { get; protected set; }
        public string AcceptText { get; protected set; }
        public string DeclineText { get; protected set; }
        public string MessageText { get; protected set; }
        public bool HasDeclineButton { get; protected set; }
        public bool HasDisableCheckbox { get; protected set; }

        #endregion Properties

        #region Methods

        private Message() { }

        public Message(TranslatedString title, TranslatedString message)
        {
            Title = title;
            MessageKey = message.Key;
            MessageText = message.Text;
            AcceptKey = nameof(Translations.Resources.Button_Ok);
            DeclineKey = nameof(Translations.Resources.Button_Cancel);
        }

        /// <summary>
        /// The chained constructor has already set MessageText from the plain translation; this
        /// overwrites it with the formatted text while MessageKey stays the raw key. The translated
        /// text must be a valid format string for string.Format, or it throws a FormatException.
        /// </summary>
        public Message(TranslatedString title, TranslatedString message, params object[] messageValues) : this(title, message)
        {
            MessageText = string.Format(message.Text, messageValues);
        }

        public Message(string titleKey, string messageKey) : this(new TranslatedString(titleKey), new TranslatedString(messageKey)) { }

        public Message(string titleKey, string messageKey, params object[] messageValues) : this(new TranslatedString(titleKey), new TranslatedString(messageKey), messageValues) { }

        /// <summary>
        /// Result is set before the close request, so Run and RunOnce return it after the base call
        /// comes back.
        /// </summary>
        protected override void OnDialogConfirmed()
        {
            Result = MessageResult.Accept;
            base.OnCloseRequested();
        }

        protected override void OnDialogCanceled()
        {
            Result = MessageResult.Decline;
            base.OnCloseRequested();
        }

        protected override void OnDialogClosed()
        {
            // The result is stored only when the checkbox was offered and ticked. It is stored
            // under MessageKey, the untranslated key, so the stored choice does not depend on the
            // current language.
            if (HasDisableCheckbox && DontShowAgain)
            {
                Disable(MessageKey, Result);
            }
        }

        /// <summary>
        /// Declared with new rather than override, so a call made through a DialogModel reference
        /// runs the base method and the result is not returned.
        /// </summary>
        public new MessageResult RunOnce()
        {
            base.RunOnce();
            return Result;
        }

        public new MessageResult Run()
        {
            base.Run();
            return Result;
        }

        public static MessageResult Show(string messageKey,
            string titleKey = nameof(Translations.Resources.Title_Information),
            MessageButton buttons = MessageButton.OK,
            bool canBeDisabled = false,
            params object[] messageValues)
        {
            if (canBeDisabled && IsDisabled(messageKey, out MessageResult extantResult))
            {
                return extantResult;
            }

            // When no extra values are passed, messageValues is an empty array, and an explicit
            // null fails the pattern. Both cases use the unformatted constructor, so braces in the
            // text are shown as they are instead of going through string.Format.
            Message message = (messageValues is object[] values && values.Length > 0) ? new Message(titleKey, messageKey, values) : new Message(titleKey, messageKey);

            if (buttons == MessageButton.YesNo)
            {
                message.AcceptKey = nameof(Translations.Resources.Button_Yes);
                message.DeclineKey = nameof(Translations.Resources.Button_No);
            }

            // Every button set other than OK gets a decline button. YesNo shows Yes and No; any
            // other non-OK set keeps the OK and Cancel texts.
            if (buttons != MessageButton.OK)
            {
                message.HasDeclineButton = true;
            }

            // This flag is also the guard in OnDialogClosed, so only messages shown as
            // disable-able can ever be stored.
            message.HasDisableCheckbox = canBeDisabled;

            return message.RunOnce();
        }

        public static void Disable(string messageKey, MessageResult result)
        {
            AppSettings.Set(messageKey, result);
        }

        /// <summary>
        /// A message counts as disabled exactly when the stored setting parses as a MessageResult.
        /// A missing or unparsable setting makes this return false, and Show goes on to display the
        /// dialog.
        /// </summary>
        public static bool IsDisabled(string messageKey, out MessageResult result)
        {
            string settingValue = AppSettings.Get(messageKey);
            return MessageResult.TryParse(settingValue, out result);
        }

        #endregion Methods
    }
}
