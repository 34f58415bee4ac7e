/*
 * Declares four zoom-related enum values, implicitly numbered 0 through 3 in declaration order.
 */
using System.Windows.Automation;

namespace InteractChartLib.Controls
{
    public enum ChartContextMenuActions
    {
        ZoomPlus,
        ZoomMinus,
        ZoomWindow,
        NoZoom
    }
}
