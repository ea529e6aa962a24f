/*
 * Stand-in for the native PDF2XML.dll, which can't be had here: the entry points that
 * src/PDF2XML.cs imports, on poppler-glib, which does the PDF reading. It writes each page's
 * text as plain XML (lines, or rows of word cells). It reads no template's content, since that
 * format belongs to the real library: a template path is only checked to be readable. Its
 * licence check has no licence to grant and refuses every PIN.
 * Each entry point returns 0 on success, else a code of IXRORIO.Exception.ErrorCode.
 */
#include <poppler.h>
#include <glib/gstdio.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define WRONG_PARAM 2
#define ITEM_NOT_FOUND 6
#define LML_INVALID_PIN 2007
#define PCV_OUT_OF_RANGE 3004
#define PCV_FILE_CREATE 3022
#define PCV_FILE_OPEN 3023
#define PDL_PDF_STRUCTURE 4018
#define PDL_PDF_WRONG_PASSWORD 4026
#define PDL_FILE_OPEN 4037

#define FORMATTING_DOCUMENT 1
#define FORMATTING_SPREADSHEET 2

/// <summary>
/// An open document and its page selection: selected[i] is page i + 1, and no page selected
/// means every page.
/// </summary>
typedef struct
{
    PopplerDocument *pdf;
    int pagesNum;
    gboolean *selected;
} Document;

/// <summary>
/// Open documents by handle. Handles count from 1, since the caller keeps 0 for "not open".
/// </summary>
static GHashTable *documents;
static uint32_t lastDocID;

/// <summary>
/// The caller's LPWStr strings arrive as UTF-16; a null one is taken as empty, as the caller's
/// defaults are.
/// </summary>
static gchar *Utf8(const gunichar2 *text)
{
    return text ? g_utf16_to_utf8(text, -1, NULL, NULL, NULL) : g_strdup("");
}

static Document *Find(uint32_t docID)
{
    return documents ? g_hash_table_lookup(documents, GUINT_TO_POINTER(docID)) : NULL;
}

/// <summary>
/// An empty template path means none; any other must be readable.
/// </summary>
static uint32_t CheckTemplate(const gunichar2 *templateFilePath)
{
    gchar *path = Utf8(templateFilePath);
    uint32_t result = (*path && g_access(path, R_OK) != 0) ? PCV_FILE_OPEN : 0;
    g_free(path);
    return result;
}

/// <summary>
/// Appends one page's text: a line element for each non-empty line, or, as a spreadsheet, a row
/// for each such line with a cell for each word.
/// </summary>
static void AppendPage(GString *xml, PopplerPage *page, int number, unsigned char formatting)
{
    gboolean sheet = formatting == FORMATTING_SPREADSHEET;
    gchar *text = poppler_page_get_text(page);
    gchar **lines = g_strsplit(text ? text : "", "\n", -1);
    g_string_append_printf(xml, sheet ? "  <worksheet number=\"%d\">\n" : "  <page number=\"%d\">\n", number);
    for (gchar **line = lines; *line; line++)
    {
        if (!*g_strstrip(*line))
        {
            continue;
        }
        if (!sheet)
        {
            gchar *escaped = g_markup_escape_text(*line, -1);
            g_string_append_printf(xml, "    <line>%s</line>\n", escaped);
            g_free(escaped);
            continue;
        }
        gchar **words = g_strsplit_set(*line, " \t", -1);
        g_string_append(xml, "    <row>");
        for (gchar **word = words; *word; word++)
        {
            if (**word)
            {
                gchar *escaped = g_markup_escape_text(*word, -1);
                g_string_append_printf(xml, "<cell>%s</cell>", escaped);
                g_free(escaped);
            }
        }
        g_string_append(xml, "</row>\n");
        g_strfreev(words);
    }
    g_string_append(xml, sheet ? "  </worksheet>\n" : "  </page>\n");
    g_strfreev(lines);
    g_free(text);
}

/// <summary>
/// The licence check: the stand-in has no licence to grant, so every PIN is refused.
/// </summary>
uint32_t PDF2XMLInitialize(const char *pin)
{
    (void)pin;
    return LML_INVALID_PIN;
}

/// <summary>
/// Open documents stay open; each needs its own PDF2XMLClose.
/// </summary>
void PDF2XMLUnInitialize(void)
{
}

