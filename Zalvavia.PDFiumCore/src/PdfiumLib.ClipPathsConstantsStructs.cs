using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zalvavia.PDFiumCore
{
    public partial class PdfiumLib
    {
        /// <summary>
        /// The native call receives either a pointer to a marshalled copy of each struct or a null
        /// pointer when the argument is null, so either argument may be omitted.
        /// </summary>
        public bool FPDFPage_TransFormWithClip(nint page, Native.FS_MATRIX? matrix, Native.FS_RECTF? clipRect)
        {
            // Monitor.Enter sets lockTaken only once the lock is actually held, and the outer
            // finally checks it, so the lock is released only if it was acquired. When _threadSafe
            // is false, no lock is taken.
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            // The outer try releases the lock, and the inner try frees the unmanaged buffers.
            // Because the inner finally runs first, both buffers are freed before another thread
            // can enter.
            try
            {
                // Both pointers start at zero so the finally block can tell which buffers were
                // allocated, even if an exception is thrown partway through.
                nint matrixPtr = IntPtr.Zero;
                nint clipRectPtr = IntPtr.Zero;

                try
                {
                    if (matrix != null)
                    {
                        // This buffer is sized from the managed layout of FS_MATRIX, which is six
                        // floats in declaration order.
                        matrixPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Native.FS_MATRIX)));
                        // fDeleteOld is false because the memory was just allocated and holds no
                        // earlier structure to clean up.
                        Marshal.StructureToPtr((Native.FS_MATRIX)matrix, matrixPtr, false);
                    }
                    if (clipRect != null)
                    {
                        // This buffer is sized from the managed layout of FS_RECTF, so its field
                        // order decides what the native side reads.
                        clipRectPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Native.FS_RECTF)));
                        Marshal.StructureToPtr((Native.FS_RECTF)clipRect, clipRectPtr, false);
                    }

                    // The value is returned from inside the try, so both finally blocks still run
                    // before control reaches the caller.
                    return _FPDFPage_TransFormWithClip(page, matrixPtr, clipRectPtr);
                }
                finally
                {
                    // A zero pointer means this buffer was never allocated, so there is nothing to
                    // destroy or free.
                    if (matrixPtr != IntPtr.Zero)
                    {
                        // DestroyStructure runs before FreeHGlobal because it reads the buffer,
                        // which must still be valid at that point.
                        Marshal.DestroyStructure<Native.FS_MATRIX>(matrixPtr);
                        Marshal.FreeHGlobal(matrixPtr);
                    }
                    // This cleanup runs independently of the matrix cleanup, so each buffer that
                    // was allocated is freed even if the other was not.
                    if (clipRectPtr != IntPtr.Zero)
                    {
                        Marshal.DestroyStructure<Native.FS_RECTF>(clipRectPtr);
                        Marshal.FreeHGlobal(clipRectPtr);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public void FPDFPageObj_TransformClipPath(nint page_object, double a, double b, double c, double d, double e, double f)
        {
            // This uses the same optional locking pattern as the other wrappers. The lock is taken
            // only when _threadSafe is set and released only if it was taken.
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                // The six values are passed straight through as the matrix terms a to f, in the
                // same order as FS_MATRIX.
                _FPDFPageObj_TransformClipPath(page_object, a, b, c, d, e, f);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The handle comes back from the native call unchanged, and this wrapper does not check it
        /// for zero.
        /// </summary>
        public nint FPDFPageObj_GetClipPath(nint page_object)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFPageObj_GetClipPath(page_object);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The count is returned exactly as the native call gives it.
        /// </summary>
        public int FPDFClipPath_CountPaths(nint clip_path)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFClipPath_CountPaths(clip_path);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// path_index is not range-checked here, so any bounds check happens only on the native
        /// side.
        /// </summary>
        public int FPDFClipPath_CountPathSegments(nint clip_path, int path_index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFClipPath_CountPathSegments(clip_path, path_index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Neither index is range-checked here, and the returned handle is passed back without a
        /// zero check.
        /// </summary>
        public nint FPDFClipPath_GetPathSegment(nint clip_path, int path_index, int segment_index)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDFClipPath_GetPathSegment(clip_path, path_index, segment_index);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// The arguments go in left, bottom, right, top order, which matches the FS_RECTF
        /// constructor rather than its field order.
        /// </summary>
        public nint FPDF_CreateClipPath(float left, float bottom, float right, float top)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                return _FPDF_CreateClipPath(left, bottom, right, top);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// This wrapper only forwards the handle, so the caller decides when a clip path created
        /// with FPDF_CreateClipPath is no longer needed.
        /// </summary>
        public void FPDF_DestroyClipPath(nint clipPath)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDF_DestroyClipPath(clipPath);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Both handles are forwarded unchanged, and nothing here checks that they are non-zero.
        /// </summary>
        public void FPDFPage_InsertClipPath(nint page, nint clipPath)
        {
            bool lockTaken = false;
            if (_threadSafe)
                Monitor.Enter(_lock, ref lockTaken);
            try
            {
                _FPDFPage_InsertClipPath(page, clipPath);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(_lock);
            }
        }

        public static partial class Native
        {
            /// <summary>
            /// This tolerance is used by the Equals methods and IsEmpty below. At magnitude 1 the
            /// gap between adjacent floats is about 1.2e-7, far larger than this value, so
            /// comparisons away from zero behave as exact equality.
            /// </summary>
            public const float FLOAT_TOLERANCE = 0.000000001f;

            // Object types.
            public const int FPDF_OBJECT_UNKNOWN = 0;
            public const int FPDF_OBJECT_BOOLEAN = 1;
            public const int FPDF_OBJECT_NUMBER = 2;
            public const int FPDF_OBJECT_STRING = 3;
            public const int FPDF_OBJECT_NAME = 4;
            public const int FPDF_OBJECT_ARRAY = 5;
            public const int FPDF_OBJECT_DICTIONARY = 6;
            public const int FPDF_OBJECT_STREAM = 7;
            public const int FPDF_OBJECT_NULLOBJ = 8;
            public const int FPDF_OBJECT_REFERENCE = 9;

            /// <summary>
            /// This value is kept separate from the object type list, which also starts at 0.
            /// </summary>
            public const int FPDF_POLICY_MACHINETIME_ACCESS = 0;

            // PDF API error codes.
            public const int FPDF_ERR_SUCCESS = 0; // No error.
            public const int FPDF_ERR_UNKNOWN = 1; // Unknown error.
            public const int FPDF_ERR_FILE = 2; // File not found or could not be opened.
            public const int FPDF_ERR_FORMAT = 3; // File not in PDF format or corrupted.
            public const int FPDF_ERR_PASSWORD = 4; // Password required or incorrect password.
            public const int FPDF_ERR_SECURITY = 5; // Unsupported security scheme.
            public const int FPDF_ERR_PAGE = 6; // Page not found or content error.
            public const int FPDF_ERR_XFALOAD = 7; // Load XFA error.
            public const int FPDF_ERR_XFALAYOUT = 8; // Layout XFA error.

            // Options for FPDF_RenderPageBitmap().
            public const int FPDF_ANNOT = 0x01; // Set if annotations are to be rendered.
            public const int FPDF_LCD_TEXT = 0x02; // Set if using text rendering optimized for LCD display.
            public const int FPDF_NO_NATIVETEXT = 0x04; // Don't use the native text output available on some platforms
            public const int FPDF_GRAYSCALE = 0x08; // Grayscale output.
            public const int FPDF_DEBUG_INFO = 0x80; // Obsolete, has no effect, retained for compatibility.
            public const int FPDF_NO_CATCH = 0x100; // Obsolete, has no effect, retained for compatibility.
            public const int FPDF_RENDER_LIMITEDIMAGECACHE = 0x200; // Limit image cache size.
            public const int FPDF_RENDER_FORCEHALFTONE = 0x400; // Always use halftone for image stretching.
            public const int FPDF_PRINTING = 0x800; // Render for printing.
            public const int FPDF_RENDER_NO_SMOOTHTEXT = 0x1000; // Set to disable anti-aliasing on text.
            public const int FPDF_RENDER_NO_SMOOTHIMAGE = 0x2000; // Set to disable anti-aliasing on images.
            public const int FPDF_RENDER_NO_SMOOTHPATH = 0x4000; // Set to disable anti-aliasing on paths.
            /// <summary>
            /// This flag sits between 0x08 and 0x80 in value even though it is listed here.
            /// </summary>
            public const int FPDF_REVERSE_BYTE_ORDER = 0x10; // Set whether render in a reverse Byte order, this flag only
                                                             // enable when render to AGG device.
            public const int FPDF_CONVERT_FILL_TO_STROKE = 0x20; // Set whether fill path will be converted to stroke.

            // Bitmap formats.
            public const int FPDFBitmap_Unknown = 0;
            public const int FPDFBitmap_Gray = 1; // Gray scale bitmap, one byte per pixel.
            public const int FPDFBitmap_BGR = 2; // 3 bytes per pixel, byte order: blue, green, red.
            public const int FPDFBitmap_BGRx = 3; // 4 bytes per pixel, byte order: blue, green, red, unused.
            public const int FPDFBitmap_BGRA = 4; // 4 bytes per pixel, byte order: blue, green, red, alpha.
            public const int FPDFBitmap_BGRA_Premul = 5; // BGRA format, with color values premultiplied by the alpha.

            public const int FPDF_ANNOT_UNKNOWN = 0;
            public const int FPDF_ANNOT_TEXT = 1;
            public const int FPDF_ANNOT_LINK = 2;
            public const int FPDF_ANNOT_FREETEXT = 3;
            public const int FPDF_ANNOT_LINE = 4;
            public const int FPDF_ANNOT_SQUARE = 5;
            public const int FPDF_ANNOT_CIRCLE = 6;
            public const int FPDF_ANNOT_POLYGON = 7;
            public const int FPDF_ANNOT_POLYLINE = 8;
            public const int FPDF_ANNOT_HIGHLIGHT = 9;
            public const int FPDF_ANNOT_UNDERLINE = 10;
            public const int FPDF_ANNOT_SQUIGGLY = 11;
            public const int FPDF_ANNOT_STRIKEOUT = 12;
            public const int FPDF_ANNOT_STAMP = 13;
            public const int FPDF_ANNOT_CARET = 14;
            public const int FPDF_ANNOT_INK = 15;
            public const int FPDF_ANNOT_POPUP = 16;
            public const int FPDF_ANNOT_FILEATTACHMENT = 17;
            public const int FPDF_ANNOT_SOUND = 18;
            public const int FPDF_ANNOT_MOVIE = 19;
            public const int FPDF_ANNOT_WIDGET = 20;
            public const int FPDF_ANNOT_SCREEN = 21;
            public const int FPDF_ANNOT_PRINTERMARK = 22;
            public const int FPDF_ANNOT_TRAPNET = 23;
            public const int FPDF_ANNOT_WATERMARK = 24;
            public const int FPDF_ANNOT_THREED = 25;
            public const int FPDF_ANNOT_RICHMEDIA = 26;
            public const int FPDF_ANNOT_XFAWIDGET = 27;
            public const int FPDF_ANNOT_REDACT = 28;

            // Annotation flags.
            public const int FPDF_ANNOT_FLAG_NONE = 0; // No flags.
            public const int FPDF_ANNOT_FLAG_INVISIBLE = 1 << 0; // Invisible.
            public const int FPDF_ANNOT_FLAG_HIDDEN = 1 << 1; // Hidden.
            public const int FPDF_ANNOT_FLAG_PRINT = 1 << 2; // Print.
            public const int FPDF_ANNOT_FLAG_NOZOOM = 1 << 3; // Do not zoom.
            public const int FPDF_ANNOT_FLAG_NOROTATE = 1 << 4; // Do not rotate.
            public const int FPDF_ANNOT_FLAG_NOVIEW = 1 << 5; // No view.
            public const int FPDF_ANNOT_FLAG_READONLY = 1 << 6; // Read only.
            public const int FPDF_ANNOT_FLAG_LOCKED = 1 << 7; // Locked.
            public const int FPDF_ANNOT_FLAG_TOGGLENOVIEW = 1 << 8; // Toggle no view.

            // Annotation appearance modes
            public const int FPDF_ANNOT_APPEARANCEMODE_NORMAL = 0; // Normal mode
            public const int FPDF_ANNOT_APPEARANCEMODE_ROLLOVER = 1; // Rollover mode
            public const int FPDF_ANNOT_APPEARANCEMODE_DOWN = 2; // Down mode
            /// <summary>
            /// This is a count rather than a mode, and it is one past the last valid mode value.
            /// </summary>
            public const int FPDF_ANNOT_APPEARANCEMODE_COUNT = 3; // Number of defined appearance mode

            // Form flags
            public const int FPDF_FORMFLAG_NONE = 0; // No Flags
            public const int FPDF_FORMFLAG_READONLY = 1 << 0; // Read Only
            public const int FPDF_FORMFLAG_REQUIRED = 1 << 1; // Required
            public const int FPDF_FORMFLAG_NOEXPORT = 1 << 2; // Not Exported
            public const int FPDF_FORMFLAG_TEXT_MULTILINE = 1 << 12; // Text Multiline
            public const int FPDF_FORMFLAG_TEXT_PASSWORD = 1 << 13; // Text Password
            public const int FPDF_FORMFLAG_CHOICE_COMBO = 1 << 17; // Choice Combo
            public const int FPDF_FORMFLAG_CHOICE_EDIT = 1 << 18; // Choice Edit
            public const int FPDF_FORMFLAG_CHOICE_MULTI_SELECT = 1 << 21; // Choice Mulit-select

            // Additional Actions types.
            public const int FPDF_ANNOT_AACTION_KEY_STROKE = 12;
            public const int FPDF_ANNOT_AACTION_FORMAT = 13;
            public const int FPDF_ANNOT_AACTION_VALIDATE = 14;
            public const int FPDF_ANNOT_AACTION_CALCULATE = 15;

            // Linearization flags
            public const int PDF_LINEARIZATION_UNKNOWN = -1;
            public const int PDF_NOT_LINEARIZED = 0;
            public const int PDF_LINEARIZED = 1;

            public const int PDF_DATA_ERROR = -1; // Unknown error
            public const int PDF_DATA_NOTAVAIL = 0; // Data not yet available
            public const int PDF_DATA_AVAIL = 1; // Data is available

            public const int PDF_FORM_ERROR = -1; // Unknown error
            public const int PDF_FORM_NOTAVAIL = 0; // Data not yet available
            public const int PDF_FORM_AVAIL = 1; // Data is available
            public const int PDF_FORM_NOTEXIST = 2; // No form data

            // Action types.
            public const int PDFACTION_UNSUPPORTED = 0;
            public const int PDFACTION_GOTO = 1;
            public const int PDFACTION_REMOTEGOTO = 2;
            public const int PDFACTION_URI = 3;
            public const int PDFACTION_LAUNCH = 4;
            public const int PDFACTION_EMBEDDEDGOTO = 5;

            // Dest Zoom Modes.
            public const int PDFDEST_VIEW_UNKNOWN_MODE = 0;
            public const int PDFDEST_VIEW_XYZ = 1;
            public const int PDFDEST_VIEW_FIT = 2;
            public const int PDFDEST_VIEW_FITH = 3;
            public const int PDFDEST_VIEW_FITV = 4;
            public const int PDFDEST_VIEW_FITR = 5;
            public const int PDFDEST_VIEW_FITB = 6;
            public const int PDFDEST_VIEW_FITBH = 7;
            public const int PDFDEST_VIEW_FITBV = 8;

            // Color spaces (Keep aligned with fpdf_colorspace.h).
            public const int FPDF_COLORSPACE_UNKNOWN = 0;
            public const int FPDF_COLORSPACE_DEVICEGRAY = 1;
            public const int FPDF_COLORSPACE_DEVICERGB = 2;
            public const int FPDF_COLORSPACE_DEVICECMYK = 3;
            public const int FPDF_COLORSPACE_CALGRAY = 4;
            public const int FPDF_COLORSPACE_CALRGB = 5;
            public const int FPDF_COLORSPACE_LAB = 6;
            public const int FPDF_COLORSPACE_ICCBASED = 7;
            public const int FPDF_COLORSPACE_SEPARATION = 8;
            public const int FPDF_COLORSPACE_DEVICEN = 9;
            public const int FPDF_COLORSPACE_INDEXED = 10;
            public const int FPDF_COLORSPACE_PATTERN = 11;

            // Page object (Keep aligned with fpdf_edit.h).
            public const int FPDF_PAGEOBJ_UNKNOWN = 0;
            public const int FPDF_PAGEOBJ_TEXT = 1; // Text page object.
            public const int FPDF_PAGEOBJ_PATH = 2; // Path page object.
            public const int FPDF_PAGEOBJ_IMAGE = 3; // Image page object.
            public const int FPDF_PAGEOBJ_SHADING = 4; // Shading page object.
            public const int FPDF_PAGEOBJ_FORM = 5; // Form page object.

            // Path segment types (Keep aligned with fpdf_edit.h).
            public const int FPDF_SEGMENT_UNKNOWN = -1; // Unknown path segment type.
            public const int FPDF_SEGMENT_LINETO = 0; // Line segment.
            public const int FPDF_SEGMENT_BEZIERTO = 1; // Bezier curve segment.
            public const int FPDF_SEGMENT_MOVETO = 2; // Move segment.

            // Fill modes (Keep aligned with fpdf_edit.h).
            public const int FPDF_FILLMODE_NONE = 0; // No fill.
            public const int FPDF_FILLMODE_ALTERNATE = 1; // Alternative fill rule.
            public const int FPDF_FILLMODE_WINDING = 2; // Non-zero winding fill rule.

            // Font types.
            public const int FPDF_FONT_TYPE1 = 1;
            public const int FPDF_FONT_TRUETYPE = 2;

            // Line cap style (Keep aligned with fpdf_edit.h).
            public const int FPDF_LINECAP_BUTT = 0;
            public const int FPDF_LINECAP_ROUND = 1;
            public const int FPDF_LINECAP_PROJECTING_SQUARE = 2;

            // Line join style (Keep aligned with fpdf_edit.h).
            public const int FPDF_LINEJOIN_MITER = 0;
            public const int FPDF_LINEJOIN_ROUND = 1;
            public const int FPDF_LINEJOIN_BEVEL = 2;

            // Print mode
            public const int FPDF_PRINTMODE_EMF = 0;
            public const int FPDF_PRINTMODE_TEXTONLY = 1;
            public const int FPDF_PRINTMODE_POSTSCRIPT2 = 2;
            public const int FPDF_PRINTMODE_POSTSCRIPT3 = 3;
            public const int FPDF_PRINTMODE_POSTSCRIPT2_PASSTHROUGH = 4;
            public const int FPDF_PRINTMODE_POSTSCRIPT3_PASSTHROUGH = 5;
            public const int FPDF_PRINTMODE_EMF_IMAGE_MASKS = 6;
            public const int FPDF_PRINTMODE_POSTSCRIPT3_TYPE42 = 7;
            public const int FPDF_PRINTMODE_POSTSCRIPT3_TYPE42_PASSTHROUGH = 8;

            // Return value of FPDF_UnsupportedObj_GetType()
            public const int FPDF_UNSP_DOC_XFAFORM = 1;
            public const int FPDF_UNSP_DOC_PORTABLECOLLECTION = 2;
            public const int FPDF_UNSP_DOC_ATTACHMENT = 3;
            public const int FPDF_UNSP_DOC_SECURITY = 4;
            public const int FPDF_UNSP_DOC_SHAREDREVIEW = 5;
            public const int FPDF_UNSP_DOC_SHAREDFORM_ACROBAT = 6;
            public const int FPDF_UNSP_DOC_SHAREDFORM_FILESYSTEM = 7;
            public const int FPDF_UNSP_DOC_SHAREDFORM_EMAIL = 8;
            public const int FPDF_UNSP_ANNOT_3DANNOT = 11;
            public const int FPDF_UNSP_ANNOT_MOVIE = 12;
            public const int FPDF_UNSP_ANNOT_SOUND = 13;
            public const int FPDF_UNSP_ANNOT_SCREEN_MEDIA = 14;
            public const int FPDF_UNSP_ANNOT_SCREEN_RICHMEDIA = 15;
            public const int FPDF_UNSP_ANNOT_ATTACHMENT = 16;
            public const int FPDF_UNSP_ANNOT_SIG = 17;

            // Page Mode.
            public const int PAGEMODE_UNKNOWN = -1;
            public const int PAGEMODE_USENONE = 0;
            public const int PAGEMODE_USEOUTLINES = 1;
            public const int PAGEMODE_USETHUMBS = 2;
            public const int PAGEMODE_FULLSCREEN = 3;
            public const int PAGEMODE_USEOC = 4;
            public const int PAGEMODE_USEATTACHMENTS = 5;

            // Flat options.
            public const int FLATTEN_FAIL = 0; // Indicates the flattening operation failed.
            public const int FLATTEN_SUCCESS = 1; // Indicates the flattening operation succeeded.
            public const int FLATTEN_NOTHINGTODO = 2; // Indicates the PDF form is already flat or doesn't contain any
                                                      // interactive form information.

            // Flat flags.
            public const int FLAT_NORMALDISPLAY = 0; // Used when printing is OFF.
            public const int FLAT_PRINT = 1; // variables::bUserPrinting is true and printing is ON.

            // Form Types.
            public const int FORMTYPE_NONE = 0; // Non-form.
            public const int FORMTYPE_ACRO_FORM = 1; // AcroForm form.
            public const int FORMTYPE_XFA_FULL = 2; // Full XFA form.
            public const int FORMTYPE_XFA_FOREGROUND = 3; // XFA with AcroForm form.
            /// <summary>
            /// This is a count rather than a form type, so do not pass it as a form type.
            /// </summary>
            public const int FORMTYPE_COUNT = 4; // Must be the last entry. Not a valid value.

            // JavaScript platform - required for XFA support
            public const int JSPLATFORM_ALERT_BUTTON_OK = 0;
            public const int JSPLATFORM_ALERT_BUTTON_OKCANCEL = 1;
            public const int JSPLATFORM_ALERT_BUTTON_YESNO = 2;
            public const int JSPLATFORM_ALERT_BUTTON_YESNOCANCEL = 3;
            /// <summary>
            /// The default is defined as an alias, so changing the OK value changes the default as
            /// well.
            /// </summary>
            public const int JSPLATFORM_ALERT_BUTTON_DEFAULT = JSPLATFORM_ALERT_BUTTON_OK;

            public const int JSPLATFORM_ALERT_ICON_ERROR = 0;
            public const int JSPLATFORM_ALERT_ICON_WARNING = 1;
            public const int JSPLATFORM_ALERT_ICON_QUESTION = 2;
            public const int JSPLATFORM_ALERT_ICON_STATUS = 3;
            public const int JSPLATFORM_ALERT_ICON_ASTERISK = 4;
            /// <summary>
            /// The default is defined as an alias of the error icon.
            /// </summary>
            public const int JSPLATFORM_ALERT_ICON_DEFAULT = JSPLATFORM_ALERT_ICON_ERROR;

            /// <summary>
            /// Return values start at 1, unlike the button and icon codes, which start at 0.
            /// </summary>
            public const int JSPLATFORM_ALERT_RETURN_OK = 1;
            public const int JSPLATFORM_ALERT_RETURN_CANCEL = 2;
            public const int JSPLATFORM_ALERT_RETURN_NO = 3;
            public const int JSPLATFORM_ALERT_RETURN_YES = 4;

            public const int JSPLATFORM_BEEP_ERROR = 0;
            public const int JSPLATFORM_BEEP_WARNING = 1;
            public const int JSPLATFORM_BEEP_QUESTION = 2;
            public const int JSPLATFORM_BEEP_STATUS = 3;
            public const int JSPLATFORM_BEEP_DEFAULT = 4;

            public const int FXCT_ARROW = 0;
            public const int FXCT_NESW = 1;
            public const int FXCT_NWSE = 2;
            public const int FXCT_VBEAM = 3;
            public const int FXCT_HBEAM = 4;
            public const int FXCT_HAND = 5;

            // Form field events
            public const int FXFA_PAGEVIEWEVENT_POSTADDED = 1;
            public const int FXFA_PAGEVIEWEVENT_POSTREMOVED = 3;

            // Form field additional actions and events
            public const int FXFA_MENU_COPY = 1 << 0;
            public const int FXFA_MENU_CUT = 1 << 1;
            public const int FXFA_MENU_SELECTALL = 1 << 2;
            public const int FXFA_MENU_UNDO = 1 << 3;
            public const int FXFA_MENU_REDO = 1 << 4;
            public const int FXFA_MENU_PASTE = 1 << 5;

            public const int FXFA_SAVEAS_XML = 1;
            public const int FXFA_SAVEAS_XDP = 2;

            // Additional Actions of document, JavaScript platform - required for XFA support
            public const int FPDFDOC_AACTION_WC = 0x10; // Before closing document
            public const int FPDFDOC_AACTION_WS = 0x11; // Before saving document.
            public const int FPDFDOC_AACTION_DS = 0x12; // After saving document.
            public const int FPDFDOC_AACTION_WP = 0x13; // Before printing document.
            public const int FPDFDOC_AACTION_DP = 0x14; // After printing document.

            // Additional Actions of page object, JavaScript platform - required for XFA support
            public const int FPDFPAGE_AACTION_OPEN = 0; // The open action
            public const int FPDFPAGE_AACTION_CLOSE = 1; // The close action

            // Form field types.
            public const int FPDF_FORMFIELD_UNKNOWN = 0; // Unknown.
            public const int FPDF_FORMFIELD_PUSHBUTTON = 1; // push button type.
            public const int FPDF_FORMFIELD_CHECKBOX = 2; // CheckBox type.
            public const int FPDF_FORMFIELD_RADIOBUTTON = 3; // RadioButton type.
            public const int FPDF_FORMFIELD_COMBOBOX = 4; // ComboBox type with editable text box.
            public const int FPDF_FORMFIELD_LISTBOX = 5; // ListBox type with selection options.
            public const int FPDF_FORMFIELD_TEXTFIELD = 6; // Text field.
            public const int FPDF_FORMFIELD_SIGNATURE = 7; // Signature field.

            // Additional XFA based form field types
            public const int FPDF_FORMFIELD_XFA = 8; // The boundary for the XFA form field types.
            public const int FPDF_FORMFIELD_XFA_CHECKBOX = 9; // An XFA check box form field.
            public const int FPDF_FORMFIELD_XFA_COMBOBOX = 10; // An XFA combo box form field.
            public const int FPDF_FORMFIELD_XFA_IMAGEFIELD = 11; // An XFA image field form field.
            public const int FPDF_FORMFIELD_XFA_LISTBOX = 12; // An XFA list box form field.
            public const int FPDF_FORMFIELD_XFA_PUSHBUTTON = 13; // An XFA push button form field.
            public const int FPDF_FORMFIELD_XFA_SIGNATURE = 14; // An XFA signature form field.
            public const int FPDF_FORMFIELD_XFA_TEXTFIELD = 15; // An XFA text form field.

            // pdfiumlib render return result.
            public const int FPDF_RENDER_READY = 0;
            public const int FPDF_RENDER_TOBECONTINUED = 1;
            public const int FPDF_RENDER_DONE = 2;
            public const int FPDF_RENDER_FAILED = 3;

            // Flags for custom document save function.
            public const int FPDF_INCREMENTAL = 1; // Append changes as a new icremental generation.
            public const int FPDF_NO_INCREMENTAL = 2; // Write out complete document with no reference to the original.
                                                      // Linearization will be lost.
            public const int FPDF_REMOVE_SECURITY = 3; // Similar to FPDF_NO_INCREMENTAL but also removes document
                                                       // security if present.

            // Font pitch and family flags.
            public const int FXFONT_ANSI_CHARSET = 0;
            public const int FXFONT_DEFAULT_CHARSET = 1;
            public const int FXFONT_SYMBOL_CHARSET = 2;
            public const int FXFONT_SHIFTJIS_CHARSET = 128;
            public const int FXFONT_HANGEUL_CHARSET = 129;
            public const int FXFONT_GB2312_CHARSET = 134;
            public const int FXFONT_CHINESEBIG5_CHARSET = 136;
            public const int FXFONT_GREEK_CHARSET = 161;
            public const int FXFONT_VIETNAMESE_CHARSET = 163;
            public const int FXFONT_HEBREW_CHARSET = 177;
            public const int FXFONT_ARABIC_CHARSET = 178;
            public const int FXFONT_CYRILLIC_CHARSET = 204;
            public const int FXFONT_THAI_CHARSET = 222;
            public const int FXFONT_EASTERNEUROPEAN_CHARSET = 238;
            /// <summary>
            /// These pitch and family bits share a value range with the charset numbers above, so
            /// keep them in separate arguments.
            /// </summary>
            public const int FXFONT_FF_FIXEDPITCH = 1 << 0;
            public const int FXFONT_FF_ROMAN = 1 << 4;
            public const int FXFONT_FF_SCRIPT = 1 << 6;
            public const int FXFONT_FW_NORMAL = 400;
            public const int FXFONT_FW_BOLD = 700;

            // Text search flags.
            public const int FPDF_MATCHCASE = 1 << 0; // If not set, it will not match case by default.
            public const int FPDF_MATCHWHOLEWORD = 1 << 1; // If not set, it will not match the whole word by default.
            public const int FPDF_CONSECUTIVE = 1 << 2; // If not set, it will skip past the current match to look for the
                                                        // next match.

            public static float MmToUnits(float mm)
            {
                // One inch is 25.4 mm and 72 units, so the ratio is 720/254. For example, 25.4 mm
                // gives 72 units and 210 mm gives about 595.28 units. The multiplication happens
                // before the division.
                return 720.0f * mm / 254.0f;
            }

            public static double MmToUnits(double mm)
            {
                // This is the double overload and uses the same ratio. For example, 297 mm gives
                // about 841.89 units.
                return 720.0 * mm / 254.0;
            }

            public static float UnitsToMm(float units)
            {
                // This is the inverse of MmToUnits. For example, 72 units gives 25.4 mm.
                return 254.0f * units / 720.0f;
            }

            public static double UnitsToMm(double units)
            {
                // This is the double overload of the inverse conversion. For example, 595.28 units
                // gives about 210 mm.
                return 254.0 * units / 720.0;
            }

            public static uint FPDF_ARGB(uint a, uint r, uint g, uint b)
            {
                // Each component is shifted into place and masked to 8 bits, so only the low byte
                // of each argument is used. For example, a=0xFF, r=0x12, g=0x34, b=0x56 gives
                // 0xFF123456. A component of 0x1FF only contributes 0xFF.
                return ((b & 0xff) | (g << 8 & 0xff00) | (r << 16 & 0xff0000)) | (a << 24 & 0xff000000);
            }

            public static uint FPDF_GetBValue(uint argb)
            {
                // The byte cast keeps only the lowest 8 bits, which hold blue. For example,
                // 0xFF123456 gives 0x56.
                return (byte)argb;
            }

            public static uint FPDF_GetGValue(uint argb)
            {
                // Shifting right by 8 brings green into the low byte. For example, 0xFF123456
                // gives 0x34.
                return (byte)(argb >> 8);
            }

            public static uint FPDF_GetRValue(uint argb)
            {
                // Shifting right by 16 brings red into the low byte. For example, 0xFF123456 gives
                // 0x12.
                return (byte)(argb >> 16);
            }

            public static uint FPDF_GetAValue(uint argb)
            {
                // Shifting right by 24 brings alpha into the low byte. For example, 0xFF123456
                // gives 0xFF.
                return (byte)(argb >> 24);
            }

            /// <summary>
            /// Transformation matrix - (a, b, c, d, e, f)
            /// </summary>
            public struct FS_MATRIX
            {
                /// <summary>
                /// Empty is all zeros, so every term including the scale terms a and d is zero.
                /// This is not the identity matrix.
                /// </summary>
                public static readonly FS_MATRIX Empty = new();
                /// <summary>
                /// This struct is marshalled to native memory field by field, so the order a to f
                /// must stay as declared.
                /// </summary>
                public float a;
                public float b;
                public float c;
                public float d;
                public float e;
                public float f;

                public override bool Equals(object obj)
                {
                    if (obj is not FS_MATRIX other)
                    {
                        return base.Equals(obj);
                    }

                    // The comparison is exact per field, with no FLOAT_TOLERANCE.
                    return other.a.Equals(a) &&
                           other.b.Equals(b) &&
                           other.c.Equals(c) &&
                           other.d.Equals(d) &&
                           other.e.Equals(e) &&
                           other.f.Equals(f);
                }

                public override int GetHashCode()
                {
                    // The hash combines all six fields through a value tuple.
                    return (a, b, c, d, e, f).GetHashCode();
                }

                public override string ToString()
                {
                    return $"[{a}, {b}, {c}, {d}, {e}, {f}]";
                }
            }

            public struct FS_RECTF
            {
                /// <summary>
                /// Empty is the zero rectangle at the origin. IsEmpty is true for it, and Intersect
                /// returns it when there is no overlap.
                /// </summary>
                public static readonly FS_RECTF Empty = new();
                /// <summary>
                /// The fields are declared left, top, right, bottom, and this order defines the
                /// marshalled layout. The constructor instead takes left, bottom, right, top.
                /// </summary>
                public float left;
                public float top;
                public float right;
                public float bottom;

                /// <summary>
                /// The height is negative when top is below bottom, and the same holds for width,
                /// which can be negative. For example, top=0 and bottom=10 gives a height of -10.
                /// </summary>
                public float height => top - bottom;

                public float width => right - left;

                public FS_RECTF(float left, float bottom, float right, float top)
                {
                    this.left = left;
                    this.bottom = bottom;
                    this.right = right;
                    this.top = top;
                }

                /// <summary>
                /// The parameterless constructor chains to the four-value constructor with zeros,
                /// so every field is explicitly zero.
                /// </summary>
                public FS_RECTF() : this(0, 0, 0, 0)
                {
                }

                public override bool Equals(object obj)
                {
                    if (obj is not FS_RECTF other)
                    {
                        return false;
                    }

                    // Each edge must match within FLOAT_TOLERANCE for the rectangles to be equal.
                    return MathF.Abs(left - other.left) < FLOAT_TOLERANCE &&
                           MathF.Abs(bottom - other.bottom) < FLOAT_TOLERANCE &&
                           MathF.Abs(right - other.right) < FLOAT_TOLERANCE &&
                           MathF.Abs(top - other.top) < FLOAT_TOLERANCE;
                }

                public override int GetHashCode()
                {
                    // The hash uses the exact field values.
                    return (left, bottom, right, top).GetHashCode();
                }

                /// <summary>
                /// Find the intersection of two rectangles
                /// </summary>
                /// <param name="other">The other rectangle to intersect with</param>
                /// <returns>The intersection rectangle or Empty if no intersection</returns>
                public FS_RECTF Intersect(FS_RECTF other)
                {
                    // Normalize both rectangles to ensure proper left/right, bottom/top values
                    FS_RECTF a = Normalize();
                    // Both inputs are normalized first, so inverted rectangles intersect by the
                    // area they cover. For example, (10,10,0,0) is treated as (0,0,10,10).
                    FS_RECTF b = other.Normalize();

                    // Calculate intersection coordinates
                    float left = MathF.Max(a.left, b.left);
                    // For example, (0,0,10,10) and (5,5,20,20) give left=5, bottom=5, right=10,
                    // top=10.
                    float bottom = MathF.Max(a.bottom, b.bottom);
                    float right = MathF.Min(a.right, b.right);
                    float top = MathF.Min(a.top, b.top);

                    // Check if rectangles don't intersect
                    if (left > right || bottom > top) return Empty;

                    return new FS_RECTF(left, bottom, right, top);
                }

                /// <summary>
                /// Check if this rectangle intersects with another
                /// </summary>
                /// <param name="other">The other rectangle to check against</param>
                /// <returns>True if rectangles intersect, false otherwise</returns>
                public bool IntersectsWith(FS_RECTF other)
                {
                    // A rectangle with near-zero width or height never intersects anything here,
                    // even if it lies inside the other rectangle.
                    if (IsEmpty() || other.IsEmpty())
                    {
                        return false;
                    }

                    // The rectangles are not normalized in this method, and the comparisons are
                    // strict, so sharing only an edge does not count as intersecting.
                    return other.left < this.left + width &&
                           this.left < other.left + other.width &&
                           other.bottom < this.bottom + height &&
                           this.bottom < other.bottom + other.height;
                }

                /// <summary>
                /// Check if the rectangle is empty (has zero width or height)
                /// </summary>
                /// <returns>True if empty, false otherwise</returns>
                public bool IsEmpty()
                {
                    // Absolute values are used, so an inverted rectangle with a non-zero size is
                    // not considered empty.
                    return MathF.Abs(width) < FLOAT_TOLERANCE || MathF.Abs(height) < FLOAT_TOLERANCE;
                }

                /// <summary>
                /// Normalize the rectangle so that Left &lt;= Right and Bottom &lt;= Top
                /// </summary>
                /// <returns>A normalized rectangle</returns>
                public FS_RECTF Normalize()
                {
                    // A swap is needed if either axis is inverted, and each axis is then fixed
                    // independently.
                    bool needsSwap = left > right || bottom > top;
                    if (!needsSwap)
                    {
                        // Since this is a struct, the returned value is a copy, and the original
                        // is never modified.
                        return this; // Already normalized
                    }

                    // Only the inverted axis is swapped. For example, (10,0,0,5) becomes
                    // (0,0,10,5).
                    float newLeft = left > right ? right : left;
                    float newRight = left > right ? left : right;
                    float newBottom = bottom > top ? top : bottom;
                    float newTop = bottom > top ? bottom : top;

                    return new FS_RECTF(newLeft, newBottom, newRight, newTop);
                }

                /// <summary>
                /// Find the union of two rectangles (smallest rectangle containing both)
                /// </summary>
                /// <param name="other">The other rectangle to union with</param>
                /// <returns>The union rectangle</returns>
                public FS_RECTF Union(FS_RECTF other)
                {
                    // Both inputs are normalized so that the minimum and maximum edges are
                    // correct. An Empty argument still counts as the point at the origin, so it
                    // stretches the union to include (0,0).
                    FS_RECTF a = Normalize();
                    FS_RECTF b = other.Normalize();

                    // For example, (0,0,10,10) and (5,5,20,20) give (0,0,20,20).
                    return new FS_RECTF(
                        MathF.Min(a.left, b.left),
                        MathF.Min(a.bottom, b.bottom),
                        MathF.Max(a.right, b.right),
                        MathF.Max(a.top, b.top)
                    );
                }
            };


            public struct FS_SIZEF
            {
                /// <summary>
                /// Empty is a size of zero width and zero height.
                /// </summary>
                public static readonly FS_SIZEF Empty = new();
                public float width;
                public float height;

                public FS_SIZEF(float width, float height)
                {
                    this.width = width;
                    this.height = height;
                }

                public FS_SIZEF() : this(0, 0)
                {
                }

                public override bool Equals(object obj)
                {
                    if (obj is not FS_SIZEF other)
                    {
                        return false;
                    }

                    // The sizes are equal if both dimensions match within FLOAT_TOLERANCE.
                    // Negative sizes are compared as they are, not by absolute value.
                    return MathF.Abs(width - other.width) < FLOAT_TOLERANCE &&
                           MathF.Abs(height - other.height) < FLOAT_TOLERANCE;
                }

                public override int GetHashCode()
                {
                    return (width, height).GetHashCode();
                }
            };


            public struct FS_POINTF
            {
                /// <summary>
                /// Empty is the origin point (0,0).
                /// </summary>
                public static readonly FS_POINTF Empty = new();
                public float x;
                public float y;

                public FS_POINTF(float x, float y)
                {
                    this.x = x;
                    this.y = y;
                }

                public FS_POINTF() : this(0, 0)
                {
                }

                public override bool Equals(object obj)
                {
                    if (obj is not FS_POINTF other)
                    {
                        return false;
                    }

                    // The points are equal if both coordinates match within FLOAT_TOLERANCE.
                    return MathF.Abs(x - other.x) < FLOAT_TOLERANCE &&
                           MathF.Abs(y - other.y) < FLOAT_TOLERANCE;
                }

                public override int GetHashCode()
                {
                    return (x, y).GetHashCode();
                }
            };


            /// <summary>
            /// Quadrilateral points.
            /// </summary>
            public partial struct FS_QUADPOINTSF
            {
                /// <summary>
                ///  x coordinate of the first point.
                /// </summary>
                public float x1;

                /// <summary>
                ///  y coordinate of the first point.
                /// </summary>
                public float y1;

                /// <summary>
                ///  x coordinate of the second point.
                /// </summary>
                public float x2;

                /// <summary>
                ///  y coordinate of the second point.
                /// </summary>
                public float y2;

                /// <summary>
                ///  x coordinate of the third point.
                /// </summary>
                public float x3;

                /// <summary>
                ///  y coordinate of the third point.
                /// </summary>
                public float y3;

                /// <summary>
                ///  x coordinate of the fourth point.
                /// </summary>
                public float x4;

                /// <summary>
                ///  y coordinate of the fourth point.
                /// </summary>
                public float y4;

                /// <summary>
                /// The points are stored in argument order, first to fourth, and this order is also
                /// the field layout.
                /// </summary>
                public FS_QUADPOINTSF(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
                {
                    this.x1 = x1;
                    this.y1 = y1;
                    this.x2 = x2;
                    this.y2 = y2;
                    this.x3 = x3;
                    this.y3 = y3;
                    this.x4 = x4;
                    this.y4 = y4;
                }

                /// <summary>
                /// The parameterless constructor chains to the main constructor so that all eight
                /// coordinates start at zero.
                /// </summary>
                public FS_QUADPOINTSF() : this(0, 0, 0, 0, 0, 0, 0, 0)
                {
                }
            };
        }
    }
}
