/*
 * Opens sample workbooks through XLSXReader and checks the file name, the sheet order and each
 * row, written as "key=value" cells joined by ";". The same rows are then passed through
 * DataSourceCreator to check the generated row type. The first row of each sheet holds the
 * captions, so the grid tests skip it, as the file choice does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using InteractChartCommonLib;
using XLSXparsingLib;
using Xunit;

namespace XLSXparsingLib.Tests
{
    /// <summary>
    /// The paths of a drop (the reader keeps the file's sheets and rows) and of a file choice (the
    /// grid binds the rows after the first through DataSourceCreator).
    /// </summary>
    public class XLSXReaderTests
    {
        /// <summary>
        /// The workbooks are read from a "data" folder under the test output directory, so they
        /// must be copied there at build time.
        /// </summary>
        internal static IFileDropFormat Open(string name)
        {
            return new XLSXReader(new FileInfo(Path.Combine(AppContext.BaseDirectory, "data", name)));
        }

        internal static string Describe(IDictionary row)
        {
            // enumerated as IDictionary, as the grid and the chart do:
            List<string> cells = new List<string>();
            // The cells come out in the dictionary's own order, so each expected string also
            // checks the column order.
            foreach (DictionaryEntry entry in row)
            {
                cells.Add(entry.Key + "=" + entry.Value);
            }
            return string.Join(";", cells);
        }

        [Fact]
        public void DroppedFileGivesItsNameSheetsAndRowsWithInlineStrings()
        {
            IFileDropFormat file = Open("TwoSheets.xlsx");

            Assert.Equal("TwoSheets.xlsx", file.GetFilename());
            Assert.Equal(new[] { "Measures", "Cities" }, file.GetListSubItems());
            // A cell with no value leaves no entry at all, so the third row reads "A=2;C=gap" and
            // has no "B=".
            Assert.Equal(new[]
            {
                "A=Time;B=Speed;C=Note",
                "A=1;B=2.5;C=start",
                "A=2;C=gap",
                "A=10;B=7.25"
            }, file.GetData("Measures").Select(Describe));
            Assert.Equal(new[] { "A=City;B=Population", "A=Oslo;B=709000" }, file.GetData("Cities").Select(Describe));
        }

        [Fact]
        public void SharedStringsAndRelativeTargetsAreResolved()
        {
            IFileDropFormat file = Open("Samples.xlsx");

            Assert.Equal(new[] { "Samples" }, file.GetListSubItems());
            // Numbers come back as the cell's text, such as "4.5", not as doubles.
            Assert.Equal(new[]
            {
                "A=X;B=Y;C=Label",
                "A=1;B=3;C=alpha",
                "A=9;B=4.5;C=beta",
                "A=10;C=alpha"
            }, file.GetData("Samples").Select(Describe));
        }

        [Fact]
        public void NameThatIsNoSheetGivesNoRows()
        {
            // "Samples" is a sheet of another workbook, so this file gives an empty sequence for
            // it rather than throwing.
            Assert.Empty(Open("TwoSheets.xlsx").GetData("Samples"));
        }

        [Fact]
        public void GridRowsAreOneTypeWithTheKeysAsPropertiesAndNullForMissingCells()
        {
            IEnumerable<IDictionary> list = Open("TwoSheets.xlsx").GetData("Measures");

            // After the caption row is skipped, rows[0], rows[1] and rows[2] are the rows for 1, 2
            // and 10.
            object[] rows = DataSourceCreator.ToDataSource(list.Skip(1)).Cast<object>().ToArray();

            Type rowType = rows[0].GetType();
            Assert.All(rows, row => Assert.Same(rowType, row.GetType()));
            // Row 1 already holds A, B and C, so the keys are first seen in that order.
            Assert.Equal(new[] { "A", "B", "C" }, rowType.GetProperties().Select(property => property.Name));
            // In the "A=2;C=gap" row the missing B reads back as null.
            Assert.Equal(new object[] { "2", null, "gap" }, rowType.GetProperties().Select(property => property.GetValue(rows[1], null)));
            Assert.Equal(new object[] { "10", "7.25", null }, rowType.GetProperties().Select(property => property.GetValue(rows[2], null)));
        }

        [Fact]
        public void PropertiesFollowTheOrderKeysAreFirstSeen()
        {
            List<IDictionary> list = new List<IDictionary>
            {
                new Dictionary<string, string> { { "B", "1" } },
                new Dictionary<string, string> { { "C", "2" }, { "A", "3" }, { "B", "4" } }
            };

            Type rowType = DataSourceCreator.ToDataSource(list).Cast<object>().First().GetType();

            // B is taken from the first row and then C and A from the second row, so the order is
            // B, C, A and not alphabetical.
            Assert.Equal(new[] { "B", "C", "A" }, rowType.GetProperties().Select(property => property.Name));
        }

        [Fact]
        public void EmptyInputGivesNoRows()
        {
            // With no rows, the result is still a list of the generated type, and it is empty.
            Assert.Empty(DataSourceCreator.ToDataSource(new List<IDictionary>()));
        }
    }
}
