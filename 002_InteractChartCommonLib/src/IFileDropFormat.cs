/*
 * Interface exposing a filename, a list of sub-items, and dictionary sequences per selected
 * sub-item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace InteractChartCommonLib
{
    public interface IFileDropFormat
    {
        string GetFilename();
        List<string> GetListSubItems();

        IEnumerable<IDictionary> GetData(string itemSelected);

    }
}
