using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using InteractChartCommonLib;

#if SILVERLIGHT
using System.Windows;
using System.Windows.Resources;
#else
using System.IO.Compression;
#endif

namespace XLSXparsingLib
{
    /// <summary>
    /// Reads a dropped .xlsx workbook once, in the constructor, and serves its sheets as lists of
    /// rows: one dictionary per row, keyed by the column letters of its cells, each value the
    /// cell's text.
    /// </summary>
    public class XLSXReader : IFileDropFormat
    {
        #region Class attributes

        internal static readonly XNamespace MainNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        internal static readonly XNamespace RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        internal static readonly XNamespace PackageRelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";

        internal const String WorkbookPartName = "xl/workbook.xml";
        internal const String WorkbookRelationshipsPartName = "xl/_rels/workbook.xml.rels";
        internal const String SharedStringsRelationshipType = "/sharedStrings";

        internal String _filename;
        internal List<String> _sheetNames = new List<String>();
        internal Dictionary<String, List<IDictionary>> _sheetRows = new Dictionary<String, List<IDictionary>>();

        // The open package; only set while the constructor reads it.
#if SILVERLIGHT
        private StreamResourceInfo _package;
#else
        private ZipArchive _package;
#endif

        #endregion

        #region Constructors

        /// <summary>
        /// Reads the workbook, its shared strings and every sheet of the file.
        /// </summary>
        public XLSXReader(FileInfo fileInfo)
        {
            _filename = fileInfo.Name;
            using (Stream fileStream = fileInfo.OpenRead())
            {
#if SILVERLIGHT
                _package = new StreamResourceInfo(fileStream, null);
#else
                _package = new ZipArchive(fileStream, ZipArchiveMode.Read);
#endif
                try
                {
                    ReadWorkbook();
                }
                finally
                {
#if !SILVERLIGHT
                    _package.Dispose();
#endif
                    _package = null;
                }
            }
        }

        #endregion

        #region IFileDropFormat Members

        public string GetFilename()
        {
            return _filename;
        }

        /// <summary>
        /// The sheet names, in workbook order.
        /// </summary>
        public List<string> GetListSubItems()
        {
            return _sheetNames;
        }

        /// <summary>
        /// The rows of the named sheet; a name that is not a sheet gives an empty sequence.
        /// </summary>
        public IEnumerable<IDictionary> GetData(string itemSelected)
        {
            List<IDictionary> rows;
            if (_sheetRows.TryGetValue(itemSelected, out rows)) return rows;
            return Enumerable.Empty<IDictionary>();
        }

        #endregion

        #region Package reading

        private void ReadWorkbook()
        {
            XDocument workbook = LoadPart(WorkbookPartName);
            XDocument relationships = LoadPart(WorkbookRelationshipsPartName);

            // part name of each relationship id of the workbook:
            Dictionary<String, String> targets = new Dictionary<String, String>();
            List<String> sharedStrings = new List<String>();
            foreach (XElement relationship in relationships.Root.Elements(PackageRelationshipsNamespace + "Relationship"))
            {
                String partName = ResolvePartName((String)relationship.Attribute("Target"));
                targets[(String)relationship.Attribute("Id")] = partName;
                if (((String)relationship.Attribute("Type")).EndsWith(SharedStringsRelationshipType))
                {
                    sharedStrings = ReadSharedStrings(LoadPart(partName));
                }
            }

            foreach (XElement sheet in workbook.Root.Element(MainNamespace + "sheets").Elements(MainNamespace + "sheet"))
            {
                String sheetName = (String)sheet.Attribute("name");
                _sheetNames.Add(sheetName);
                _sheetRows[sheetName] = ReadSheet(LoadPart(targets[(String)sheet.Attribute(RelationshipsNamespace + "id")]), sharedStrings);
            }
        }

        /// <summary>
        /// Opens one part of the package as XML.
        /// </summary>
        private XDocument LoadPart(String partName)
        {
#if SILVERLIGHT
            using (Stream partStream = Application.GetResourceStream(_package, new Uri(partName, UriKind.Relative)).Stream)
#else
            using (Stream partStream = _package.GetEntry(partName).Open())
#endif
            using (XmlReader reader = XmlReader.Create(partStream))
            {
                return XDocument.Load(reader);
            }
        }

        /// <summary>
        /// Relationship targets are either absolute in the package ("/xl/worksheets/sheet1.xml")
        /// or relative to the workbook's folder ("worksheets/sheet1.xml").
        /// </summary>
        private static String ResolvePartName(String target)
        {
            if (target.StartsWith("/")) return target.Substring(1);
            return "xl/" + target;
        }

        /// <summary>
        /// The text of each shared string item; rich text runs are joined, phonetic runs left out.
        /// </summary>
        private static List<String> ReadSharedStrings(XDocument sharedStringsPart)
        {
            return sharedStringsPart.Root.Elements(MainNamespace + "si").Select(item => GetText(item)).ToList();
        }

        private static String GetText(XElement stringItem)
        {
            return String.Concat(stringItem.Descendants(MainNamespace + "t")
                .Where(t => t.Parent.Name != MainNamespace + "rPh")
                .Select(t => t.Value).ToArray());
        }

        /// <summary>
        /// One dictionary per row element; cells without a value are left out.
        /// </summary>
        private static List<IDictionary> ReadSheet(XDocument sheetPart, List<String> sharedStrings)
        {
            List<IDictionary> rows = new List<IDictionary>();
            foreach (XElement row in sheetPart.Descendants(MainNamespace + "row"))
            {
                // Dictionary keeps the insertion order, so the columns stay in sheet order.
                Dictionary<String, String> cells = new Dictionary<String, String>();
                foreach (XElement cell in row.Elements(MainNamespace + "c"))
                {
                    String value = GetCellValue(cell, sharedStrings);
                    if (value == null) continue;
                    String reference = (String)cell.Attribute("r");
                    cells[reference.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9')] = value;
                }
                rows.Add(cells);
            }
            return rows;
        }

        private static String GetCellValue(XElement cell, List<String> sharedStrings)
        {
            String type = (String)cell.Attribute("t");
            if (type == "inlineStr")
            {
                XElement inlineString = cell.Element(MainNamespace + "is");
                return inlineString == null ? null : GetText(inlineString);
            }

            String value = (String)cell.Element(MainNamespace + "v");
            if (value != null && type == "s") return sharedStrings[Int32.Parse(value, System.Globalization.CultureInfo.InvariantCulture)];
            return value;
        }

        #endregion
    }
}
