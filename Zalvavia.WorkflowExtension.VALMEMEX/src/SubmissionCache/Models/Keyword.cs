/*
 * Holds one keyword definition for a submission unit, with pipe-joined strings naming its value
 * and its type.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class Keyword
{
	public long SubmissionUnitIdFk { get; set; }
	public long Id { get; set; }

	// this property cannot be modified after initializing
	public string Code { get; init; }
	public string CodeSystem { get; set; }
	public string ValueCode { get; set; }
	public string ValueCodeSystem { get; set; }
	public string ValueDisplayNameValue { get; set; }
	public string StatusCode { get; set; }
	public bool IsUpdate { get; set; }
	/// <summary>
	/// Null parts become empty text, so ValueCode x with no ValueCodeSystem gives x|.
	/// </summary>
	public string Identifier => $"{ValueCode}|{ValueCodeSystem}";
	public string Type => $"{Code}|{CodeSystem}";
}
