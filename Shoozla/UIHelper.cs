/*
 * Switches the WPF override cursor to Wait and back, restoring the override that was in effect
 * when the class was first initialized.
 */
namespace Shoozla {
using System.Windows.Input;

  class UIHelper {
    private static Cursor currentCur = Mouse.OverrideCursor;

    public static void SetWaitCursor() {
      Mouse.OverrideCursor = Cursors.Wait;
    }

    public static void SetNormalCursor() {
      Mouse.OverrideCursor = currentCur;
    }
  }
}
