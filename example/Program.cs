/*
 * Converts a PDF to XML from the command line, either in one whole-file call or, when a page spec
 * is given, through an opened document whose selection limits the output. The optional PIN
 * initializes the library first. Library errors are reported with their code name and number and
 * give exit code 1, and a bad argument count gives 2. UnInitialize runs on every path through the
 * try, even when no PIN was set.
 */
using System;

/// <summary>
/// Converts a PDF to XML through the PDF2XML library, as a caller would:
/// dotnet run --project example -- in.pdf out.xml [document|spreadsheet] [first[-last]]
/// PDF2XML_PIN, when set, is the licence PIN, and PDF2XML_PASSWORD the PDF's password.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: example <in.pdf> <out.xml> [document|spreadsheet] [first[-last]]");
            return 2;
        }
        string pin = Environment.GetEnvironmentVariable("PDF2XML_PIN");
        string password = Environment.GetEnvironmentVariable("PDF2XML_PASSWORD") ?? "";
        // Matching ignores case, so spreadsheet and Spreadsheet both parse; an unknown name throws
        // ArgumentException here, before the try block.
        PDF2XML.Formatting formatting = args.Length > 2 ? Enum.Parse<PDF2XML.Formatting>(args[2], true) : PDF2XML.Formatting.Document;
        try
        {
            if (pin != null)
            {
                PDF2XML.Initialize(pin);
            }
            if (args.Length < 4)
            {
                PDF2XML.Convert(args[0], args[1], formatting, "", password);
                return 0;
            }
            PDF2XML.Document document = new PDF2XML.Document(args[0], "", password);
            try
            {
                Console.WriteLine("pages: " + document.GetPagesNum());
                // "3" splits into one part and selects page 3, while "2-3" splits into two and
                // selects pages 2 through 3; any parts after a second dash are ignored.
                string[] pages = args[3].Split('-');
                if (pages.Length == 1)
                {
                    document.SelectPage(uint.Parse(pages[0]));
                }
                else
                {
                    document.SelectPageRange(uint.Parse(pages[0]), uint.Parse(pages[1]));
                }
                document.Convert(args[1], formatting);
            }
            finally
            {
                // The inner finally closes the document even when selection or conversion throws,
                // before the outer finally uninitializes the library.
                document.Close();
            }
            return 0;
        }
        catch (IXRORIO.Exception e)
        {
            // Prints the enum name, then the same code cast to its numeric value in parentheses.
            Console.Error.WriteLine("PDF2XML error: " + e.GetErrorCode() + " (" + (uint)e.GetErrorCode() + ")");
            return 1;
        }
        finally
        {
            PDF2XML.UnInitialize();
        }
    }
}
