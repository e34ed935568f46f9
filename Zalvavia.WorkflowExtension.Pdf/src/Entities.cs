/*
 * Holds annotation and link data read from a PDF as plain mutable objects, and writes a link or
 * bookmark into an XML document. AnnotationInfo and LinkInfo each have a constructor taking every
 * value and a copy constructor, so callers can duplicate an entry and then change the copy.
 * LinkInfo.AddLinkToVar adds one element per call under the root of an XmlDocument the caller
 * supplies, so that document must already have a root element.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Zalvavia.Workflow.Common;


namespace Zalvavia.Workflow.Extension.Pdf
{
	/// <summary>
	/// One annotation on a page; Rect and Raw are kept as the strings passed in and are never
	/// parsed here.
	/// </summary>
	public class AnnotationInfo
	{
		public int Page { get; set; }
		public string Name { get; set; }
		public string ActionType { get; set; }
		public string AnnotationType { get; set; }
		public string Content { get; set; }
		public string Rect { get; set; }
		public int ID { get; set; }
		public string JSCode { get; set; }
		public string Raw { get; set; }

		/// <summary>
		/// ID always starts at 0 here, and callers set it afterwards if needed. Note that
		/// annotationType comes before actionType in the parameter list.
		/// </summary>
		public AnnotationInfo(int page, string name, string annotationType, string actionType, string content, string rect, string jsCode, string raw)
		{
			Page = page;
			Name = name;
			AnnotationType = annotationType;
			ActionType = actionType;
			Content = content;
			Rect = rect;
			ID = 0;
			JSCode = jsCode;
			Raw = raw;
		}
		/// <summary>
		/// Copies every property, including ID, which the other constructor never takes as input.
		/// </summary>
		public AnnotationInfo(AnnotationInfo ai)
		{
			Page = ai.Page;
			Name = ai.Name;
			ID = ai.ID;
			AnnotationType = ai.AnnotationType;
			ActionType = ai.ActionType;
			Content = ai.Content;
			Rect = ai.Rect;
			JSCode = ai.JSCode;
			Raw = ai.Raw;
		}
	}

	public class LinkInfo
	{
		public int Page { get; set; }
		public string Target { get; set; }
		//
		// Zusammenfassung:
		//     local file link or url [ + '#' + page_number ].
		public string TargetFile { get; set; }
		//
		// Zusammenfassung:
		//     link type
		public LinkType LinkType { get; set; }
		//
		// Zusammenfassung:
		//     Target page number. First page is 1. Value -1 for Goto internal link
		public int DestPage { get; set; }
		//
		// Zusammenfassung:
		//     Bookmark, Form, Field name
		public string Name { get; set; }
		//
		// Zusammenfassung:
		//     Raw value of destnation.
		public string DestRaw { get; set; }

		/// <summary>
		/// Returns DestRaw cut at its first NUL character, or unchanged when it has none; for
		/// example "abc\0xyz" gives "abc" and "\0abc" gives an empty string. DestRaw must be set
		/// before this is read, since it is used directly.
		/// </summary>
		public string DestRawTillNullCharacter
		{
			get
			{
				if (!DestRaw.Contains('\0'))
					return DestRaw;
				return DestRaw.Substring(0, DestRaw.IndexOf('\0'));
			}
		}

		//
		// Zusammenfassung:
		//     Link is refering parts in this document if this property is true.
		public bool IsInternalLink { get; set; }
		//
		// Zusammenfassung:
		//     Bookmark name or named destination name
		public string DestName { get; set; }
		//
		// Zusammenfassung:
		//     Full target path
		public string FullTargetPath { get; set; }
		//
		// Zusammenfassung:
		//     The type of action: NoAction|Goto|GotoE|GotoR|Launch|Thread|URI|SubmitForm|ResetForm|ImportData|JavaScript|SetOCGStat|Unknown
		//     null for destination.
		public string Action { get; set; }
		//
		// Zusammenfassung:
		//     JavaScript code if action type is JavaScript
		public string JSCode { get; set; }
		//
		// Zusammenfassung:
		//     Level of bookmark (0, 1, 2, ...)
		public int BookmarkLevel { get; set; }
		//
		// Zusammenfassung:
		//     Next level bookmark count
		public int BookmarkChilds { get; set; }
		//
		// Zusammenfassung:
		//     Internal unique ID in the engine
		public int ID { get; set; }
		//
		// Zusammenfassung:
		//     Link object/annotation/bookmark/form number
		public int ObjectNumber { get; set; }
		//
		// Zusammenfassung:
		//     Link object/annotation/bookmark/form generation number
		public int GenerationNumber { get; set; }

		/// <summary>
		/// Both Target and TargetFile receive the target argument, and the bookmark counters, ID
		/// and ObjectNumber start at 0. action and jsCode default to empty strings rather than
		/// null.
		/// </summary>
		public LinkInfo(int page, string target, LinkType type, int targetPage, string name, string destRaw, bool isInternal, string destName, string fullTargetPath, string action = "", string jsCode = "")
		{
			Page = page;
			Target = target;
			LinkType = type;
			TargetFile = target;
			DestPage = targetPage;
			Name = name;
			DestRaw = destRaw;
			IsInternalLink = isInternal;
			DestName = destName;
			FullTargetPath = fullTargetPath;
			Action = action;
			JSCode = jsCode;
			BookmarkLevel = 0;
			BookmarkChilds = 0;
			ID = 0;
			ObjectNumber = 0;
		}
		/// <summary>
		/// Takes its values from li, so the new link's properties can be changed without touching
		/// li's.
		/// </summary>
		public LinkInfo(LinkInfo li)
		{
			Page = li.Page;
			Target = li.Target;
			LinkType = li.LinkType;
			Target = li.Target;
			TargetFile = li.TargetFile;
			DestPage = li.DestPage;
			Name = li.Name;
			DestRaw = li.DestRaw;
			IsInternalLink = li.IsInternalLink;
			DestName = li.DestName;
			FullTargetPath = li.FullTargetPath;
			Action = li.Action;
			JSCode = li.JSCode;
			BookmarkLevel = li.BookmarkLevel;
			BookmarkChilds = li.BookmarkChilds;
			ID = li.ID;
			ObjectNumber = li.ObjectNumber;
		}

		/// <summary>
		/// Adds a link element, or a bookmark element when isBookmark is true, under the root of
		/// xmlDoc, with one child per property in a fixed order. Null or empty strings become empty
		/// text, so the element always has the same children whatever is set. Each call adds a new
		/// element, even for the same link.
		/// </summary>
		public void AddLinkToVar(XmlDocument xmlDoc, bool isBookmark = false)
		{
			XmlNode newChild = xmlDoc.DocumentElement.AppendChild(XmlHelper.Child(xmlDoc, isBookmark ? "bookmark" : "link", string.Empty));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "action", string.IsNullOrEmpty(Action) ? string.Empty : Action));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "destname", string.IsNullOrEmpty(DestName) ? string.Empty : DestName));
			// A DestPage of -1 is written as empty text; for example 3 becomes "3" and -1 becomes
			// "".
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "destpage", (DestPage == -1 ? string.Empty : DestPage.ToString())));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "destraw", string.IsNullOrEmpty(DestRaw) ? string.Empty : DestRaw));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "fulldestpath", string.IsNullOrEmpty(FullTargetPath) ? string.Empty : FullTargetPath));
			// The bool and the enum use their .NET ToString names, so isinternal holds "True" or
			// "False" and linktype holds the LinkType member name.
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "isinternal", IsInternalLink.ToString()));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "jscode", string.IsNullOrEmpty(JSCode) ? string.Empty : JSCode));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "linktype", LinkType.ToString()));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "name", string.IsNullOrEmpty(Name) ? string.Empty : Name));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "page", Page.ToString()));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "target", string.IsNullOrEmpty(Target) ? string.Empty : Target));
			newChild.AppendChild(XmlHelper.Child(xmlDoc, "targetfile", string.IsNullOrEmpty(TargetFile) ? string.Empty : TargetFile));
		}
	}
}
