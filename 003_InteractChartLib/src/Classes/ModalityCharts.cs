namespace InteractChartLib.Classes
{
    /// <summary>
    /// The chart's mouse modes. The chosen ChartContextMenuActions value is stored as its number,
    /// so the members follow that enum's order; No Zoom gives the pointer.
    /// </summary>
    public enum ModalityCharts
    {
        ZoomPlus,
        ZoomMinus,
        ZoomWindow,
        Pointer
    }
}