uint32_t PDF2XMLOpen(const gunichar2 *inFilePath, uint32_t *docID, const gunichar2 *templateFilePath, const char *password)
{
    uint32_t result = CheckTemplate(templateFilePath);
    if (result)
    {
        return result;
    }
    gchar *path = Utf8(inFilePath);
    // poppler reports a missing file as it does a broken one, so it is looked for first.
    if (g_access(path, R_OK) != 0)
    {
        g_free(path);
        return PDL_FILE_OPEN;
    }
    // poppler takes a URI, which must be absolute: a relative path is taken from the working
    // directory. poppler_document_new_from_bytes is not used: its retry of a wrong password
    // reads a stream that the first try has used up, and crashes.
    gchar *absolute = g_canonicalize_filename(path, NULL);
    gchar *uri = g_filename_to_uri(absolute, NULL, NULL);
    GError *error = NULL;
    PopplerDocument *pdf = poppler_document_new_from_file(uri, password && *password ? password : NULL, &error);
    g_free(uri);
    g_free(absolute);
    g_free(path);
    if (!pdf)
    {
        result = g_error_matches(error, POPPLER_ERROR, POPPLER_ERROR_ENCRYPTED) ? PDL_PDF_WRONG_PASSWORD : PDL_PDF_STRUCTURE;
        g_error_free(error);
        return result;
    }
    Document *document = g_new0(Document, 1);
    document->pdf = pdf;
    document->pagesNum = poppler_document_get_n_pages(pdf);
    document->selected = g_new0(gboolean, document->pagesNum);
    if (!documents)
    {
        documents = g_hash_table_new(NULL, NULL);
    }
    *docID = ++lastDocID;
    g_hash_table_insert(documents, GUINT_TO_POINTER(*docID), document);
    return 0;
}

uint32_t PDF2XMLGetPagesNum(uint32_t docID, uint32_t *pagesNum)
{
    Document *document = Find(docID);
    if (!document)
    {
        return ITEM_NOT_FOUND;
    }
    *pagesNum = (uint32_t)document->pagesNum;
    return 0;
}

uint32_t PDF2XMLSelectPageRange(uint32_t docID, uint32_t firstPageNo, uint32_t lastPageNo)
{
    Document *document = Find(docID);
    if (!document)
    {
        return ITEM_NOT_FOUND;
    }
    if (firstPageNo == 0 || firstPageNo > lastPageNo || lastPageNo > (uint32_t)document->pagesNum)
    {
        return PCV_OUT_OF_RANGE;
    }
    for (uint32_t pageNo = firstPageNo; pageNo <= lastPageNo; pageNo++)
    {
        document->selected[pageNo - 1] = TRUE;
    }
    return 0;
}

uint32_t PDF2XMLSelectPage(uint32_t docID, uint32_t pageNo)
{
    return PDF2XMLSelectPageRange(docID, pageNo, pageNo);
}

uint32_t PDF2XMLRemoveSelection(uint32_t docID)
{
    Document *document = Find(docID);
    if (!document)
    {
        return ITEM_NOT_FOUND;
    }
    memset(document->selected, 0, document->pagesNum * sizeof(gboolean));
    return 0;
}

uint32_t PDF2XMLConvert(uint32_t docID, const gunichar2 *outFilePath, unsigned char formatting, const gunichar2 *templateFilePath)
{
    Document *document = Find(docID);
    if (!document)
    {
        return ITEM_NOT_FOUND;
    }
    if (formatting != FORMATTING_DOCUMENT && formatting != FORMATTING_SPREADSHEET)
    {
        return WRONG_PARAM;
    }
    uint32_t result = CheckTemplate(templateFilePath);
    if (result)
    {
        return result;
    }
    gboolean all = TRUE;
    for (int i = 0; i < document->pagesNum; i++)
    {
        all = all && !document->selected[i];
    }
    const char *root = formatting == FORMATTING_SPREADSHEET ? "workbook" : "document";
    GString *xml = g_string_new("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
    g_string_append_printf(xml, "<%s>\n", root);
    for (int i = 0; i < document->pagesNum; i++)
    {
        if (all || document->selected[i])
        {
            PopplerPage *page = poppler_document_get_page(document->pdf, i);
            AppendPage(xml, page, i + 1, formatting);
            g_object_unref(page);
        }
    }
    g_string_append_printf(xml, "</%s>\n", root);
    gchar *path = Utf8(outFilePath);
    if (!g_file_set_contents(path, xml->str, (gssize)xml->len, NULL))
    {
        result = PCV_FILE_CREATE;
    }
    g_free(path);
    g_string_free(xml, TRUE);
    return result;
}

uint32_t PDF2XMLClose(uint32_t docID)
{
    Document *document = Find(docID);
    if (!document)
    {
        return ITEM_NOT_FOUND;
    }
    g_hash_table_remove(documents, GUINT_TO_POINTER(docID));
    g_object_unref(document->pdf);
    g_free(document->selected);
    g_free(document);
    return 0;
}

/// <summary>
/// The one-call conversion: open, convert every page, close.
/// </summary>
uint32_t PDF2XML(const gunichar2 *inFilePath, const gunichar2 *outFilePath, unsigned char formatting, const gunichar2 *templateFilePath, const char *password)
{
    uint32_t docID = 0;
    uint32_t result = PDF2XMLOpen(inFilePath, &docID, templateFilePath, password);
    if (result)
    {
        return result;
    }
    // Open has checked the template already.
    result = PDF2XMLConvert(docID, outFilePath, formatting, NULL);
    PDF2XMLClose(docID);
    return result;
}
