// Stand-in for Silverlight's MessageBox: modal on the phone; here it prints one line and returns the answer the host queued (OK when none is).
using System.Collections.Generic;
using Microsoft.Phone;

namespace System.Windows
{
    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { OK, Cancel }

    public static class MessageBox
    {
        /// <summary>Answers for the next boxes, in order (WindowsPhone.Host.AnswerNextMessageBox).</summary>
        internal static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var answer = Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
            PhoneOutput.Print($"MessageBox: {caption} | {messageBoxText} [{button}] -> {answer}");
            return answer;
        }
    }
}
