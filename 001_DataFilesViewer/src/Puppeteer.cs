using System;
using System.Windows;
using InteractChartCommonLib;
using XLSXparsingLib;
using System.Collections.Generic;
using System.IO;

namespace DataFilesViewer
{
    /// <summary>
    /// Static hub that keeps dropped workbooks keyed by file name and pushes them into the file
    /// list and main view of the root MainPage.
    /// </summary>
    public static class Puppeteer
    {
        /// <summary>
        /// Stays null until the first xlsx file is dropped; the key is the file name, so a second
        /// file with the same name is ignored.
        /// </summary>
        public static Dictionary<string, IFileDropFormat> droppedFiles;

        public static void ShowData()
        {
        }

        /// <summary>
        /// The sender is the header string of the selected root file, not a control, as raised by
        /// dfvFilesList.
        /// </summary>
        public static void UpdateDataSectionPage(object sender, RoutedEventArgs e)
        {
            string itemSelected = sender as String;
            MainPage mainpage = Application.Current.RootVisual as MainPage;
            if (mainpage == null) return;

            // Iterates all entries instead of a key lookup; at most one key can match, so the view
            // is rebuilt once.
            foreach (var doc in droppedFiles)
            {
                if (itemSelected == doc.Key)
                {
                    mainpage.dfvMainView.UpdateView(doc.Value, itemSelected);
                }
            }

        }

        // This method should handle event from File Dropping Window
        public static void ManageDrop(object sender, RoutedEventArgs e)
        {
            // extracting event arguments:
            DragEventArgs dropEvent = e as DragEventArgs;

            // extracting the name of the sneder:
            string nameSender = GetSenderName(sender);

            // Ends silently for drops that carry no data.
            if (dropEvent.Data == null) return;

            // extracting the file:
            IDataObject dataobj = dropEvent.Data;
            FileInfo[] droppedFileInfoArray = dataobj.GetData(DataFormats.FileDrop) as FileInfo[];

            // The array is null when the drop is not a file list, and such a drop ends here.
            if (droppedFileInfoArray == null) return;
            foreach (FileInfo droppedFileInfo in droppedFileInfoArray)
            {
                // Case-insensitive suffix check, so a name ending in "XLSX" is read as well.
                if (droppedFileInfo.Name.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    // attempting to parse the file:
                    XLSXReader xlsxReader = new XLSXReader(droppedFileInfo);
                    // The result is unused here; the sheet list is read again when the tree is
                    // filled.
                    var subItems = xlsxReader.GetListSubItems();

                    //saving to local dictionary:
                    if (droppedFiles == null) droppedFiles = new Dictionary<string, IFileDropFormat>();
                    // The reader is stored as the file's data source, and the first file with a
                    // given name wins.
                    if (!droppedFiles.ContainsKey(droppedFileInfo.Name)) droppedFiles.Add(droppedFileInfo.Name, xlsxReader);
                }
            }

            if (droppedFiles == null) return;

            // pupeting the files into the main view:
            MainPage mainpage = Application.Current.RootVisual as MainPage;
            // Re-adds every known file on each drop; AddItems skips roots already present, so only
            // new files appear.
            foreach (var kvp in droppedFiles)
            {
                if (mainpage != null)
                {
                    mainpage.dfvFilesList.AddItems(kvp.Value.GetListSubItems(), kvp.Key);
                }
            }

            

        }

        private static string GetSenderName(object sender)
        {
            FrameworkElement fe = sender as FrameworkElement;
            return fe.Name;
        }
    }
}
