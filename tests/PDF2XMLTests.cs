/*
 * Drives the static Convert and the Document object against two sample files, then reads the
 * written XML back with LINQ to XML. Document output nests page and line elements under a document
 * root, and spreadsheet output nests worksheet, row and cell under a workbook root. Expected
 * failures go through CodeOf, which asserts the exception and returns its error code for
 * comparison. Outputs are written to relative paths, and each test that opens a Document closes it
 * at its end.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// The library's jobs, called as a caller would, on the stand-in for the native PDF2XML.dll.
/// sample.pdf has three pages of two lines each; sample-locked.pdf is the same file behind the
/// password "secret". The tests stay in one class so that no two reach the native side at once.
/// </summary>
public class PDF2XMLTests
{
    const string Sample = "sample.pdf";
    const string Locked = "sample-locked.pdf";

    /// <summary>
    /// Entry i holds the lines of page i+1; the spreadsheet test splits each line at spaces, so
    /// "alpha beta" becomes the cells "alpha" and "beta".
    /// </summary>
    static readonly string[][] PageLines =
    {
        new[] { "First page", "alpha beta" },
        new[] { "Second page", "gamma delta" },
        new[] { "Third page", "epsilon zeta" },
    };

    /// <summary>
    /// The numbers of the pages (or worksheets) that an XML output holds.
    /// </summary>
    static int[] PagesIn(string xmlPath)
    {
        // Reads the number attribute of every child of the root whatever its name, so the same
        // helper checks both page and worksheet output.
        return XDocument.Load(xmlPath).Root.Elements().Select(e => (int)e.Attribute("number")).ToArray();
    }

    static IXRORIO.Exception.ErrorCode CodeOf(Action call)
    {
        // Assert.Throws needs exactly this exception type and fails the test when the call returns
        // normally.
        return Assert.Throws<IXRORIO.Exception>(call).GetErrorCode();
    }

    #region Jobs
    [Fact]
    public void InitializeRefusesThePin()
    {
        Assert.Equal(IXRORIO.Exception.ErrorCode.LMLInvalidPIN, CodeOf(() => PDF2XML.Initialize("1234-5678")));
        PDF2XML.UnInitialize();
    }

    [Fact]
    public void ConvertWritesEveryPageAsDocument()
    {
        PDF2XML.Convert(Sample, "document.xml", PDF2XML.Formatting.Document);

        XElement root = XDocument.Load("document.xml").Root;
        Assert.Equal("document", root.Name.LocalName);
        // The jagged arrays are compared element by element, so both the order of pages and the
        // order of lines within a page must match.
        Assert.Equal(PageLines, root.Elements("page").Select(page => page.Elements("line").Select(line => line.Value).ToArray()).ToArray());
    }

    [Fact]
    public void ConvertWritesEveryPageAsSpreadsheet()
    {
        PDF2XML.Convert(Sample, "spreadsheet.xml", PDF2XML.Formatting.Spreadsheet);

        XElement root = XDocument.Load("spreadsheet.xml").Root;
        Assert.Equal("workbook", root.Name.LocalName);
        Assert.Equal(
            PageLines.Select(lines => lines.Select(line => line.Split(' ')).ToArray()).ToArray(),
            root.Elements("worksheet").Select(sheet => sheet.Elements("row").Select(row => row.Elements("cell").Select(cell => cell.Value).ToArray()).ToArray()).ToArray());
    }

    [Fact]
    public void DocumentSelectionDecidesWhichPagesAreConverted()
    {
        PDF2XML.Document document = new PDF2XML.Document(Sample);
        Assert.Equal(3u, document.GetPagesNum());

        document.SelectPage(1);
        // The second call adds to the selection rather than replacing it, so pages 1 and 3 are
        // converted.
        document.SelectPage(3);
        document.Convert("selection.xml", PDF2XML.Formatting.Document);
        Assert.Equal(new[] { 1, 3 }, PagesIn("selection.xml"));

        // Clears pages 1 and 3 so that the range alone decides the next output, which is pages 2
        // and 3.
        document.RemoveSelection();
        document.SelectPageRange(2, 3);
        document.Convert("selection.xml", PDF2XML.Formatting.Spreadsheet);
        Assert.Equal(new[] { 2, 3 }, PagesIn("selection.xml"));

        // An empty selection means every page.
        document.RemoveSelection();
        document.Convert("selection.xml", PDF2XML.Formatting.Document);
        Assert.Equal(new[] { 1, 2, 3 }, PagesIn("selection.xml"));
        document.Close();
    }

    [Fact]
    public void CloseTwiceDoesNothingAndAClosedDocumentIsNotFound()
    {
        PDF2XML.Document document = new PDF2XML.Document(Sample);
        document.Close();
        // A second Close on a closed document returns without throwing.
        document.Close();

        Assert.Equal(IXRORIO.Exception.ErrorCode.ItemtNotFound, CodeOf(() => document.GetPagesNum()));
        Assert.Equal(IXRORIO.Exception.ErrorCode.ItemtNotFound, CodeOf(() => document.Convert("closed.xml", PDF2XML.Formatting.Document)));
    }
    #endregion

    #region Errors
    [Fact]
    public void MissingInputFileIsReported()
    {
        Assert.Equal(IXRORIO.Exception.ErrorCode.PDLFileOpen, CodeOf(() => PDF2XML.Convert("missing.pdf", "missing.xml", PDF2XML.Formatting.Document)));
        Assert.Equal(IXRORIO.Exception.ErrorCode.PDLFileOpen, CodeOf(() => new PDF2XML.Document("missing.pdf")));
    }

    [Fact]
    public void LockedFileOpensOnlyWithItsPassword()
    {
        Assert.Equal(IXRORIO.Exception.ErrorCode.PDLPDFWrongPassword, CodeOf(() => new PDF2XML.Document(Locked)));
        // The empty fourth argument matches the one Program passes; only the fifth, the password,
        // differs.
        Assert.Equal(IXRORIO.Exception.ErrorCode.PDLPDFWrongPassword, CodeOf(() => PDF2XML.Convert(Locked, "locked.xml", PDF2XML.Formatting.Document, "", "wrong")));

        PDF2XML.Convert(Locked, "locked.xml", PDF2XML.Formatting.Document, "", "secret");
        Assert.Equal(new[] { 1, 2, 3 }, PagesIn("locked.xml"));
    }

    [Fact]
    public void PagesOutOfRangeAreRefused()
    {
        PDF2XML.Document document = new PDF2XML.Document(Sample);
        Assert.Equal(IXRORIO.Exception.ErrorCode.PCVOutOfRange, CodeOf(() => document.SelectPage(0)));
        Assert.Equal(IXRORIO.Exception.ErrorCode.PCVOutOfRange, CodeOf(() => document.SelectPage(4)));
        // A reversed range is refused with the same code as pages 0 and 4, which lie outside the
        // numbering 1 to 3.
        Assert.Equal(IXRORIO.Exception.ErrorCode.PCVOutOfRange, CodeOf(() => document.SelectPageRange(3, 2)));
        document.Close();
    }
    #endregion
}
