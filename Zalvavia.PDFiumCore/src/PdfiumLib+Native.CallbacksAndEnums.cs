/*
 * Declares the managed shapes the native engine exchanges with callers: enums whose values must
 * match the engine's integer constants, callback delegates, and the structs that carry those
 * callbacks. It also holds two private helpers that bind the arguments of one buffer-filling
 * native call so it can be run with just a buffer pointer and length. Each delegate is marked
 * Cdecl, so the marshaller builds function pointers with that calling convention. A delegate
 * handed to native code as a function pointer must stay referenced on the managed side for as long
 * as the engine may call it, or the garbage collector can free it.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalvavia.PDFiumCore
{
    public partial class PdfiumLib
    {
        public static partial class Native
        {
            // Nested Types
            public enum FPDF_TEXT_RENDERMODE : int
            {
                /// <summary>
                /// Values cross to and from native code as plain ints, so each number must stay as
                /// it is. -1 is the unknown case, and CLIP and LAST share 7, so converting 7 back
                /// to a name may give either.
                /// </summary>
                FPDF_TEXTRENDERMODE_UNKNOWN = -1,
                FPDF_TEXTRENDERMODE_FILL = 0,
                FPDF_TEXTRENDERMODE_STROKE = 1,
                FPDF_TEXTRENDERMODE_FILL_STROKE = 2,
                FPDF_TEXTRENDERMODE_INVISIBLE = 3,
                FPDF_TEXTRENDERMODE_FILL_CLIP = 4,
                FPDF_TEXTRENDERMODE_STROKE_CLIP = 5,
                FPDF_TEXTRENDERMODE_FILL_STROKE_CLIP = 6,
                FPDF_TEXTRENDERMODE_CLIP = 7,
                FPDF_TEXTRENDERMODE_LAST = 7,
            }

            /// <summary>
            /// IntPtr parameters keep pointer width, which follows the process bitness; changing
            /// them to int would alter the native signature in a 64-bit process.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate FPDF_DUPLEXTYPE FPDF_VIEWERREF_GetDuplex(IntPtr document);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate IntPtr FPDF_VIEWERREF_GetName(IntPtr document, IntPtr key, IntPtr buffer, IntPtr length);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_VIEWERREF_GetNumCopies(IntPtr document);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate IntPtr FPDF_VIEWERREF_GetPrintPageRange(IntPtr document);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate IntPtr FPDF_VIEWERREF_GetPrintPageRangeCount(IntPtr pagerange);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate int FPDF_VIEWERREF_GetPrintPageRangeElement(IntPtr pagerange, IntPtr index);
            /// <summary>
            /// A bool return from a marshaled delegate uses the default 4-byte Win32 BOOL mapping
            /// unless a MarshalAs says otherwise, and none is given here.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FPDF_VIEWERREF_GetPrintScaling(IntPtr document);
            /// <summary>
            /// Takes another delegate as its argument, so the inner LocalTimeFunc is itself
            /// marshaled as a function pointer and must be kept alive too.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FSDK_SetLocaltimeFunction(LocalTimeFunc func);
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void FSDK_SetTimeFunction(TimeFunc func);
            /// <summary>
            /// UNSUPPORT_INFO goes by ref, so the native side receives a pointer to the struct
            /// rather than its fields by value.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate bool FSDK_SetUnSpObjProcessHandler(ref UNSUPPORT_INFO unsp_info);

            /// <summary>
            /// Each value is a distinct power of two, so several can be combined with bitwise OR
            /// and tested with a mask. For example, Shift plus LeftButtonDown is 1 | 64 = 65.
            /// </summary>
            [Flags]
            public enum FWL_EVENTFLAG : int
            {
                FWL_EVENTFLAG_ShiftKey = 1,
                FWL_EVENTFLAG_ControlKey = 2,
                FWL_EVENTFLAG_AltKey = 4,
                FWL_EVENTFLAG_MetaKey = 8,
                FWL_EVENTFLAG_KeyPad = 16,
                FWL_EVENTFLAG_AutoRepeat = 32,
                FWL_EVENTFLAG_LeftButtonDown = 64,
                FWL_EVENTFLAG_MiddleButtonDown = 128,
                FWL_EVENTFLAG_RightButtonDown = 256,
            }

            /// <summary>
            /// Several names share a value (Kana and Hangul are 21, Hanja and Kanji 25, LWin and
            /// Command 91), so Enum.ToString on such a value returns only one of them. The numbers
            /// are not contiguous, so code must not assume every int in the range names a key.
            /// Unknown is 0 even though it is listed last.
            /// </summary>
            public enum FWL_VKEYCODE : int
            {
                FWL_VKEY_Back = 8,
                FWL_VKEY_Tab = 9,
                FWL_VKEY_NewLine = 10,
                FWL_VKEY_Clear = 12,
                FWL_VKEY_Return = 13,
                FWL_VKEY_Shift = 16,
                FWL_VKEY_Control = 17,
                FWL_VKEY_Menu = 18,
                FWL_VKEY_Pause = 19,
                FWL_VKEY_Capital = 20,
                FWL_VKEY_Kana = 21,
                FWL_VKEY_Hangul = 21,
                FWL_VKEY_Junja = 23,
                FWL_VKEY_Final = 24,
                FWL_VKEY_Hanja = 25,
                FWL_VKEY_Kanji = 25,
                FWL_VKEY_Escape = 27,
                FWL_VKEY_Convert = 28,
                FWL_VKEY_NonConvert = 29,
                FWL_VKEY_Accept = 30,
                FWL_VKEY_ModeChange = 31,
                FWL_VKEY_Space = 32,
                FWL_VKEY_Prior = 33,
                FWL_VKEY_Next = 34,
                FWL_VKEY_End = 35,
                FWL_VKEY_Home = 36,
                FWL_VKEY_Left = 37,
                FWL_VKEY_Up = 38,
                FWL_VKEY_Right = 39,
                FWL_VKEY_Down = 40,
                FWL_VKEY_Select = 41,
                FWL_VKEY_Print = 42,
                FWL_VKEY_Execute = 43,
                FWL_VKEY_Snapshot = 44,
                FWL_VKEY_Insert = 45,
                FWL_VKEY_Delete = 46,
                FWL_VKEY_Help = 47,
                FWL_VKEY_0 = 48,
                FWL_VKEY_1 = 49,
                FWL_VKEY_2 = 50,
                FWL_VKEY_3 = 51,
                FWL_VKEY_4 = 52,
                FWL_VKEY_5 = 53,
                FWL_VKEY_6 = 54,
                FWL_VKEY_7 = 55,
                FWL_VKEY_8 = 56,
                FWL_VKEY_9 = 57,
                FWL_VKEY_A = 65,
                FWL_VKEY_B = 66,
                FWL_VKEY_C = 67,
                FWL_VKEY_D = 68,
                FWL_VKEY_E = 69,
                FWL_VKEY_F = 70,
                FWL_VKEY_G = 71,
                FWL_VKEY_H = 72,
                FWL_VKEY_I = 73,
                FWL_VKEY_J = 74,
                FWL_VKEY_K = 75,
                FWL_VKEY_L = 76,
                FWL_VKEY_M = 77,
                FWL_VKEY_N = 78,
                FWL_VKEY_O = 79,
                FWL_VKEY_P = 80,
                FWL_VKEY_Q = 81,
                FWL_VKEY_R = 82,
                FWL_VKEY_S = 83,
                FWL_VKEY_T = 84,
                FWL_VKEY_U = 85,
                FWL_VKEY_V = 86,
                FWL_VKEY_W = 87,
                FWL_VKEY_X = 88,
                FWL_VKEY_Y = 89,
                FWL_VKEY_Z = 90,
                FWL_VKEY_LWin = 91,
                FWL_VKEY_Command = 91,
                FWL_VKEY_RWin = 92,
                FWL_VKEY_Apps = 93,
                FWL_VKEY_Sleep = 95,
                FWL_VKEY_NumPad0 = 96,
                FWL_VKEY_NumPad1 = 97,
                FWL_VKEY_NumPad2 = 98,
                FWL_VKEY_NumPad3 = 99,
                FWL_VKEY_NumPad4 = 100,
                FWL_VKEY_NumPad5 = 101,
                FWL_VKEY_NumPad6 = 102,
                FWL_VKEY_NumPad7 = 103,
                FWL_VKEY_NumPad8 = 104,
                FWL_VKEY_NumPad9 = 105,
                FWL_VKEY_Multiply = 106,
                FWL_VKEY_Add = 107,
                FWL_VKEY_Separator = 108,
                FWL_VKEY_Subtract = 109,
                FWL_VKEY_Decimal = 110,
                FWL_VKEY_Divide = 111,
                FWL_VKEY_F1 = 112,
                FWL_VKEY_F2 = 113,
                FWL_VKEY_F3 = 114,
                FWL_VKEY_F4 = 115,
                FWL_VKEY_F5 = 116,
                FWL_VKEY_F6 = 117,
                FWL_VKEY_F7 = 118,
                FWL_VKEY_F8 = 119,
                FWL_VKEY_F9 = 120,
                FWL_VKEY_F10 = 121,
                FWL_VKEY_F11 = 122,
                FWL_VKEY_F12 = 123,
                FWL_VKEY_F13 = 124,
                FWL_VKEY_F14 = 125,
                FWL_VKEY_F15 = 126,
                FWL_VKEY_F16 = 127,
                FWL_VKEY_F17 = 128,
                FWL_VKEY_F18 = 129,
                FWL_VKEY_F19 = 130,
                FWL_VKEY_F20 = 131,
                FWL_VKEY_F21 = 132,
                FWL_VKEY_F22 = 133,
                FWL_VKEY_F23 = 134,
                FWL_VKEY_F24 = 135,
                FWL_VKEY_NunLock = 144,
                FWL_VKEY_Scroll = 145,
                FWL_VKEY_LShift = 160,
                FWL_VKEY_RShift = 161,
                FWL_VKEY_LControl = 162,
                FWL_VKEY_RControl = 163,
                FWL_VKEY_LMenu = 164,
                FWL_VKEY_RMenu = 165,
                FWL_VKEY_BROWSER_Back = 166,
                FWL_VKEY_BROWSER_Forward = 167,
                FWL_VKEY_BROWSER_Refresh = 168,
                FWL_VKEY_BROWSER_Stop = 169,
                FWL_VKEY_BROWSER_Search = 170,
                FWL_VKEY_BROWSER_Favorites = 171,
                FWL_VKEY_BROWSER_Home = 172,
                FWL_VKEY_VOLUME_Mute = 173,
                FWL_VKEY_VOLUME_Down = 174,
                FWL_VKEY_VOLUME_Up = 175,
                FWL_VKEY_MEDIA_NEXT_Track = 176,
                FWL_VKEY_MEDIA_PREV_Track = 177,
                FWL_VKEY_MEDIA_Stop = 178,
                FWL_VKEY_MEDIA_PLAY_Pause = 179,
                FWL_VKEY_MEDIA_LAUNCH_Mail = 180,
                FWL_VKEY_MEDIA_LAUNCH_MEDIA_Select = 181,
                FWL_VKEY_MEDIA_LAUNCH_APP1 = 182,
                FWL_VKEY_MEDIA_LAUNCH_APP2 = 183,
                FWL_VKEY_OEM_1 = 186,
                FWL_VKEY_OEM_Plus = 187,
                FWL_VKEY_OEM_Comma = 188,
                FWL_VKEY_OEM_Minus = 189,
                FWL_VKEY_OEM_Period = 190,
                FWL_VKEY_OEM_2 = 191,
                FWL_VKEY_OEM_3 = 192,
                FWL_VKEY_OEM_4 = 219,
                FWL_VKEY_OEM_5 = 220,
                FWL_VKEY_OEM_6 = 221,
                FWL_VKEY_OEM_7 = 222,
                FWL_VKEY_OEM_8 = 223,
                FWL_VKEY_OEM_102 = 226,
                FWL_VKEY_ProcessKey = 229,
                FWL_VKEY_Packet = 231,
                FWL_VKEY_Attn = 246,
                FWL_VKEY_Crsel = 247,
                FWL_VKEY_Exsel = 248,
                FWL_VKEY_Ereof = 249,
                FWL_VKEY_Play = 250,
                FWL_VKEY_Zoom = 251,
                FWL_VKEY_NoName = 252,
                FWL_VKEY_PA1 = 253,
                FWL_VKEY_OEM_Clear = 254,
                FWL_VKEY_Unknown = 0,
            }

            /// <summary>
            /// Structs here use the C# default sequential layout, so field order is the native
            /// layout. The version field comes first and delegate fields are marshaled as function
            /// pointers, so reordering or inserting fields would misalign the native view.
            /// </summary>
            public struct FX_DOWNLOADHINTS
            {
                public int version;
                public AddSegment m_AddSegment;

                /// <summary>
                /// pThis is the struct the engine called through, passed by ref; offset and size
                /// keep pointer width.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void AddSegment(ref FX_DOWNLOADHINTS pThis, IntPtr offset, IntPtr size);
            }
            public struct FX_FILEAVAIL
            {
                public int version;
                public IsDataAvail m_IsDataAvail;

                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate bool IsDataAvail(ref FX_FILEAVAIL pThis, IntPtr offset, IntPtr size);
            }

            public struct IFSDK_PAUSE
            {
                public int version;
                public NeedToPauseNow m_NeedToPauseNow;
                /// <summary>
                /// user is an opaque pointer carried alongside the callback; nothing here reads it.
                /// </summary>
                public IntPtr user;

                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate bool NeedToPauseNow(ref IFSDK_PAUSE pThis);
            }
            public struct IPDF_JsPlatform
            {
                public int version;
                public app_alert m_app_alert;
                public app_beep m_app_beep;
                public app_response m_app_response;
                public doc_getFilePath m_doc_getFilePath;
                public doc_mail m_doc_mail;
                public doc_print m_doc_print;
                public doc_submitForm m_doc_submitForm;
                public doc_gotoPage m_doc_gotoPage;
                public field_browse m_field_browse;
                /// <summary>
                /// The last three fields are raw values with no marshaling, two pointers and an
                /// unsigned slot number, taken exactly as given.
                /// </summary>
                public IntPtr m_pFormfillinfo;
                public IntPtr m_isolate;
                public uint m_v8EmbedderSlot;

                /// <summary>
                /// Strings marked LPWStr cross the boundary as pointers to UTF-16 text. For a
                /// native-to-managed callback the marshaller builds a managed string from each one,
                /// and a null pointer arrives as null.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate int app_alert(ref IPDF_JsPlatform pThis, [MarshalAs(UnmanagedType.LPWStr)] string Msg, [MarshalAs(UnmanagedType.LPWStr)] string Title, int Type, int Icon);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void app_beep(ref IPDF_JsPlatform pThis, int nType);
                /// <summary>
                /// response is a raw buffer pointer paired with its length. No marshaling is
                /// declared for it, so any text placed there must be copied in by hand within that
                /// length.
                /// </summary>
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate int app_response(ref IPDF_JsPlatform pThis, [MarshalAs(UnmanagedType.LPWStr)] string Question, [MarshalAs(UnmanagedType.LPWStr)] string Title, [MarshalAs(UnmanagedType.LPWStr)] string Default, [MarshalAs(UnmanagedType.LPWStr)] string cLabel, bool bPassword, IntPtr response, int length);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate int doc_getFilePath(ref IPDF_JsPlatform pThis, IntPtr filePath, int length);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void doc_gotoPage(ref IPDF_JsPlatform pThis, int nPageNum);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void doc_mail(ref IPDF_JsPlatform pThis, IntPtr mailData, int length, bool bUI, [MarshalAs(UnmanagedType.LPWStr)] string To, [MarshalAs(UnmanagedType.LPWStr)] string Subject, [MarshalAs(UnmanagedType.LPWStr)] string CC, [MarshalAs(UnmanagedType.LPWStr)] string BCC, [MarshalAs(UnmanagedType.LPWStr)] string Msg);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void doc_print(ref IPDF_JsPlatform pThis, bool bUI, int nStart, int nEnd, bool bSilent, bool bShrinkToFit, bool bPrintAsImage, bool bReverse, bool bAnnotations);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void doc_submitForm(ref IPDF_JsPlatform pThis, IntPtr formData, int length, [MarshalAs(UnmanagedType.LPWStr)] string URL);
                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate int field_browse(ref IPDF_JsPlatform pThis, IntPtr filePath, int length);
            }

            /// <summary>
            /// Returns a raw pointer to a Tm, so the callback must hand back memory that stays
            /// valid after it returns, not the address of a local. time is passed by ref, as a
            /// pointer to an unsigned value.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public unsafe delegate Tm* LocalTimeFunc(ref uint time);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate uint TimeFunc();

            /// <summary>
            /// Receives only the integer id, so the handler must map that id to whatever timer
            /// state it keeps.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            public delegate void TimerCallback(int idEvent);

            /// <summary>
            /// Fields follow the order of C's struct tm, which the engine reads through
            /// LocalTimeFunc's pointer; reordering them would swap date parts. By that standard
            /// tm_mon counts from 0, so March is 2, and tm_year holds the year minus 1900.
            /// </summary>
            public struct Tm
            {
                public int tm_sec;
                public int tm_min;
                public int tm_hour;
                public int tm_mday;
                public int tm_mon;
                public int tm_year;
                public int tm_wday;
                public int tm_yday;
                public int tm_isdst;
            }

            public struct UNSUPPORT_INFO
            {
                public int version;
                public FSDK_UnSupport_Handler m_FSDK_UnSupport_Handler;

                [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
                public delegate void FSDK_UnSupport_Handler(ref UNSUPPORT_INFO pThis, int nType);
            }
        }
        /// <summary>
        /// Captures the arguments of one FPDFLink_GetURL call in fields so ReadUrl can run with
        /// only a buffer pointer and length. owner, link_page and link_index must be set before
        /// ReadUrl is called, since nothing here checks them and a null owner throws.
        /// </summary>
        private sealed class LinkUrlReader
        {
            public PdfiumLib owner;
            public IntPtr link_page;
            public int link_index;

            public LinkUrlReader()
            {
            }

            internal IntPtr ReadUrl(IntPtr data, IntPtr len)
            {
                // len is narrowed to int before the native call, so it must fit in that range. The
                // engine's result is doubled before being returned, so a result of 10 comes back
                // as 20.
                return 2 * owner._FPDFLink_GetURL.Invoke(link_page, link_index, data, (int)len);
            }
        }

        /// <summary>
        /// Binds owner, mark and index the same way for FPDFPageObjMark_GetParamKey; all three must
        /// be set before ReadParamKey runs.
        /// </summary>
        private sealed class MarkParamKeyReader
        {
            public PdfiumLib owner;
            public IntPtr mark;
            public uint index;

            public MarkParamKeyReader()
            {
            }

            /// <summary>
            /// outLength starts at the buffer length and is passed by ref so the engine can write back
            /// the length it produced. On failure the result is 0, never the partial value in outLength.
            /// </summary>
            internal IntPtr ReadParamKey(IntPtr data, IntPtr len)
            {
                IntPtr outLength = len;
                // index is converted from uint to a pointer-width IntPtr to match the native
                // signature.
                if (!owner._FPDFPageObjMark_GetParamKey.Invoke(mark, (IntPtr)index, data, len, ref outLength))
                {
                    return 0;
                }
                return outLength;
            }

        }
    }
}
