// Stand-in for the vendor's message box controls: shows a plain WPF message box, or logs when WPF is missing.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using VM.PlatformSDKCS;

namespace VM.Controls
{
    public enum MessageButtons
    {
        YesNo,
        YesNoCancel
    }

    public enum MessageIcons
    {
        Error,
        Question,
        Warning,
        Success
    }

    public enum DialogResult
    {
        None,
        Yes,
        No,
        Cancel,
        OK
    }

    public class HikMessageBox
    {
        public static DialogResult Show(string msg)
        {
            return Display("", msg, null, MessageIcons.Success);
        }

        public static DialogResult Show(string msg, MessageIcons icon)
        {
            return Display("", msg, null, icon);
        }

        public static DialogResult Show(string msg, MessageIcons icon, bool flag)
        {
            return Display("", msg, null, icon);
        }

        public static DialogResult Show(string title, string msg, MessageIcons icon)
        {
            return Display(title, msg, null, icon);
        }

        public static DialogResult Show(string title, string msg, MessageIcons icon, bool flag)
        {
            return Display(title, msg, null, icon);
        }

        public static DialogResult Show(string title, string msg, MessageButtons buttons, MessageIcons icon, bool flag1 = false, bool flag2 = false)
        {
            return Display(title, msg, buttons, icon);
        }

        // No buttons given means a plain OK box.
        private static DialogResult Display(string title, string msg, MessageButtons? buttons, MessageIcons icon)
        {
            try
            {
                return ShowWpf(title, msg, buttons, icon);
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is TypeLoadException)
            {
                // WPF is missing here (Mono): log the message and give the negative answer.
                Trace.WriteLine($"MessageBox [{icon}] {title}: {msg}");
                return buttons == MessageButtons.YesNoCancel ? DialogResult.Cancel : DialogResult.No;
            }
        }

        // Kept apart (and not inlined) so that only this method needs WPF.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DialogResult ShowWpf(string title, string msg, MessageButtons? buttons, MessageIcons icon)
        {
            MessageBoxButton button = buttons == MessageButtons.YesNo ? MessageBoxButton.YesNo
                : buttons == MessageButtons.YesNoCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.OK;
            MessageBoxImage image;
            switch (icon)
            {
                case MessageIcons.Error:
                    image = MessageBoxImage.Error;
                    break;
                case MessageIcons.Question:
                    image = MessageBoxImage.Question;
                    break;
                case MessageIcons.Warning:
                    image = MessageBoxImage.Warning;
                    break;
                default:
                    image = MessageBoxImage.Information;
                    break;
            }

            switch (MessageBox.Show(msg, title, button, image))
            {
                case MessageBoxResult.Yes:
                    return DialogResult.Yes;
                case MessageBoxResult.No:
                    return DialogResult.No;
                case MessageBoxResult.Cancel:
                    return DialogResult.Cancel;
                case MessageBoxResult.OK:
                    return DialogResult.OK;
                default:
                    return DialogResult.None;
            }
        }
    }

    // The same message box under a second name.
    public class DorderixMessageBox : HikMessageBox
    {
    }

    public static class ShowMessage
    {
        public static void ShowVmExceptionMessage(VmException ex)
        {
            HikMessageBox.Show(ex.errorCode + ": " + ex.errorMessage, MessageIcons.Error);
        }
    }
}
