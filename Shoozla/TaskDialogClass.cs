/*
 * Wraps the native comctl32 TaskDialog function to show message dialogs. Every Show overload fills
 * in missing arguments and ends in ShowInternal, which makes the native call. The defaults are no
 * instruction, no caption, an OK button and the Question icon. The overloads without a handle pass
 * IntPtr.Zero, so the dialog has no owner window.
 */
namespace Shoozla {
  using System;
  using System.Runtime.InteropServices;
  using System.Windows.Interop;
  using System.Windows;

  public class TaskDialogClass {
    /// <summary>
    /// With PreserveSig false, a failing HRESULT is thrown as an exception, and the managed return
    /// value is the native function's final out parameter, the button that was pressed.
    /// </summary>
    [DllImport("comctl32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    public static extern TaskDialogResult TaskDialog(IntPtr hWndParent, IntPtr hInstance, String pszWindowTitle, String pszMainInstruction, String pszContent, TaskDialogButtons dwCommonButtons, TaskDialogIcon pszIcon);

    public static TaskDialogResult Show(IntPtr handle, String text) {
      // Passes five arguments, so this call resolves to the overload that adds the Question icon.
      return Show(handle, text, null, null, TaskDialogButtons.OK);
    }

    public static TaskDialogResult Show(IntPtr handle, String text, String instruction) {
      return Show(handle, text, instruction, null, TaskDialogButtons.OK, TaskDialogIcon.Question);
    }

    public static TaskDialogResult Show(IntPtr handle, String text, String instruction, String caption) {
      return Show(handle, text, instruction, caption, TaskDialogButtons.OK, TaskDialogIcon.Question);
    }

    public static TaskDialogResult Show(IntPtr handle, String text, String instruction, String caption, TaskDialogButtons buttons) {
      return Show(handle, text, instruction, caption, buttons, TaskDialogIcon.Question);
    }

    public static TaskDialogResult Show(IntPtr handle, String text, String instruction, String caption, TaskDialogButtons buttons, TaskDialogIcon icon) {
      return ShowInternal(handle, text, instruction, caption, buttons, icon);
    }

    public static TaskDialogResult Show(String text) {
      return Show(text, null, null, TaskDialogButtons.OK);
    }

    public static TaskDialogResult Show(String text, String instruction) {
      return Show(text, instruction, null, TaskDialogButtons.OK, TaskDialogIcon.Question);
    }

    public static TaskDialogResult Show(String text, String instruction, String caption) {
      return Show(text, instruction, caption, TaskDialogButtons.OK, TaskDialogIcon.Question);
    }

    public static TaskDialogResult Show(String text, String instruction, String caption, TaskDialogButtons buttons) {
      return Show(text, instruction, caption, buttons, TaskDialogIcon.Question);
    }

    public static TaskDialogResult Show(String text, String instruction, String caption, TaskDialogButtons buttons, TaskDialogIcon icon) {
      return ShowInternal(IntPtr.Zero, text, instruction, caption, buttons, icon);
    }

    private static TaskDialogResult ShowInternal(IntPtr owner, String text, String instruction, String caption, TaskDialogButtons buttons, TaskDialogIcon icon) {
      // Native order is title, main instruction, content, so caption becomes the title and text
      // becomes the body. The module instance handle is zero.
      return TaskDialog(owner, IntPtr.Zero, caption, instruction, text, buttons, icon);
    }
  }
}
