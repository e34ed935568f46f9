/*
 * Holds one contact row for a submission unit and can merge a newer contact over an older one.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class Contact
{
	public long SubmissionUnitIdFk { get; set; }
	public long Id { get; set; }
	public string IdRoot { get; set; }
	public string Code { get; set; }
	public string StatusCode { get; set; }
	public string ContactPersonXml { get; set; }

	/// <summary>
	/// Non-null fields of newContact win and SubmissionUnitIdFk always comes from it; Id is not
	/// set, so the result carries 0.
	/// </summary>
	public Contact MergeContact(Contact newContact)
	{
		return new Contact
		{
			SubmissionUnitIdFk = newContact.SubmissionUnitIdFk,

			IdRoot = newContact.IdRoot ?? IdRoot,
			Code = newContact.Code ?? Code,
			StatusCode = newContact.StatusCode ?? StatusCode,
			ContactPersonXml = newContact.ContactPersonXml ?? ContactPersonXml,
		};
	}
}
