/*
 * Holds a document's title and text fields for a submission unit and renders them, with the unit's
 * identifiers, as one history entry element.
 */
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class Document
{
	public long SubmissionUnitIdFk { get; set; }
	public long Id { get; set; }
	public string IdRoot { get; set; }
	public bool IsTitleUpdate { get; set; }
	public bool IsTextUpdate { get; set; }
	public bool IsUpdate => IsTitleUpdate || IsTextUpdate;
	public string DocumentTitle { get; set; }
	public string DocumentTextLanguage { get; set; }
	public string DocumentTextReferenceValue { get; set; }
	public string DocumentTextDescriptionValue { get; set; }

	public XElement GenerateHistoryEntry (SubmissionUnit submissionUnit)
	{
		// The text reference is resolved against the directory of the unit's file; if either part
		// is null or empty, full_path is written as an empty element.
		string unitPath = Path.GetDirectoryName(submissionUnit.Path);
		// Unit path sub/0001/index.xml and reference m1/doc.pdf give sub/0001/m1/doc.pdf, made
		// absolute against the working directory when relative.
		string fullDocPath =
			!string.IsNullOrEmpty(unitPath) && !string.IsNullOrEmpty(DocumentTextReferenceValue)
			? Path.GetFullPath(Path.Combine(unitPath, DocumentTextReferenceValue))
			: null;
		// The two update flags are written as true or false, and null values yield empty elements.
		return new XElement("entry",
			new XElement("application_id_root", submissionUnit.ApplicationIdRoot),
			new XElement("application_id_extension", submissionUnit.ApplicationIdExtension),
			new XElement("submission_id_root", submissionUnit.SubmissionIdRoot),
			new XElement("submission_id_extension", submissionUnit.SubmissionIdExtension),
			new XElement("application_type_code", submissionUnit.ApplicationCode),
			new XElement("sequence_number", submissionUnit.SequenceNumber),
			new XElement("submission_unit_path", submissionUnit.Path),
			new XElement("full_path", fullDocPath),
			new XElement("is_title_update", IsTitleUpdate),
			new XElement("title", DocumentTitle),
			new XElement("is_text_update", IsTextUpdate),
			new XElement("language", DocumentTextLanguage),
			new XElement("description", DocumentTextDescriptionValue)
		);
	}
}
