using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using InteractChartCommonLib;
using XLSXparsingLib;

namespace XLSXparsingExample
{
    /// <summary>
    /// Does with each .xlsx file given what a drop and a file choice do in the viewer: the file
    /// list shows the file and its sheets, and each sheet's grid shows the captions of its first
    /// row above the rows bound through DataSourceCreator.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (string path in args)
            {
                // the drop, which skips every file whose name does not end in "xlsx", in any case:
                FileInfo fileInfo = new FileInfo(path);
                if (!fileInfo.Name.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine("{0}: skipped, no .xlsx file", fileInfo.Name);
                    continue;
                }
                IFileDropFormat fileDropped = new XLSXReader(fileInfo);
                Console.WriteLine("{0}: {1}", fileDropped.GetFilename(), String.Join(", ", fileDropped.GetListSubItems()));

                // the file choice, one tab per sheet:
                foreach (string sheet in fileDropped.GetListSubItems())
                {
                    Console.WriteLine("  [{0}]", sheet);
                    IEnumerable<IDictionary> list = fileDropped.GetData(sheet);
                    if (list.Count() == 0)
                    {
                        Console.WriteLine("    There are no items!");
                        continue;
                    }

                    IDictionary dictHeader = list.First();
                    List<string> captions = new List<string>();
                    List<string> keys = new List<string>();
                    foreach (DictionaryEntry header in dictHeader)
                    {
                        captions.Add(header.Value.ToString());
                        keys.Add(header.Key.ToString());
                    }
                    Console.WriteLine("    {0}", String.Join(" | ", captions));

                    // each row read back through the column's binding path; a caption whose column
                    // holds no value in any row has no property, and binds to nothing:
                    foreach (object row in DataSourceCreator.ToDataSource(list.Skip(1)))
                    {
                        Console.WriteLine("    {0}", String.Join(" | ", keys.Select(key => row.GetType().GetProperty(key))
                            .Select(property => property == null ? null : property.GetValue(row, null))));
                    }
                }
            }
        }
    }
}
