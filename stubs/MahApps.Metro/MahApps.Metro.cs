/*
 * Plain stand-in for the MahApps.Metro window library, which no package registry serves in the form
 * the program uses. MetroWindow is a plain WPF Window and MetroMessageBox shows a plain WPF
 * MessageBox; no Metro styling is rebuilt.
 */
namespace MahApps.Metro.Controls
{
    using System.Windows;

    /// <summary>The program's window base: a plain Window.</summary>
    public class MetroWindow : Window
    {
    }

    /// <summary>The icon shown beside a message.</summary>
    public enum MessageIcon
    {
        OK,
        Error,
        Warning,
        Question,
        Information
    }

    /// <summary>Message boxes, shown as plain WPF message boxes.</summary>
    public static class MetroMessageBox
    {
        /// <summary>Shows message with OK, or OK and Cancel when canCancel.</summary>
        /// <param name="title">caption of the box</param>
        /// <param name="message">text of the box</param>
        /// <param name="modal">the box is modal: a WPF MessageBox always is</param>
        /// <param name="owner">window the box belongs to, or null</param>
        /// <param name="icon">icon beside the text</param>
        /// <param name="canCancel">whether a Cancel button is shown too</param>
        public static MessageBoxResult MetroShow(string title, string message, bool modal, Window owner, MessageIcon icon, bool canCancel = false)
        {
            MessageBoxButton buttons = canCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            MessageBoxImage image = ToImage(icon);
            return owner == null
                ? MessageBox.Show(message, title, buttons, image)
                : MessageBox.Show(owner, message, title, buttons, image);
        }

        /// <summary>Shows message until the user presses its one button; buttonText is shown in the text.</summary>
        public static MessageBoxResult MetroNagShow(string title, string message, string buttonText, Window owner, MessageIcon icon)
        {
            string text = message + "\n\n[OK = " + buttonText + "]";
            return owner == null
                ? MessageBox.Show(text, title, MessageBoxButton.OK, ToImage(icon))
                : MessageBox.Show(owner, text, title, MessageBoxButton.OK, ToImage(icon));
        }

        private static MessageBoxImage ToImage(MessageIcon icon)
        {
            switch (icon)
            {
                case MessageIcon.Error:
                    return MessageBoxImage.Error;
                case MessageIcon.Warning:
                    return MessageBoxImage.Warning;
                case MessageIcon.Question:
                    return MessageBoxImage.Question;
                case MessageIcon.Information:
                    return MessageBoxImage.Information;
                default:
                    return MessageBoxImage.None;
            }
        }
    }
}
