/*
 * Keyboard keys as single-bit flags, so several keys combine by bitwise OR.
 */
using System;

namespace seldelio.sm3.productionmode
{
    [FlagsAttribute]
    public enum KeyboardKeys
    {
        KEY_ON_OFF = 0x01,
        KEY_START_UP = 0x02,
        KEY_STOP_DOWN = 0x04,
        KEY_SORT_CALC = 0x08,
        KEY_DISP_SET = 0x10,
        KEY_RESET_ZERO = 0x20,
        KEY_ESC = 0x40,
        /// <summary>
        /// Highest bit: KEY_OK | KEY_ESC gives 0xC0.
        /// </summary>
        KEY_OK = 0x80
    }
}
