using item.FenriVo.Translation;
using System.Windows.Input;

namespace item.FenriVo.Wpf
{
    /// <summary>
    /// A message with an optional retry button beside the accept button. Accept answers Accept,
    /// retry answers Retry, closing the window answers Cancel.
    /// </summary>
    public class ErrorMessage : Message
    {
        public ErrorMessage(string titleKey, string messageKey, params object[] messageValues)
            : base(new TranslatedString(titleKey), new TranslatedString(messageKey))
        {
            if (messageValues.Length > 0)
            {
                MessageText = string.Format(MessageText, messageValues);
            }
            CommandHandler.Register(RetryCommand, OnRetry);
        }

        public ICommand RetryCommand { get; } = new RoutedCommand();
        public bool HasRetryButton { get; set; }
        public string RetryText { get; protected set; }
        public string RetryKey { set => RetryText = new TranslatedString(value).Text; }
        public MessageIcon Icon { get; set; }

        /// <summary>
        /// Shows an already translated text under a translated title.
        /// </summary>
        public static MessageResult ShowRaw(string titleKey, string text)
        {
            var message = new ErrorMessage(titleKey, string.Empty);
            message.MessageText = text;
            return message.RunOnce();
        }

        private void OnRetry()
        {
            Result = MessageResult.Retry;
            OnCloseRequested();
        }
    }
}
