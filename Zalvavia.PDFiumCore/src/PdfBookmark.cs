/*
 * Wraps a native PDFium bookmark handle and walks the outline tree through native calls. Children
 * are reached by taking the first child, then following next-sibling links. Getters return null
 * when the native call gives a zero handle.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.PDFiumCore;

public class PdfBookmark : PdfDictionary
{
	public PdfBookmark Parent { get; }

	public PdfBookmark(PdfDocument document, nint handle, PdfBookmark parent = null) : base(document, handle)
	{
		Parent = parent;
	}

	/// <summary>
	/// Yields depth-first in pre-order: each child comes before its own descendants when recurse is
	/// true. A handle already in seen is neither yielded again nor descended into.
	/// </summary>
	public IEnumerable<PdfBookmark> EnumerateChildren(bool recurse, IList<nint> seen = default)
	{
		var bookmark = GetFirstChild();
		while (bookmark is not null)
		{
			// Created only once a first child exists, then passed into the recursive calls so the
			// whole walk shares one list.
			seen ??= new List<nint>();
			if (!seen.Contains(bookmark.Handle))
			{
				seen.Add(bookmark.Handle);
				yield return bookmark;
				if (recurse)
				{
					foreach (var bm in bookmark.EnumerateChildren(recurse, seen))
						yield return bm;
				}
			}

			bookmark = bookmark.GetNextSibling();
		}
	}

	public PdfAction GetAction()
	{
		var handle = Library.FPDFBookmark_GetAction(Handle);
		if (handle != nint.Zero)
			return new PdfAction(Document, handle);
		return null;
	}

	public int GetChildCount()
	{
		return Library.FPDFBookmark_GetCount(Handle);
	}

	public PdfDest GetDest()
	{
		var handle = Library.FPDFBookmark_GetDest(Document.Handle, Handle);
		if (handle != nint.Zero)
			return new PdfDest(Document, handle, null);
		return null;
	}

	public string GetDestName()
	{
		return Library.FPDFBookmark_GetDestName(Document.Handle, Handle);
	}

	public PdfBookmark GetFirstChild()
	{
		var handle = Library.FPDFBookmark_GetFirstChild(Document.Handle, Handle);
		if (handle != nint.Zero)
			return new PdfBookmark(Document, handle, this);
		return null;
	}

	public PdfBookmark GetNextSibling()
	{
		var handle = Library.FPDFBookmark_GetNextSibling(Document.Handle, Handle);
		if (handle != nint.Zero)
			return new PdfBookmark(Document, handle, Parent);
		return null;
	}

	public string GetTitle()
	{
		return Library.FPDFBookmark_GetTitle(Handle);
	}
}
