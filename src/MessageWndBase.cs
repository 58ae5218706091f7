namespace ConfigureMosaicHlp
{
    using System.Windows;

    public enum MessageWndTyp
    {
        YesNo = (int)MessageBoxButton.YesNo
    }

    public enum MessageWndIcon
    {
        Question = (int)MessageBoxImage.Question
    }

    public class MessageWndBase
    {
        /// <summary>
        /// Shows a message box, over the owner when there is one.
        /// </summary>
        /// <returns>true when the answer is Yes</returns>
        public static bool ShowMsgWnd(MessageWndTyp typ, Window owner, string text, string caption, MessageWndIcon icon)
        {
            MessageBoxResult res = (owner != null)
                ? MessageBox.Show(owner, text, caption, (MessageBoxButton)typ, (MessageBoxImage)icon)
                : MessageBox.Show(text, caption, (MessageBoxButton)typ, (MessageBoxImage)icon);
            return res == MessageBoxResult.Yes;
        }
    }
}
