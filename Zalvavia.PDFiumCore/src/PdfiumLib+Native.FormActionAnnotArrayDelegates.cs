/*
 * Gives the native quad-point struct tolerance-based equality and a hash, and declares Cdecl
 * delegate types that mirror PDFium's form-fill, action, annotation and array entry points. The
 * delegates have no bodies. Each fixes a native signature so a function pointer can be called with
 * the right calling convention and the right marshaling for handles, strings, buffers and ref
 * outputs. Handles, counts and buffer lengths travel as IntPtr or int, and callers must convert
 * and check them. FS_QUADPOINTSF is also the struct passed by ref to the attachment-point
 * delegates below.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Zalvavia.PDFiumCore;

public partial class PdfiumLib
{
    public static partial class Native
    {
        public partial struct FS_QUADPOINTSF
        {
            /// <summary>
            /// The default instance has every coordinate that Equals compares set to zero. Equals
            /// against it succeeds for any quad whose eight compared coordinates each lie within
            /// FLOAT_TOLERANCE of zero.
            /// </summary>
            public static readonly FS_QUADPOINTSF Empty = new FS_QUADPOINTSF();

            /// <summary>
            /// Compares the quads corner by corner with an absolute tolerance instead of exact
            /// float equality. For example, an x1 of 10.0 against an x1 that differs by less than
            /// FLOAT_TOLERANCE still matches, but any single coordinate off by the tolerance or
            /// more makes the whole result false.
            /// </summary>
            public override bool Equals(object obj)
            {
                // The pattern match rejects null and any object that is not a FS_QUADPOINTSF, so
                // both fall through to false.
                if (obj is FS_QUADPOINTSF quad)
                {
                    // The check uses strict less-than, so a difference exactly equal to
                    // FLOAT_TOLERANCE counts as unequal, and && stops at the first coordinate that
                    // differs. A NaN in either quad makes Math.Abs yield NaN, and NaN < tolerance
                    // is false, so a quad holding NaN equals nothing, not even itself.
                    return (Math.Abs(x1 - quad.x1) < FLOAT_TOLERANCE && 
                            Math.Abs(y1 - quad.y1) < FLOAT_TOLERANCE && 
                            Math.Abs(x2 - quad.x2) < FLOAT_TOLERANCE && 
                            Math.Abs(y2 - quad.y2) < FLOAT_TOLERANCE && 
                            Math.Abs(x3 - quad.x3) < FLOAT_TOLERANCE && 
                            Math.Abs(y3 - quad.y3) < FLOAT_TOLERANCE && 
                            Math.Abs(x4 - quad.x4) < FLOAT_TOLERANCE && 
                            Math.Abs(y4 - quad.y4) < FLOAT_TOLERANCE);
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Hashes the exact values of all eight coordinates through a ValueTuple, so every
                // corner and its position in the order x1, y1 through x4, y4 affect the result.
                return (x1, y1, x2, y2, x3, y3, x4, y4).GetHashCode();
            }
        }
        
        // Form Fill Functions
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_CanRedo(IntPtr hHandle, IntPtr page);
        /// <summary>
        /// By default a delegate's bool return is marshaled as a 4-byte Win32 BOOL, so any nonzero
        /// native result arrives as true; the same applies to every bool-returning delegate here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_CanUndo(IntPtr hHandle, IntPtr page);
        /// <summary>
        /// aaType is an int trigger code forwarded unchanged to native code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FORM_DoDocumentAAction(IntPtr hHandle, int aaType);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FORM_DoDocumentJSAction(IntPtr hHandle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FORM_DoDocumentOpenAction(IntPtr hHandle);
        /// <summary>
        /// Parameter order is page first, then the form handle, the reverse of most form delegates
        /// here. Swapping the arguments still compiles but passes the wrong pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FORM_DoPageAAction(IntPtr page, IntPtr hHandle, int aaType);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_ForceToKillFocus(IntPtr hHandle);
        /// <summary>
        /// page_index and annot go by ref, so native code writes the page index and annotation
        /// handle into the caller's own variables.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_GetFocusedAnnot(IntPtr handle, ref int page_index, ref IntPtr annot);
        /// <summary>
        /// buflen and the return value are pointer-sized integers. PDFium text getters of this
        /// shape return the length they need, so a first call with zero buflen can size the buffer
        /// for a second call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FORM_GetFocusedText(IntPtr hHandle, IntPtr page, IntPtr buffer, IntPtr buflen);
        /// <summary>
        /// Uses the same buffer and length contract as FORM_GetFocusedText.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FORM_GetSelectedText(IntPtr hHandle, IntPtr page, IntPtr buffer, IntPtr buflen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_IsIndexSelected(IntPtr hHandle, IntPtr page, int index);
        /// <summary>
        /// Takes page before handle, like FORM_DoPageAAction.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FORM_OnAfterLoadPage(IntPtr page, IntPtr hHandle);
        /// <summary>
        /// Same page-then-handle order as FORM_OnAfterLoadPage.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FORM_OnBeforeClosePage(IntPtr page, IntPtr hHandle);
        /// <summary>
        /// nChar and modifier are raw ints; the same modifier int appears in the key and mouse
        /// delegates below.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnChar(IntPtr hHandle, IntPtr page, int nChar, int modifier);
        /// <summary>
        /// page_x and page_y are doubles in page space, the same form the button and move delegates
        /// use.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnFocus(IntPtr hHandle, IntPtr page, int modifier, double page_x, double page_y);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnKeyDown(IntPtr hHandle, IntPtr page, int nKeyCode, int modifier);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnKeyUp(IntPtr hHandle, IntPtr page, int nKeyCode, int modifier);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnLButtonDoubleClick(IntPtr hHandle, IntPtr page, int modifier, double page_x, double page_y);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnLButtonDown(IntPtr hHandle, IntPtr page, int modifier, double page_x, double page_y);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnLButtonUp(IntPtr hHandle, IntPtr page, int modifier, double page_x, double page_y);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnMouseMove(IntPtr hHandle, IntPtr page, int modifier, double page_x, double page_y);
        /// <summary>
        /// Unlike the other mouse delegates, the position arrives as an FS_POINTF passed by ref,
        /// which sends its address, and the scroll amounts come as two separate int deltas.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnMouseWheel(IntPtr hHandle, IntPtr page, int modifier, ref FS_POINTF page_coord, int delta_x, int delta_y);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnRButtonDown(IntPtr hHandle, IntPtr page, int modifier, double page_x, double page_y);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_OnRButtonUp(IntPtr hHandle, IntPtr page, int modifier, double page_x, double page_y);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_Redo(IntPtr hHandle, IntPtr page);
        /// <summary>
        /// wsText is marshaled as a null-terminated UTF-16 (LPWStr) string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FORM_ReplaceAndKeepSelection(IntPtr hHandle, IntPtr page, [MarshalAs(UnmanagedType.LPWStr)] string wsText);
        /// <summary>
        /// Has the same signature and string marshaling as FORM_ReplaceAndKeepSelection.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate void FORM_ReplaceSelection(IntPtr hHandle, IntPtr page, [MarshalAs(UnmanagedType.LPWStr)] string wsText);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_SelectAllText(IntPtr hHandle, IntPtr page);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_SetFocusedAnnot(IntPtr handle, IntPtr annot);
        /// <summary>
        /// selected is a managed bool and is marshaled as a 4-byte BOOL by default.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_SetIndexSelected(IntPtr hHandle, IntPtr page, int index, bool selected);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FORM_Undo(IntPtr hHandle, IntPtr page);
        
        // Annotation Functions
        
        public enum FPDFANNOT_COLORTYPE
        {
            /// <summary>
            /// The enum crosses into native code as its underlying int, so these values must stay 0
            /// and 1. Renumbering them would ask native code for a different color.
            /// </summary>
            FPDFANNOT_COLORTYPE_Color = 0,
            FPDFANNOT_COLORTYPE_InteriorColor = 1
        };

        /// <summary>
        /// Needs the document as well as the action, and returns the destination handle as a raw
        /// IntPtr.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAction_GetDest(IntPtr document, IntPtr action);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAction_GetFilePath(IntPtr action, IntPtr buffer, IntPtr buflen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAction_GetJavaScript(IntPtr action, IntPtr buffer, IntPtr buflen);
        /// <summary>
        /// index is a plain int, while FPDFAction_GetSubActionCount below supplies the count it
        /// pairs with.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAction_GetSubAction(IntPtr action, int index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAction_GetSubActionCount(IntPtr action);
        /// <summary>
        /// The type code comes back as a pointer-sized IntPtr, so callers must narrow it
        /// themselves.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAction_GetType(IntPtr action);
        /// <summary>
        /// Needs the document handle too, unlike the file-path and JavaScript getters, and follows
        /// the same buffer and length convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAction_GetURIPath(IntPtr document, IntPtr action, IntPtr buffer, IntPtr buflen);
        /// <summary>
        /// name uses LPWStr marshaling, and the IntPtr result is the handle the native function
        /// returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_AddFileAttachment(IntPtr annot, [MarshalAs(UnmanagedType.LPWStr)] string name);
        /// <summary>
        /// points is a raw pointer to caller-owned point data, and point_count is pointer-sized.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_AddInkStroke(IntPtr annot, IntPtr points, IntPtr point_count);
        /// <summary>
        /// quad_points goes by ref, so the struct's address is passed and its field layout must
        /// match the native quad struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_AppendAttachmentPoints(IntPtr annot, ref FS_QUADPOINTSF quad_points);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_AppendObject(IntPtr annot, IntPtr obj);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_CountAttachmentPoints(IntPtr annot);
        /// <summary>
        /// appearanceMode is a raw int code, and the buffer and length follow the pointer-sized
        /// getter convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetAP(IntPtr annot, int appearanceMode, IntPtr buffer, IntPtr buflen);
        /// <summary>
        /// quad_index is pointer-sized, and native code fills the ref quad, which can then be
        /// compared to Empty through Equals.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetAttachmentPoints(IntPtr annot, IntPtr quad_index, ref FS_QUADPOINTSF quad_points);
        /// <summary>
        /// All three floats are ref outputs that native code writes into the caller's variables.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetBorder(IntPtr annot, ref float horizontal_radius, ref float vertical_radius, ref float border_width);
        /// <summary>
        /// The four channels come back through ref uints, and type selects the plain or interior
        /// color per FPDFANNOT_COLORTYPE.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetColor(IntPtr annot, FPDFANNOT_COLORTYPE type, ref uint R, ref uint G, ref uint B, ref uint A);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetDict(IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetFileAttachment(IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetFlags(IntPtr annot);
        /// <summary>
        /// subtypes is a raw pointer to caller-allocated memory, and count is pointer-sized;
        /// FPDFAnnot_GetFocusableSubtypesCount is the matching count query.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetFocusableSubtypes(IntPtr hHandle, IntPtr subtypes, IntPtr count);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetFocusableSubtypesCount(IntPtr hHandle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetFontColor(IntPtr hHandle, IntPtr annot, ref uint R, ref uint G, ref uint B);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetFontSize(IntPtr hHandle, IntPtr annot, ref float value);
        /// <summary>
        /// The parameter is named _event because event is a C# keyword.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetFormAdditionalActionJavaScript(IntPtr hHandle, IntPtr annot, int _event, IntPtr buffer, IntPtr buflen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetFormControlCount(IntPtr hHandle, IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetFormControlIndex(IntPtr hHandle, IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetFormFieldAlternateName(IntPtr hHandle, IntPtr annot, IntPtr buffer, IntPtr buflen);
        /// <summary>
        /// point goes by ref, and the IntPtr result is the handle native code returns for that
        /// position.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetFormFieldAtPoint(IntPtr hHandle, IntPtr page, ref FS_POINTF point);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetFormFieldExportValue(IntPtr hHandle, IntPtr annot, IntPtr buffer, IntPtr buflen);
        /// <summary>
        /// This parameter is named handle rather than hHandle, but it has the same type and
        /// position as the form handle in the neighbouring delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetFormFieldFlags(IntPtr handle, IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetFormFieldName(IntPtr hHandle, IntPtr annot, IntPtr buffer, IntPtr buflen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetFormFieldType(IntPtr hHandle, IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetFormFieldValue(IntPtr hHandle, IntPtr annot, IntPtr buffer, IntPtr buflen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetInkListCount(IntPtr annot);
        /// <summary>
        /// path_index and length are pointer-sized, and buffer receives the data for one ink path.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetInkListPath(IntPtr annot, IntPtr path_index, IntPtr buffer, IntPtr length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetLine(IntPtr annot, ref FS_POINTF start, ref FS_POINTF end);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetLink(IntPtr annot);
        /// <summary>
        /// key is a raw IntPtr here, so the caller must supply the key's native memory itself;
        /// FPDFAnnot_GetStringValue instead marshals its key from a C# string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetLinkedAnnot(IntPtr annot, IntPtr key);
        /// <summary>
        /// The float goes by ref and is written by native code, and key is a raw pointer as in
        /// FPDFAnnot_GetLinkedAnnot.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetNumberValue(IntPtr annot, IntPtr key, ref float value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetObject(IntPtr annot, int index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetObjectCount(IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetOptionCount(IntPtr hHandle, IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetOptionLabel(IntPtr hHandle, IntPtr annot, int index, IntPtr buffer, IntPtr buflen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_GetRect(IntPtr annot, ref FS_RECTF rect);
        /// <summary>
        /// key is marshaled as LPStr, a null-terminated ANSI string, while the value comes back in
        /// a raw buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetStringValue(IntPtr annot, [MarshalAs(UnmanagedType.LPStr)] string key, IntPtr buffer, IntPtr buflen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetSubtype(IntPtr annot);
        /// <summary>
        /// Takes a raw-pointer key, like FPDFAnnot_HasKey and FPDFAnnot_GetNumberValue.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFAnnot_GetValueType(IntPtr annot, IntPtr key);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFAnnot_GetVertices(IntPtr annot, IntPtr buffer, IntPtr length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_HasAttachmentPoints(IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_HasKey(IntPtr annot, IntPtr key);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_IsChecked(IntPtr hHandle, IntPtr annot);
        /// <summary>
        /// Takes only an int subtype and no annotation handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_IsObjectSupportedSubtype(int subtype);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_IsOptionSelected(IntPtr handle, IntPtr annot, int index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_IsSupportedSubtype(int subtype);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_RemoveInkList(IntPtr annot);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_RemoveObject(IntPtr annot, int index);
        /// <summary>
        /// value is a raw IntPtr, so the caller provides native memory for the appearance data, and
        /// IntPtr.Zero passes a null pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_SetAP(IntPtr annot, int appearanceMode, IntPtr value);
        /// <summary>
        /// Mirrors FPDFAnnot_GetAttachmentPoints, but here the ref quad is an input whose address
        /// is passed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_SetAttachmentPoints(IntPtr annot, IntPtr quad_index, ref FS_QUADPOINTSF quad_points);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_SetBorder(IntPtr annot, float horizontal_radius, float vertical_radius, float border_width);

        /// <summary>
        /// Here the channels go by value, the input counterpart of FPDFAnnot_GetColor's ref
        /// outputs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool FPDFAnnot_SetColor(
            IntPtr annot,
            FPDFANNOT_COLORTYPE type,
            uint R,
            uint G,
            uint B,
            uint A
        );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
        public delegate bool FPDFAnnot_SetFlags(IntPtr annot, int flags);
        
        /// <summary>
        /// Counterpart of FPDFAnnot_GetFocusableSubtypes: subtypes points to caller memory holding
        /// count entries.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
        public delegate bool FPDFAnnot_SetFocusableSubtypes(IntPtr hHandle, IntPtr subtypes, IntPtr count);
        /// <summary>
        /// Takes three channels and no alpha, unlike FPDFAnnot_SetColor.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
        public delegate bool FPDFAnnot_SetFontColor(IntPtr handle, IntPtr annot, uint R, uint G, uint B);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool FPDFAnnot_SetFormFieldFlags(IntPtr handle, IntPtr annot, int flags);
        /// <summary>
        /// rect goes by ref, so its address is passed even though it is an input.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_SetRect(IntPtr annot, ref FS_RECTF rect);
        /// <summary>
        /// key is a raw IntPtr but value is LPWStr, so the two strings in one call are marshaled
        /// differently.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_SetStringValue(IntPtr annot, IntPtr key, [MarshalAs(UnmanagedType.LPWStr)] string value);
        /// <summary>
        /// uri is a raw pointer whose native memory the caller provides.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_SetURI(IntPtr annot, IntPtr uri);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFAnnot_UpdateObject(IntPtr annot, IntPtr obj);
        
        // Array Functions
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_Clear(IntPtr arry);
        /// <summary>
        /// In the array delegates the index is a pointer-sized IntPtr, so integer positions must be
        /// wrapped before each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_DeleteAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// Returns the nested array's handle as IntPtr rather than a bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_GetArrayAt(IntPtr arry, IntPtr index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_GetBooleanAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// The size parameter is called length here and buflen in FPDFArray_GetStringAt, but both
        /// are pointer-sized.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_GetByteStringAt(IntPtr arry, IntPtr index, IntPtr buffer, IntPtr length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_GetDictAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// Returns the float directly, with no separate success flag.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate float FPDFArray_GetFloatAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// Returns the int directly, with no separate success flag.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFArray_GetIntegerAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// The element count comes back pointer-sized and bounds the index used by the At
        /// delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_GetSize(IntPtr arry);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_GetStreamAt(IntPtr arry, IntPtr index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_GetStringAt(IntPtr arry, IntPtr index, IntPtr buffer, IntPtr buflen);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_GetValueAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// Returns the element's type as an int code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int FPDFArray_GetValueTypeAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// Inserting a container returns the new container's handle instead of a bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_InsertArrayAt(IntPtr arry, IntPtr index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_InsertBooleanAt(IntPtr arry, IntPtr index, bool value);
        /// <summary>
        /// LPArray marshaling passes a pointer to the byte array's first element, and no length
        /// parameter goes with it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_InsertByteStringAt(IntPtr arry, IntPtr index, [MarshalAs(UnmanagedType.LPArray)] byte[] value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_InsertDictAt(IntPtr arry, IntPtr index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_InsertFloatAt(IntPtr arry, IntPtr index, float value);
        /// <summary>
        /// Takes the document handle along with the array and the value handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_InsertIndirectAt(IntPtr arry, IntPtr index, IntPtr document, IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_InsertIntegerAt(IntPtr arry, IntPtr index, int value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_InsertNullAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// value is marshaled as a null-terminated UTF-16 (LPWStr) string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_InsertStringAt(IntPtr arry, IntPtr index, [MarshalAs(UnmanagedType.LPWStr)] string value);
        /// <summary>
        /// Like the insert variants, a set that creates a container returns its handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_SetArrayAt(IntPtr arry, IntPtr index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_SetBooleanAt(IntPtr arry, IntPtr index, bool value);
        /// <summary>
        /// Same LPArray marshaling as FPDFArray_InsertByteStringAt, with no length passed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_SetByteStringAt(IntPtr arry, IntPtr index, [MarshalAs(UnmanagedType.LPArray)] byte[] value);
        /// <summary>
        /// Returns the handle of the dictionary created at index.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr FPDFArray_SetDictAt(IntPtr arry, IntPtr index);
        /// <summary>
        /// The float goes by value and the bool result reports success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate bool FPDFArray_SetFloatAt(IntPtr arry, IntPtr index, float value);

    }
}
