using System;
using System.Text;
using System.Threading;

namespace Zalvavia.PDFiumCore
{
    public partial class PdfiumLib
    {
        #region fpdf_javascript.h

        /// <summary>
        /// Get the destination within the |document| to which the link |action| refers.
        /// </summary>
        /// <param name="document">Handle to the document</param>
        /// <param name="action">Handle to the action.</param>
        /// <returns>Dest which could be NULL if there is no dest corresponding to the given action, or the document handle is invalid.</returns>
        public IntPtr FPDFAction_GetDest(IntPtr document, IntPtr action)
        {
            // Every wrapper follows the same pattern: the shared lock is taken only when thread
            // safety is on, and it is released in the finally block, so an exception from the
            // native call never leaves the lock held.
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFAction_GetDest(document, action);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Get the file path of a "Launch" |action|.
        /// </summary>
        /// <param name="action">Handle to the action.</param>
        /// <returns>Result as <see cref="String"/> encoded in UTF-8.</returns>
        public String FPDFAction_GetFilePath(IntPtr action)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The helper is given a callback that writes into a buffer of the given length; it
                // decodes the bytes as UTF-8, as the return description states.
                return GetUtf8String((data, len) => 
                {
                    return _FPDFAction_GetFilePath(action, data, len);
                });
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Get the uri path of a "URI" |action|.
        /// </summary>
        /// <param name="document">Handle to the document.</param>
        /// <param name="action">Handle to the action.</param>
        /// <returns>Result as <see cref="String"/> encoded in UTF-8.</returns>
        public String FPDFAction_GetURIPath(IntPtr document, IntPtr action)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return GetUtf8String((data, len) => 
                {
                    return _FPDFAction_GetURIPath(document, action, data, len);
                });
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Gets JavaScript associated with the <paramref name="action"/>
        /// </summary>
        /// <param name="action">Handle to the action.</param>
        /// <returns>The js source, or null</returns>
        public String FPDFAction_GetJavaScript(IntPtr action)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The plain string helper is used here, so decoding follows that helper rather
                // than UTF-8.
                return GetString((data, len) =>
                {
                    return _FPDFAction_GetJavaScript(action, data, len);
                });
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Get the number of sub-actions from the specified <paramref name="action"/>
        /// </summary>
        /// <param name="action">Handle to the action.</param>
        /// <returns>the number of sub-actions</returns>
        public int FPDFAction_GetSubActionCount(IntPtr action)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFAction_GetSubActionCount(action);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Get the sub-action specified by <paramref name="index"/>
        /// </summary>
        /// <param name="action">Handle to the action.</param>
        /// <param name="index">Index of the sub-actions</param>
        /// <returns>sub-action at the index, or <see cref="IntPtr.Zero"/>.</returns>
        public IntPtr FPDFAction_GetSubAction(IntPtr action, int index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFAction_GetSubAction(action, index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        #endregion
        
        #region fpdf_doc.h
        /// <summary>
        /// Get destination index for |dest|.
        /// </summary>
        /// <param name="document">Handle to the document.</param>
        /// <param name="dest">Handle to the destination.</param>
        /// <returns>The zero-based index of the destination, -1 if $dest is invalid.</returns>
        public int FPDFDest_GetDestPageIndex(IntPtr document, IntPtr dest)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDest_GetDestPageIndex(document, dest);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Create a new indirect null object.
        /// </summary>
        /// <param name="document">Handle to the document.</param>
        /// <returns>Returns new indirect null object.</returns>
        public IntPtr FPDF_NewIndirectNull(IntPtr document)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDF_NewIndirectNull(document);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Create a new indirect boolean object.
        /// </summary>
        /// <param name="document">Handle to the document.</param>
        /// <param name="value">Value of the boolean to set.</param>
        /// <returns>Returns new indirect boolean object.</returns>
        public IntPtr FPDF_NewIndirectBoolean(IntPtr document, bool value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDF_NewIndirectBoolean(document, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Create a new indirect number object (integer).
        /// </summary> 
        /// <param name="document">Handle to the document.</param>
        /// <param name="value">Value of the number to set.</param>
        /// <returns>Returns new indirect number object.</returns>
        public IntPtr FPDF_NewIndirectInteger(IntPtr document, int value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDF_NewIndirectInteger(document, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Create a new indirect number object (float).
        /// </summary> 
        /// <param name="document">Handle to the document.</param>
        /// <param name="value">Value of the number to set.</param>
        /// <returns>Returns new indirect number object.</returns>
        public IntPtr FPDF_NewIndirectFloat(IntPtr document, float value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDF_NewIndirectFloat(document, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Create a new indirect name object.
        /// </summary> 
        /// <param name="document">Handle to the document.</param>
        /// <param name="value">Value to use.</param>
        /// <returns>Returns new indirect name object.</returns>
        public IntPtr FPDF_NewIndirectName(IntPtr document, String value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The name is sent as UTF-8 bytes; a null value makes GetBytes throw before the
                // native call, and the lock is still released by the finally block.
                var data = Encoding.UTF8.GetBytes(value);
                return _FPDF_NewIndirectName(document, data);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Create a new indirect string object.
        /// </summary> 
        /// <param name="document">Handle to the document.</param>
        /// <param name="value">Value to use.</param>
        /// <returns>Returns new indirect string object.</returns>
        public IntPtr FPDF_NewIndirectString(IntPtr document, String value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // Unlike the name variant, the string goes to the native call as a managed string,
                // so its conversion depends on the marshalling of that declaration.
                return _FPDF_NewIndirectString(document, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Create a new indirect array object.
        /// </summary> 
        /// <param name="document">Handle to the document.</param>
        /// <returns>Returns new indirect array object.</returns>
        public IntPtr FPDF_NewIndirectArray(IntPtr document)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDF_NewIndirectArray(document);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Create a new indirect dict object.
        /// </summary> 
        /// <param name="document">Handle to the document.</param>
        /// <returns>Returns new indirect dict object.</returns>
        public IntPtr FPDF_NewIndirectDictionary(IntPtr document)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDF_NewIndirectDictionary(document);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Create a new indirect stream object.
        /// </summary> 
        /// <param name="document">Handle to the document.</param>
        /// <returns>Returns new indirect stream object.</returns>
        public IntPtr FPDF_NewIndirectStream(IntPtr document)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDF_NewIndirectStream(document);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the size of an array.
        /// </summary>
        /// <returns>The count of items in the array.</returns>
        public UInt32 FPDFArray_GetSize(IntPtr arry)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The native size is narrowed to 32 bits; counts above UInt32.MaxValue would wrap.
                return (UInt32)_FPDFArray_GetSize(arry);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the type of an object in an array.
        /// </summary>
        /// <param name="arry">Handle to an array</param>
        /// <param name="index">The index of the requested object.</param>
        /// <returns>
        /// 0 <see cref="FPDFObjectType.FPDF_OBJECT_UNKNOWN"/>
        /// 1 <see cref="FPDFObjectType.FPDF_OBJECT_BOOLEAN"/>
        /// 2 <see cref="FPDFObjectType.FPDF_OBJECT_NUMBER"/>
        /// 3 <see cref="FPDFObjectType.FPDF_OBJECT_STRING"/>
        /// 4 <see cref="FPDFObjectType.FPDF_OBJECT_NAME"/>
        /// 5 <see cref="FPDFObjectType.FPDF_OBJECT_DICTIONARY"/>
        /// 6 <see cref="FPDFObjectType.FPDF_OBJECT_ARRAY"/>
        /// 7 <see cref="FPDFObjectType.FPDF_OBJECT_STREAM"/>
        /// 8 <see cref="FPDFObjectType.FPDF_OBJECT_NULLOBJ"/>
        /// 9 <see cref="FPDFObjectType.FPDF_OBJECT_REFERENCE"/>
        /// -1 on error.
        /// </returns>
        public int FPDFArray_GetValueTypeAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // Indexes are widened from UInt32 to a pointer-sized value for the native call, so
                // any 32-bit index is passed without loss.
                return _FPDFArray_GetValueTypeAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return a value from an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The index to the entry in the dictionary.</param>
        /// <returns>Handle to the object if found otherwise null</returns>
        public IntPtr FPDFArray_GetValueAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_GetValueAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the StringValue of a name object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">Index into the array.</param>
        /// <returns>Result as <see cref="String"/> encoded in UTF-8 or null.</returns>
        public String FPDFArray_GetStringAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return GetString((data, len) =>
                {
                    return _FPDFArray_GetStringAt(arry, (IntPtr)index, data, len);
                });
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the string value of an string object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">Index into the array.</param>
        /// <returns>Result as <see cref="String"/> encoded in UTF-8 or null.</returns>
        public String FPDFArray_GetByteStringAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The byte-string helper is called with true, the same flag used by every
                // byte-string and key read in this file.
                return GetByteString((data, len) =>
                {
                    return _FPDFArray_GetByteStringAt(arry, (IntPtr)index, data, len);
                }, true);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of an boolean object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">Index into the array.</param>
        /// <returns>the Value as boolean.</returns>
        public bool FPDFArray_GetBooleanAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_GetBooleanAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of an integer object in an array.        
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">Index into the array.</param>
        /// <returns>the Value as int or 0</returns>
        public int FPDFArray_GetIntegerAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_GetIntegerAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of an float object in an array.
        /// </summary>
        /// <param name="arry">Handle to the dictionary.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <returns>the Value as float or 0.0</returns>
        public float FPDFArray_GetFloatAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_GetFloatAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of a dictionary object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The index to the entry in the array.</param>
        /// <returns>Handle to the object if found otherwise NULL.</returns>
        public IntPtr FPDFArray_GetDictAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_GetDictAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of an array object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The index to the entry in the array.</param>
        /// <returns>Handle to the object if found otherwise NULL.</returns>
        public IntPtr FPDFArray_GetArrayAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_GetArrayAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of a stream object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The index to the entry in the array.</param>
        /// <returns>Handle to the object if found otherwise NULL.</returns>
        public IntPtr FPDFArray_GetStreamAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_GetStreamAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts a new array element at the specified index in a PDF array object.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <returns>The handle to the newly generated array, or NULL on failure.</returns>
        public IntPtr FPDFArray_InsertArrayAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_InsertArrayAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts boolean element at position |index| of an array.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <param name="value">The bool value</param>
        /// <returns>True if successful, false if index out of bounds.</returns>
        public bool FPDFArray_InsertBooleanAt(IntPtr arry, UInt32 index, bool value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_InsertBooleanAt(arry, (IntPtr)index, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts string element at position <paramref name="index"/> of an array.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <param name="value">the string value encoded in UTF-8.</param>
        /// <returns>True if successful, false if index out of bounds.</returns>
        public bool FPDFArray_InsertByteStringAt(IntPtr arry, UInt32 index, String value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The value is turned into UTF-8 bytes before insertion; a null value throws here
                // before the array is touched.
                var data = Encoding.UTF8.GetBytes(value);
                return _FPDFArray_InsertByteStringAt(arry, (IntPtr)index, data);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts dictionary element at position <paramref name="index"/> of an array.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <returns>The handle to the newly generated dictionary, or NULL on failure.</returns>
        public IntPtr FPDFArray_InsertDictAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_InsertDictAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts float element at position <paramref name="index"/> of an array.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <param name="value">The float value</param>
        /// <returns>True if successful, false if index out of bounds.</returns>
        public bool FPDFArray_InsertFloatAt(IntPtr arry, UInt32 index, float value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_InsertFloatAt(arry, (IntPtr)index, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts integer element at position <paramref name="index"/> of an array.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <param name="value">The int value</param>
        /// <returns>True if successful, false if index out of bounds.</returns>
        public bool FPDFArray_InsertIntegerAt(IntPtr arry, UInt32 index, int value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_InsertIntegerAt(arry, (IntPtr)index, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts null element at position <paramref name="index"/> of an array.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <returns>True if successful, false if index out of bounds.</returns>
        public bool FPDFArray_InsertNullAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_InsertNullAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts string element at position <paramref name="index"/> of an array.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <param name="value">the string value.</param>
        /// <returns>True if successful, false if index out of bounds.</returns>
        public bool FPDFArray_InsertStringAt(IntPtr arry, UInt32 index, String value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_InsertStringAt(arry, (IntPtr)index, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Inserts a new indirect object at the specified index in a PDF array object.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <param name="document">Handle to document.</param>
        /// <param name="value">The indirect object Handle.</param>
        /// <returns>True is successful, false if index out of bounds.</returns>
        public bool FPDFArray_InsertIndirectAt(IntPtr arry, UInt32 index, IntPtr document, IntPtr value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The document handle is passed along with the object so the native side can link
                // the indirect object by reference within that document.
                return _FPDFArray_InsertIndirectAt(arry, (IntPtr)index, document, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an array object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <returns>Handle to the array object if successful, NULL otherwise.</returns>
        public IntPtr FPDFArray_SetArrayAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_SetArrayAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an boolean object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <param name="value">the new value</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFArray_SetBooleanAt(IntPtr arry, UInt32 index, bool value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_SetBooleanAt(arry, (IntPtr)index, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an string object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <param name="value">the new value encoded as UTF-8 string</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFArray_SetByteStringAt(IntPtr arry, UInt32 index, String value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The replacement value is encoded as UTF-8 bytes; a null value throws before the
                // array is changed.
                var data = Encoding.UTF8.GetBytes(value);
                return _FPDFArray_SetByteStringAt(arry, (IntPtr)index, data);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an dictionary object in an array.
        /// </summary>
        /// <param name="arry">Handle to the dictionary.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <returns>Handle to the dictionary object if successful, NULL otherwise.</returns>
        public IntPtr FPDFArray_SetDictAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_SetDictAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an float object in an array.
        /// </summary>
        /// <param name="arry">Handle to the dictionary.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <param name="value">the new value</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFArray_SetFloatAt(IntPtr arry, UInt32 index, float value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_SetFloatAt(arry, (IntPtr)index, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an integer object in an array.        
        /// </summary>
        /// <param name="arry">Handle to the dictionary.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <param name="value">the new value</param>
        /// <returns>true on success, false otherwise</returns>
        public bool FPDFArray_SetIntegerAt(IntPtr arry, UInt32 index, int value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_SetIntegerAt(arry, (IntPtr)index, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an null object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFArray_SetNullAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_SetNullAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an string object in an array.
        /// </summary>
        /// <param name="arry">Handle to the array.</param>
        /// <param name="index">The Index to the entry in the array.</param>
        /// <param name="value">the new value</param>
        /// <returns>true if successful, false otherwise</returns>        
        public bool FPDFArray_SetStringAt(IntPtr arry, UInt32 index, String value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_SetStringAt(arry, (IntPtr)index, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the indirect object at the specified index in a PDF array object.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index where to insert a new element.</param>
        /// <param name="document">Handle to document.</param>
        /// <param name="value">The indirect object Handle.</param>
        /// <returns>True is successful, false if index out of bounds.</returns>
        public bool FPDFArray_SetIndirectAt(IntPtr arry, UInt32 index, IntPtr document, IntPtr value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_SetIndirectAt(arry, (IntPtr)index, document, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Delete the element at <paramref name="index"/> of a PDF array object.
        /// </summary>
        /// <remarks>
        /// Subsequent elements will all be moved up by one.
        /// [A, B, C] -> DeleteAt(1) -> [A, C]
        /// </remarks>
        /// <param name="arry">Handle to an array.</param>
        /// <param name="index">Index of the element to delete.</param>
        /// <returns>True if successful, false if index out of bounds.</returns>
        public bool FPDFArray_DeleteAt(IntPtr arry, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // Deleting shifts later elements down by one, so an index taken before the call
                // points at the next element afterwards.
                return _FPDFArray_DeleteAt(arry, (IntPtr)index);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Delete all the elements in a PDF array object.
        /// </summary>
        /// <param name="arry">Handle to an array.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool FPDFArray_Clear(IntPtr arry)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFArray_Clear(arry);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the size of a dictionary.
        /// </summary>
        /// <param name="dict">Handle to a dictionary</param>
        /// <returns>The count of entries in the dictionary.</returns>
        public UInt32 FPDFDict_GetSize(IntPtr dict)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The native entry count is narrowed to 32 bits, as with the array size.
                return (UInt32)_FPDFDict_GetSize(dict);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Returns the key of a value in a dictionary.
        /// </summary>
        /// <returns>Result as <see cref="String"/> encoded in UTF-8 or null.</returns>
        public String FPDFDict_GetKeyAt(IntPtr dict, UInt32 index)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // Keys are read as byte strings with the same flag as the other byte-string reads.
                return GetByteString((data, len) =>
                {
                    return _FPDFDict_GetKeyAt(dict, (IntPtr)index, data, len);
                }, true);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the type of an object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to a dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>The type of the object.</returns>
        public int FPDFDict_GetValueType(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_GetValueType(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return a value in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to a dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>Handle to the object if found otherwise NULL.</returns>
        public IntPtr FPDFDict_GetValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_GetValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the string value associated with a dictionary key.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>Result as <see cref="String"/> encoded in UTF-8 or null.</returns>
        public String FPDFDict_GetStringValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return GetString((data, len) =>
                {
                    return _FPDFDict_GetStringValue(dict, key, data, len);
                });
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the byte string value associated with a dictionary key.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>Result as <see cref="String"/> encoded in UTF-8 or null.</returns>
        public String FPDFDict_GetByteStringValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return GetByteString((data, len) =>
                {
                    return _FPDFDict_GetByteStringValue(dict, key, data, len);
                }, true);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the name value associated with a dictionary key.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>Result as <see cref="String"/> encoded in UTF-8 or null.</returns>
        public String FPDFDict_GetNameValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // Name values are read through the byte-string helper, not the plain string helper
                // used for string values.
                return GetByteString((data, len) =>
                {
                    return _FPDFDict_GetNameValue(dict, key, data, len);
                }, true);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of an boolean object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>the Value as boolean.</returns>
        public bool FPDFDict_GetBooleanValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_GetBooleanValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of an integer object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>the Value as int or 0</returns>
        public int FPDFDict_GetIntegerValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_GetIntegerValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of an float object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>the Value as float or 0.0</returns>
        public float FPDFDict_GetFloatValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_GetFloatValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of a dictionary object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>Handle to the object if found otherwise NULL.</returns>
        public IntPtr FPDFDict_GetDictValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_GetDictValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of an array object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>Handle to the object if found otherwise NULL.</returns>
        public IntPtr FPDFDict_GetArrayValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_GetArrayValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Return the value of a stream object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/>, key to the requested object.</param>
        /// <returns>Handle to the object if found otherwise NULL.</returns>
        public IntPtr FPDFDict_GetStreamValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_GetStreamValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an boolean object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <param name="value">the new value</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDict_SetBooleanValue(IntPtr dict, String key, bool value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_SetBooleanValue(dict, key, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an integer object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <param name="value">the new value</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDict_SetIntegerValue(IntPtr dict, String key, int value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_SetIntegerValue(dict, key, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an float object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <param name="value">the new value</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDict_SetFloatValue(IntPtr dict, String key, float value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_SetFloatValue(dict, key, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an dictionary object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <returns>Handle to the dictionary object if successful, NULL otherwise.</returns>
        public IntPtr FPDFDict_SetDictValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_SetDictValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an array object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <returns>Handle to the array object if successful, NULL otherwise.</returns>
        public IntPtr FPDFDict_SetArrayValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_SetArrayValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an string object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDict_SetStringValue(IntPtr dict, String key, String value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_SetStringValue(dict, key, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an name object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDict_SetNameValue(IntPtr dict, String key, String value)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_SetNameValue(dict, key, value);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an null object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDict_SetNullValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_SetNullValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Set the value of an indirect object in a dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <param name="doc">Handle to the <see cref="FPDF_DOCUMENT"/> where the indirect object belongs.</param>
        /// <param name="obj">The indrect obejct handle.</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDict_SetIndirectValue(IntPtr dict, String key, IntPtr doc, IntPtr obj)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The document handle tells the native side which document the indirect object
                // belongs to.
                return _FPDFDict_SetIndirectValue(dict, key, doc, obj);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        /// <summary>
        /// Remove the entry for <paramref name="key"/> in the dictionary.
        /// </summary>
        /// <param name="dict">Handle to the dictionary.</param>
        /// <param name="key">UTF8 encoded ASCII <see cref="String"/> key to the requested object.</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDict_DeleteValue(IntPtr dict, String key)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFDict_DeleteValue(dict, key);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        #endregion

        #region fpdf_doc.h

        /// <summary>
        /// Get the view (fit type) specified by |dest|.
        /// </summary>
        /// <param name="dest">Handle to the destination.</param>
        /// <param name="pParams">Output array to hold parameters of the view.</param>
        /// <returns>One of the view types enumerated in <see cref="FPDFDestViewRefs"/>.</returns>
        public unsafe UInt32 FPDFDest_GetView(IntPtr dest, out float[] pParams)
        {
            // The out array starts empty, so a caller gets a non-null, zero-length array even when
            // the view has no parameters or the native call reports none.
            pParams = Array.Empty<float>();
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // The native call fills at most four view parameters, so a fixed four-element
                // buffer is pinned for it; the result is then trimmed to the count the native side
                // reports. For example, an outlen of 2 yields a two-element array copied from the
                // front of the buffer.
                var buffer = new float[4];
                // The buffer stays pinned only inside this block, so the native side must not keep
                // the pointer after the call returns.
                fixed (void* bufferPtr = buffer)
                {
                    nint outlen = 0;
                    // outlen starts at zero and is set by the native call to the number of
                    // parameters it wrote.
                    nint ret = _FPDFDest_GetView(dest, ref outlen, (IntPtr)bufferPtr);
                    // A zero or negative count leaves pParams as the empty array set on entry, and
                    // no copy is made.
                    if (outlen > 0)
                    {
                        pParams = new float[outlen];
                        // The copy length comes from the native count, which is assumed to be no
                        // more than the four slots of the buffer; a larger count would make
                        // Array.Copy throw.
                        Array.Copy(buffer, pParams, outlen);
                    }
                    // The native return value is narrowed to an unsigned 32-bit view type,
                    // whatever the pointer width of the platform.
                    return (UInt32)ret;
                }
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Get the decoded X, Y, and zoom values of <paramref name="dest"/>.
        /// </summary>
        /// <param name="dest">Handle to the destination.</param>
        /// <param name="x">The x coordinate value.</param>
        /// <param name="y">The y coordinate value.</param>
        /// <param name="zoom">The zoom value.</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool FPDFDest_GetLocationInPage(IntPtr dest, out float? x, out float? y, out float? zoom)
        {
            // The three outputs default to null, so each stays null when the call fails or when
            // the destination leaves that value unspecified.
            x = default; y = default; zoom = default;
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // These locals receive the decoded numbers; they only become outputs when the
                // matching has-flag is set.
                float fx = 0f, fy = 0, fzoom = 0f;
                bool ix = false, iy = false, izoom = false;
                // On failure the method returns false with all three outputs still null.
                if (!_FPDFDest_GetLocationInPage(dest, ref ix, ref iy, ref izoom, ref fx, ref fy, ref fzoom))
                {
                    return false;
                }
                // Each value is reported only when its flag says the destination specifies it, so
                // a missing coordinate reads as null rather than 0.
                if (ix) x = fx;
                if (iy) y = fy;
                if (izoom) zoom = fzoom;
                return true;
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }
        #endregion

        #region Link Information

        /// <summary>
        /// Get a <see cref="FPDF_LINK"/> located at the point inside a PDF page.
        /// </summary>
        /// <param name="page">Handle to the page.</param>
        /// <param name="x">x-coordinate in page coordinate system.</param>
        /// <param name="y">y-coordinate in page coordinate system.</param>
        /// <returns>Handle to the <see cref="FPDF_LINK"/> if success otherwise null.</returns>
        public IntPtr FPDFLink_GetLinkAtPoint(IntPtr page, double x, double y)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFLink_GetLinkAtPoint(page, x, y);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Get the z-order of a <see cref="FPDF_LINK"/> located at the point inside a PDF page.
        /// </summary>
        /// <param name="page">Handle to the page.</param>
        /// <param name="x">x-coordinate in page coordinate system.</param>
        /// <param name="y">y-coordinate in page coordinate system.</param>
        /// <returns>z-order of the <see cref="FPDF_LINK"/> located at the point if success otherwise -1.</returns>
        public int FPDFLink_GetLinkZOrderAtPoint(IntPtr page, double x, double y)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFLink_GetLinkZOrderAtPoint(page, x, y);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Returns the destination info for a <see cref="FPDF_LINK"/>.
        /// </summary>
        /// <param name="document">Handle to the document.</param>
        /// <param name="link">Handle to the <see cref="FPDF_LINK"/>.</param>
        /// <returns>A Dest handle if successful otherwise NULL.</returns>
        public IntPtr FPDFLink_GetDest(IntPtr document, IntPtr link)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFLink_GetDest(document, link);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Returns the action for a <see cref="FPDF_LINK"/>
        /// </summary>
        /// <param name="link">Handle to the <see cref="FPDF_LINK"/>.</param>
        /// <returns>A Action handle if successful otherwise NULL.</returns>
        public IntPtr FPDFLink_GetAction(IntPtr link)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFLink_GetAction(link);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Enumerate all the link annotations in <paramref name="page"/>
        /// </summary>
        /// <param name="page">Handle to the page.</param>
        /// <param name="start_pos">Index of the start position. it will updated to the next position</param>
        /// <param name="link_annot">Handle to hold the current link if successful otherwise set to <see cref="IntPtr.Zero"/></param>
        /// <returns>true when successful otherwise false</returns>
        public bool FPDFLink_Enumerate(IntPtr page, ref int start_pos, out IntPtr link_annot)
        {
            // The out handle is cleared before the lock is taken, so it reads as zero even when
            // the native call does not write it.
            link_annot = IntPtr.Zero;
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                // start_pos is passed by reference and advanced by the native side; feeding the
                // updated value back into the next call walks the links of the page one by one
                // until this returns false.
                return _FPDFLink_Enumerate(page, ref start_pos, ref link_annot);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        /// <summary>
        /// Returns the annotation for a <see cref="FPDF_LINK"/>.
        /// </summary>
        /// <param name="page">Handle to the page.</param>
        /// <param name="link_annot">Handle to the link annotation.</param>
        /// <returns>Returns <see cref="FPDF_ANNOTATION"/> from the <see cref="FPDF_LINK"/> and null if an error occurs.</returns>
        public IntPtr FPDFLink_GetAnnot(IntPtr page, IntPtr link_annot)
        {
            if (_threadSafe) Monitor.Enter(_lock);
            try
            {
                return _FPDFLink_GetAnnot(page, link_annot);
            }
            finally { if (_threadSafe) Monitor.Exit(_lock); }
        }

        #endregion
    }
}
