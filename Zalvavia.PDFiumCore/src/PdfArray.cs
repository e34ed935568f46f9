/*
 * Wraps a native array handle and offers typed reads, lazy enumerations, and insert, set, append,
 * clear and delete operations on its elements. Every accessor casts the int index to uint before
 * the native call and checks no range here, so an index of -1 arrives as 4294967295. Reads that
 * produce objects return null when the native lookup gives handle 0, and the enumerators skip
 * those nulls. Append methods insert at the current length, and the Insert and Set methods that
 * create containers run an optional init callback on the new child before returning it.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.PDFiumCore;

public class PdfArray : PdfObject
{
    public PdfArray(PdfDocument document, nint handle)
        : base(document, handle)
    {
    }

    /// <summary>
    /// The native size is cast to int; the enumerators below read it again on every loop step, so
    /// they see changes made to the array while enumerating.
    /// </summary>
    public int GetLength()
    {
        return (int)Library.FPDFArray_GetSize(Handle);
    }

    public PdfObjectType GetElementType(int index)
    {
        // ToEnum throws ArgumentOutOfRangeException when the native code is not a defined
        // PdfObjectType member, unless that enum is marked Flags.
        return Library.FPDFArray_GetValueTypeAt(Handle, (uint)index).ToEnum<PdfObjectType>();
    }

    /// <summary>
    /// Returns a general PdfObject wrapper whatever the element's type; the typed getters below
    /// return specific wrappers instead.
    /// </summary>
    public PdfObject GetElement(int index)
    {
        var handle = Library.FPDFArray_GetValueAt(Handle, (uint)index);

        if (handle != 0)
        {
            return new PdfObject(Document, handle);
        }

        return null;
    }

    /// <summary>
    /// Elements whose handle comes back as 0 are skipped, so fewer items than GetLength may be
    /// yielded and their positions may not match array indexes.
    /// </summary>
    public IEnumerable<PdfObject> EnumerateElements()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            var obj = GetElement(i);
            if (obj != null)
            {
                yield return obj;
            }
        }
    }

    public string GetStringAt(int index)
    {
        return Library.FPDFArray_GetStringAt(Handle, (uint)index);
    }

    /// <summary>
    /// Unlike the object enumerations, the value enumerations yield one result for every index,
    /// with no filtering, whatever the native getter returns there.
    /// </summary>
    public IEnumerable<string> GetStrings()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            yield return GetStringAt(i);
        }
    }

    /// <summary>
    /// Reads through the byte-string getter, the same family of native calls that InsertName and
    /// SetName use for writing.
    /// </summary>
    public string GetByteStringAt(int index)
    {
        return Library.FPDFArray_GetByteStringAt(Handle, (uint)index);
    }

    public IEnumerable<string> GetByteStrings()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            yield return GetByteStringAt(i);
        }
    }

    public bool GetBooleanAt(int index)
    {
        return Library.FPDFArray_GetBooleanAt(Handle, (uint)index);
    }

    public IEnumerable<bool> GetBooleans()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            yield return GetBooleanAt(i);
        }
    }

    public int GetIntegerAt(int index)
    {
        return Library.FPDFArray_GetIntegerAt(Handle, (uint)index);
    }

    public IEnumerable<int> GetIntegers()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            yield return GetIntegerAt(i);
        }
    }

    public float GetFloatAt(int index)
    {
        return Library.FPDFArray_GetFloatAt(Handle, (uint)index);
    }

    public IEnumerable<float> GetFloats()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            yield return GetFloatAt(i);
        }
    }

    public PdfDictionary GetDictionaryAt(int index)
    {
        var handle = Library.FPDFArray_GetDictAt(Handle, (uint)index);

        if (handle != 0)
        {
            return new PdfDictionary(Document, handle);
        }

        return null;
    }

    /// <summary>
    /// Only lookups that return a nonzero handle are yielded, so an array of three where two
    /// lookups return 0 yields a single item.
    /// </summary>
    public IEnumerable<PdfDictionary> GetDictionaries()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            var val = GetDictionaryAt(i);
            if (val != null)
            {
                yield return val;
            }
        }
    }

    public PdfArray GetArrayAt(int index)
    {
        var handle = Library.FPDFArray_GetArrayAt(Handle, (uint)index);

        if (handle != 0)
        {
            return new PdfArray(Document, handle);
        }

        return null;
    }

    public IEnumerable<PdfArray> GetArrays()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            var val = GetArrayAt(i);
            if (val != null)
            {
                yield return val;
            }
        }
    }

    public PdfStream GetStreamAt(int index)
    {
        var handle = Library.FPDFArray_GetStreamAt(Handle, (uint)index);

        if (handle != 0)
        {
            return new PdfStream(Document, handle);
        }

        return null;
    }

    public IEnumerable<PdfStream> GetStreams()
    {
        for (var i = 0; i < GetLength(); i++)
        {
            var val = GetStreamAt(i);
            if (val != null)
            {
                yield return val;
            }
        }
    }

    /// <summary>
    /// Each Append method reads GetLength and inserts at that index, so appending to a five-element
    /// array inserts at index 5.
    /// </summary>
    public PdfArray AppendArray(Action<PdfArray> init = null)
    {
        return InsertArray(GetLength(), init);
    }

    public bool AppendBoolean(bool value)
    {
        return InsertBoolean(GetLength(), value);
    }

    public PdfDictionary AppendDictionary(Action<PdfDictionary> init = null)
    {
        return InsertDictionary(GetLength(), init);
    }

    public bool AppendName(string value)
    {
        return InsertName(GetLength(), value);
    }

    public bool AppendNull()
    {
        return InsertNull(GetLength());
    }

    public bool AppendNumber(float value)
    {
        return InsertNumber(GetLength(), value);
    }

    public bool AppendNumber(int value)
    {
        return InsertNumber(GetLength(), value);
    }

    public bool AppendReference(PdfObject value)
    {
        return InsertReference(GetLength(), value);
    }

    public bool AppendString(string value)
    {
        return InsertString(GetLength(), value);
    }

    /// <summary>
    /// The init callback runs only when the native insert returned a nonzero handle; otherwise the
    /// method returns null and init is never called.
    /// </summary>
    public PdfArray InsertArray(int index, Action<PdfArray> init = null)
    {
        var handle = Library.FPDFArray_InsertArrayAt(Handle, (uint)index);
        var arr = handle == 0 ? null : new PdfArray(Document, handle);
        if (arr != null && init != null)
        {
            init(arr);
        }

        return arr;
    }

    public bool InsertBoolean(int index, bool value)
    {
        return Library.FPDFArray_InsertBooleanAt(Handle, (uint)index, value);
    }

    public PdfDictionary InsertDictionary(int index, Action<PdfDictionary> init = null)
    {
        var handle = Library.FPDFArray_InsertDictAt(Handle, (uint)index);
        var dict = handle == 0 ? null : new PdfDictionary(Document, handle);
        if (dict != null && init != null)
        {
            init(dict);
        }

        return dict;
    }

    /// <summary>
    /// Names go through the byte-string inserter rather than the string inserter that InsertString
    /// calls.
    /// </summary>
    public bool InsertName(int index, string value)
    {
        return Library.FPDFArray_InsertByteStringAt(Handle, (uint)index, value);
    }

    public bool InsertNull(int index)
    {
        return Library.FPDFArray_InsertNullAt(Handle, (uint)index);
    }

    public bool InsertNumber(int index, float value)
    {
        return Library.FPDFArray_InsertFloatAt(Handle, (uint)index, value);
    }

    public bool InsertNumber(int index, int value)
    {
        return Library.FPDFArray_InsertIntegerAt(Handle, (uint)index, value);
    }

    /// <summary>
    /// Both objects must belong to the same document, compared by native document handle; otherwise
    /// ArgumentException is thrown before any native call, and a null value throws
    /// NullReferenceException when its Document is read.
    /// </summary>
    public bool InsertReference(int index, PdfObject value)
    {
        if (Document.Handle != value.Document.Handle)
        {
            throw new ArgumentException("Invalid reference");
        }

        return Library.FPDFArray_InsertIndirectAt(Handle, (uint)index, Document.Handle, value.Handle);
    }

    public bool InsertString(int index, string value)
    {
        return Library.FPDFArray_InsertStringAt(Handle, (uint)index, value);
    }

    /// <summary>
    /// Set methods target an existing index, unlike Insert; SetArray and SetDictionary follow the
    /// same null-on-zero-handle and init-on-success pattern as their Insert counterparts.
    /// </summary>
    public PdfArray SetArray(int index, Action<PdfArray> init = null)
    {
        var handle = Library.FPDFArray_SetArrayAt(Handle, (uint)index);
        var arr = handle == 0 ? null : new PdfArray(Document, handle);
        if (arr != null && init != null)
        {
            init(arr);
        }

        return arr;
    }

    public bool SetBoolean(int index, bool value)
    {
        return Library.FPDFArray_SetBooleanAt(Handle, (uint)index, value);
    }

    public PdfDictionary SetDictionary(int index, Action<PdfDictionary> init = null)
    {
        var handle = Library.FPDFArray_SetDictAt(Handle, (uint)index);
        var dict = handle == 0 ? null : new PdfDictionary(Document, handle);
        if (dict != null && init != null)
        {
            init(dict);
        }

        return dict;
    }

    public bool SetName(int index, string value)
    {
        return Library.FPDFArray_SetByteStringAt(Handle, (uint)index, value);
    }

    /// <summary>
    /// Writes through the float setter; an int argument selects the integer overload instead, so 2
    /// and 2f go through different native calls.
    /// </summary>
    public bool SetNumber(int index, float value)
    {
        return Library.FPDFArray_SetFloatAt(Handle, (uint)index, value);
    }

    /// <summary>
    /// The integer is written with the integer setter, so it is stored as an integer.
    /// </summary>
    public bool SetNumber(int index, int value)
    {
        return Library.FPDFArray_SetIntegerAt(Handle, (uint)index, value);
    }

    public bool SetNull(int index)
    {
        return Library.FPDFArray_SetNullAt(Handle, (uint)index);
    }

    /// <summary>
    /// Applies the same check as InsertReference and throws ArgumentException when the document
    /// handles differ.
    /// </summary>
    public bool SetReference(int index, PdfObject value)
    {
        if (Document.Handle != value.Document.Handle)
        {
            throw new ArgumentException("Invalid reference");
        }

        return Library.FPDFArray_SetIndirectAt(Handle, (uint)index, Document.Handle, value.Handle);
    }

    public bool SetString(int index, string value)
    {
        return Library.FPDFArray_SetStringAt(Handle, (uint)index, value);
    }

    /// <summary>
    /// Clears a <see cref="PdfArray"/>.
    /// </summary>
    /// <returns><see langword="true"/> on success, <see langword="false"/> on failure.</returns>
    /// <remarks>An immediate call to <see cref="GetLength()"/> will return 0.</remarks>
    public bool Clear()
    {
        return Library.FPDFArray_Clear(Handle);
    }

    /// <summary>
    /// Removes the element at the specified index from a <see cref="PdfArray"/>.
    /// </summary>
    /// <param name="index">The index in a <see cref="PdfArray"/> to remove the element.</param>
    /// <returns><see langword="true"/> on success, <see langword="false"/> on failure.</returns>
    public bool Delete(int index)
    {
        // The index is cast to uint like the other accessors; the result reports whether the
        // native delete succeeded.
        return Library.FPDFArray_DeleteAt(Handle, (uint)index);
    }
}
