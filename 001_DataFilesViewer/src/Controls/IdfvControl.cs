/*
 * Shared contract: an event signalling that a control's template has been applied.
 */
using System;

namespace DataFilesViewer.Controls
{
    public interface IdfvControl
    {
        event EventHandler TemplateApplied;    
    }
}
