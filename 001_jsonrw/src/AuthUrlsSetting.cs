/*
 * Two-value choice between ALL and SPECIFY, read from and written to the window's HTTP radio
 * buttons.
 */
using System.Windows;

namespace jsonrw
{
    public enum AuthUrlsSetting
    {
        ALL,
        SPECIFY
    };
}
