/*
 * Holds plain int enums for task dialog buttons, icons and results, with values given explicitly
 * rather than by position.
 */
using System;
using System.Windows.Forms;

namespace Shoozla
{
    /// <summary>
    /// With Flags, buttons combine by bitwise OR. For example, OK | Cancel gives 0x0009.
    /// </summary>
    [Flags]
    public enum TaskDialogButtons : int
    {
        OK = 0x0001,
        Cancel = 0x0008,
        Yes = 0x0002,
        No = 0x0004,
        Retry = 0x0010,
        Close = 0x0020
    }

    public enum TaskDialogIcon : int
    {
        Information = unchecked((int)0xFFFD),
        Warning = unchecked((int)0xFFFF),
        Stop = unchecked((int)0xFFFE),
        Question = 0,
        SecurityWarning = unchecked((int)0xFFFA),
        SecurityError = unchecked((int)0xFFF9),
        SecuritySuccess = unchecked((int)0xFFF8),
        SecurityShield = unchecked((int)0xFFFC),
        SecurityShieldBlue = unchecked((int)0xFFFB),
        SecurityShieldGray = unchecked((int)0xFFF7)
    }

    /// <summary>
    /// Result values are not in declaration order (Retry is 4, Yes is 6), so compare by name, never
    /// by position.
    /// </summary>
    public enum TaskDialogResult : int
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
        Retry = 4,
        Close = 8
    }
}
