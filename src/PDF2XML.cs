/*
 * Wraps a native PDF-to-XML library through P/Invoke and turns every non-zero status it returns
 * into an IXRORIO.Exception that carries the numeric code. There are two paths. The static Convert
 * converts a file in one call. Document opens a file to get a handle, then lets the caller read
 * the page count, select pages or a range, convert, and Close. Every status check goes through
 * Verify, and Document's only state is its handle, which Close zeroes so that later calls to Close
 * do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace IXRORIO
{
    /// <summary>
    /// This type hides System.Exception inside the IXRORIO namespace, so code there that means the
    /// base type has to write System.Exception in full.
    /// </summary>
    public class Exception : System.Exception
    {
        /// <summary>
        /// Codes are grouped by thousands per prefix: 1–9 unprefixed, 1001 onward CEL, 2001 onward
        /// LML, 3001 onward PCV, 4001 onward PDL, and 5001 Unmapped. Native statuses are cast
        /// straight to this type, so a number not listed here still becomes an ErrorCode holding
        /// that number, and ToString then prints the bare number.
        /// </summary>
        public enum ErrorCode : uint
        {
            Unknown = 1,
            WrongParam = 2,
            WrongFormat = 3,
            NoLicense = 4,
            UnrecognizedFileType = 5,
            ItemtNotFound = 6,
            NotInitialized = 7,
            Inconsistency = 8,
            Busy = 9,

            CELWrongParam = 1001,
            CELSystem = 1002,
            CELNotEnoughResources = 1003,
            CELFileSystem = 1004,
            CELNotEnoughMemory = 1005,
            CELWrongFormat = 1006,
            CELItemNotFound = 1007,
            CELItemAlreadyExists = 1008,
            CELExternalResourceNotFound = 1009,
            CELInconsistency = 1010,
            CELUnknown = 1011,
            CELNotInitialized = 1012,
            CELOperationNotAvailable = 1013,
            CELAborted = 1014,
            CELJavaScriptEngineFailure = 1015,

            LMLWrongParam = 2001,
            LMLWrongFormat = 2002,
            LMLItemNotFound = 2003,
            LMLInconsistency = 2004,
			LMLUnknown = 2005,
            LMLOperationNotAvailable = 2006,
            LMLInvalidPIN = 2007,
            LMLMissingUpgradePINBro = 2008,
            LMLClockTampering = 2009,
            LMLDataTampering = 2010,
            LMLBadLicense = 2011,

            PCVUnknown = 3001,
            PCVNotImplemented = 3002,
            PCVNotEnoughMemory = 3003,
            PCVOutOfRange = 3004,
            PCVInconsistency = 3005,
            PCVItemNotFound = 3006,
            PCVWrongParam = 3007,
            PCVOperationNotAvailable = 3008,
            PCVNotInitialized = 3009,
            PCVNotEnoughResources = 3010,
            PCVWrongFormat = 3011,
            PCVExternalResourceNotFound = 3012,
            PCVAborted = 3013,
            PCVTeighaEngineFailure = 3014,
            PCVOutDocCannotFitData = 3015,
            PCVNothingToConvert = 3016,
            PCVFeatureNotAvailable = 3017,
            PCVMLCannotTrain = 3018,
            PCVMLUncertainMatch = 3019,
            PCVPDFStructure = 3020,
            PCVPDFSyntax = 3021,
            PCVFileCreate = 3022,
            PCVFileOpen = 3023,
            PCVFileSave = 3024,
            PCVFileIO = 3025,
            PCVOCREngineFailure = 3026,
            PCVOCRLicense = 3027,
            PCVOCREngineLoad = 3028,
            PCVOCREngineModules = 3029,
            PCVOCRImageLoad = 3030,
            PCVOCRImagePreProcessing = 3031,
            PCVOCRLanguageSupport = 3032,
            PCVOCRPageRecognition = 3033,
            PCVOCRPageSynthesis = 3034,
            PCVMSOfficeNotFound = 3035,
            PCVMSOfficeNotSupportedVersion = 3036,
            PCVJavaScriptEngineFailure = 3037,
            PCVCannotMapCharacter = 3038,
            PCVObsoleteFeature = 3039,

            PDLUnknown = 4001,
            PDLNotImplemented = 4002,
            PDLNotEnoughMemory = 4003,
            PDLOutOfRange = 4004,
            PDLInconsistency = 4005,
            PDLObjectNotFound = 4006,
            PDLObjectAlreadyExists = 4007,
            PDLWrongParam = 4008,
            PDLSmallBuffer = 4009,
            PDLObjNotSupportedOperation = 4010,
            PDLCannotMapCharacter = 4011,
            PDLNotInitialized = 4012,
            PDLNotEnoughResources = 4013,
            PDLObjectBusy = 4014,
            PDLWrongFormat = 4015,
            PDLMissingResource = 4016,
            PDLResourceDamaged = 4017,
            PDLPDFStructure = 4018,
            PDLPDFSyntax = 4019,
            PDLPDFObjectDamaged = 4020,
            PDLPDFResourceDamaged = 4021,
            PDLPDFStreamCorrupted = 4022,
            PDLPDFUnsupportedFeature = 4023,
            PDLPDFCRTTableFull = 4024,
            PDLPDFIncompatibleVersion = 4025,
            PDLPDFWrongPassword = 4026,
            PDLPDFNoSecHandler = 4027,
            PDLPDFIncompatibleSecHandler = 4028,
			PDLPSStructure = 4029,
			PDLPSSyntax = 4030,
			PDLPSStackUnderflow = 4031,
			PDLPSStackOverflow = 4032,
			PDLPSTypeCheck = 4033,
			PDLPSRangeCheck = 4034,
			PDLPSUndefinedResult = 4035,
            PDLImgUnrecognizedFormat = 4036,
            PDLFileOpen = 4037,
            PDLFileSave = 4038,
            PDLFileCreate = 4039,
            PDLFileIO = 4040,
            PDLFileReadOnly = 4041,
            PDLFileNotOpen = 4042,
            PDLMMGeneralFailure = 4043,
            PDLMMInconsistency = 4044,
            PDLFormNoData = 4045,

            Unmapped = 5001,
        };

        /// <summary>
        /// Set only by the constructors and read through GetErrorCode. It is protected, so a
        /// subclass can read or change it.
        /// </summary>
        protected ErrorCode errorCode;

        #region Construction
        /// <summary>
        /// Casts without a range check: 3022 becomes PCVFileCreate, while an unlisted value such as
        /// 42 is kept as an unnamed ErrorCode. No message is passed to the base constructor, so
        /// Message keeps its default text and the code is reachable only through GetErrorCode.
        /// </summary>
        public Exception(uint errorCode)
        {
            this.errorCode = (ErrorCode)errorCode;
        }
        public Exception(ErrorCode errorCode)
        {
            this.errorCode = errorCode;
        }
        #endregion

        #region Access methods
        public ErrorCode GetErrorCode()
        {
            return errorCode;
        }
        #endregion
    };
} // IXRORIO

/// <summary>
/// Abstract only to block instantiation; every member is static or nested, and callers use
/// PDF2XML.Convert or PDF2XML.Document directly.
/// </summary>
public abstract class PDF2XML
{
    /// <summary>
    /// Backed by byte because both conversion imports take it as a single unsigned byte (U1), and
    /// the wrappers cast with (byte)formatting.
    /// </summary>
    public enum Formatting : byte
    {
        Document = 1,
        Spreadsheet = 2
    };

    #region Library Only Functions

    /// <summary>
    /// ExactSpelling stops the runtime from looking for A or W suffixed entry points. The explicit
    /// LPStr overrides CharSet.Unicode for this parameter, so the pin is sent as a narrow ANSI
    /// string.
    /// </summary>
    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLInitialize", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint Initialize_([MarshalAs(UnmanagedType.LPStr)] string pin);

    /// <summary>
    /// One-shot overload keyed by file paths. Paths go out as wide LPWStr strings but the password
    /// as narrow LPStr, so a password is marshalled differently from a path.
    /// </summary>
    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XML", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint Convert_([MarshalAs(UnmanagedType.LPWStr)] string inFilePath, [MarshalAs(UnmanagedType.LPWStr)] string outFilePath, [MarshalAs(UnmanagedType.U1)] byte formatting, [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath, [MarshalAs(UnmanagedType.LPStr)] string password);


    /// <summary>
    /// The library writes the new handle through the ref argument. Document passes its own docID
    /// field, so the handle lands straight in the object.
    /// </summary>
    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLOpen", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint Open_([MarshalAs(UnmanagedType.LPWStr)] string inFilePath, [MarshalAs(UnmanagedType.U4)] ref uint docID, [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath, [MarshalAs(UnmanagedType.LPStr)] string password);

    /// <summary>
    /// Page count comes back through the ref argument; the return value is only the status.
    /// </summary>
    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLGetPagesNum", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint GetPagesNum_([MarshalAs(UnmanagedType.U4)] uint docID, [MarshalAs(UnmanagedType.U4)] ref uint pagesNum);


    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLSelectPage", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint SelectPage_([MarshalAs(UnmanagedType.U4)] uint docID, [MarshalAs(UnmanagedType.U4)] uint pageNo);

    /// <summary>
    /// Both page numbers are passed unchecked, so any check of the range, or of first against last,
    /// is left to the library.
    /// </summary>
    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLSelectPageRange", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint SelectPageRange_([MarshalAs(UnmanagedType.U4)] uint docID, [MarshalAs(UnmanagedType.U4)] uint firstPageNo, [MarshalAs(UnmanagedType.U4)] uint lastPageNo);

    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLRemoveSelection", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint RemoveSelection_([MarshalAs(UnmanagedType.U4)] uint docID);

    /// <summary>
    /// Overload of the other Convert_, told apart by its uint handle as the first parameter. It
    /// binds to the PDF2XMLConvert entry point rather than PDF2XML, and takes no password because
    /// the document is already open.
    /// </summary>
    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLConvert", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint Convert_([MarshalAs(UnmanagedType.U4)] uint docID, [MarshalAs(UnmanagedType.LPWStr)] string outFilePath, [MarshalAs(UnmanagedType.U1)] byte formatting, [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath);

    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLClose", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U4)]
    static extern uint Close_([MarshalAs(UnmanagedType.U4)] uint docID);

    /// <summary>
    /// Has no return value, so no status can be checked for teardown.
    /// </summary>
    [DllImport("PDF2XML.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PDF2XMLUnInitialize", SetLastError = true)]
    static extern void UnInitialize_();
    #endregion

    public class Document
    {
        #region Construction and Destruction
        /// <summary>
        /// Default template and password are empty strings rather than null, so the library always
        /// gets a string pointer. If Open_ fails, Verify throws out of the constructor and the
        /// caller never receives the object.
        /// </summary>
        public Document(string inFilePath, string templateFilePath = "", string password = "")
        {
            PDF2XML.Verify(Open_(inFilePath, ref docID, templateFilePath, password));
        }
        ~Document()
        {
            // The finalizer runs on the finalizer thread, where an exception from Verify would end
            // the process, so a non-zero code from Close_ is dropped here. Calling Close explicitly
            // once the document is done with is the way to see that code.
            try
            {
                Close();
            }
            catch (IXRORIO.Exception)
            {
            }
        }
        #endregion

        #region Methods
        public uint GetPagesNum()
        {
            // Starts at 0 because a ref argument must be definitely assigned. The count is
            // returned only when Verify finds no error.
            uint pagesNum = 0;
            PDF2XML.Verify(GetPagesNum_(docID, ref pagesNum));
            GC.KeepAlive(this);
            return pagesNum;
        }
        public void SelectPage(uint pageNo)
        {
            // Sends the page number through unchanged; how pages are numbered and bounded is up to
            // the library.
            PDF2XML.Verify(SelectPage_(docID, pageNo));
            GC.KeepAlive(this);
        }
        public void SelectPageRange(uint firstPageNo, uint lastPageNo)
        {
            PDF2XML.Verify(SelectPageRange_(docID, firstPageNo, lastPageNo));
            GC.KeepAlive(this);
        }
        public void RemoveSelection()
        {
            PDF2XML.Verify(RemoveSelection_(docID));
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Cast to byte matches the U1 marshalling of the import. An empty templateFilePath is
        /// passed through as an empty string.
        /// </summary>
        public void Convert(string outFilePath, PDF2XML.Formatting formatting, string templateFilePath = "")
        {
            PDF2XML.Verify(Convert_(docID, outFilePath, (byte)formatting, templateFilePath));
            GC.KeepAlive(this);
        }
        public void Close()
        {
            // A zero handle means never opened or already closed, so repeat calls, including the
            // one from the finalizer after an explicit Close, skip the native call.
            if (docID != 0)
            {
                uint closingID = docID;
                // Cleared before the native call, so even when Close_ fails and Verify throws, the
                // object already counts as closed and neither a later Close nor the finalizer
                // tries that handle again.
                docID = 0;
                PDF2XML.Verify(Close_(closingID));
            }
        }

        /// <summary>
        /// Handle issued by the native library. Zero is reserved for "not open" and every method
        /// passes it unchanged, so calls after Close send 0 to the library. Each method that passes
        /// it ends with GC.KeepAlive(this): when the caller holds no other reference, as in
        /// new Document(path).Convert(...), nothing keeps the object alive once docID is read, and
        /// the finalizer could close the handle while the native call still uses it.
        /// </summary>
        uint docID = 0;
        #endregion
    };

    /// <summary>
    /// The password becomes the pin argument, so it is sent as an ANSI string.
    /// </summary>
    public static void Initialize(string password)
    {
        PDF2XML.Verify(Initialize_(password));
    }
    /// <summary>
    /// Needs no Document and keeps no handle: the input is opened, converted and released inside
    /// one native call, and any failure is reported through Verify.
    /// </summary>
    public static void Convert(string inFilePath, string outFilePath, Formatting formatting, string templateFilePath = "", string password = "")
    {
        PDF2XML.Verify(Convert_(inFilePath, outFilePath, (byte)formatting, templateFilePath, password));
    }
    public static void UnInitialize()
    {
        // Nothing is verified here because the import returns no status.
        UnInitialize_();
    }

    /// <summary>
    /// Every native status is handled here: 0 is success and any other value becomes a
    /// IXRORIO.Exception carrying that code.
    /// </summary>
    static void Verify(uint errorCode)
    {
        // For example, a return of 3023 throws an exception whose GetErrorCode gives PCVFileOpen,
        // while 0 returns normally.
        if(errorCode != 0)
        {
            throw new IXRORIO.Exception(errorCode);
        }
    }
}
