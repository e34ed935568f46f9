/*
 * Gives each utility action a fixed Guid. An action class returns its entry's ToString() as its
 * Id, so editing a value here changes the identifier the engine sees for that action.
 */
namespace Zalvavia.Workflow.Extension.Utilities;

public static class ActionIds
{
  /// <summary>
  /// Guid.ToString() uses the "D" format: lowercase hex with hyphens and no braces. The braces in
  /// these literals therefore never appear in the Id strings.
  /// </summary>
  public static readonly System.Guid AutoDetectFormat = new System.Guid("{B1806836-B0B0-42CF-A1CE-ECF15BCFF194}");
  public static readonly System.Guid CalculateChecksum = new System.Guid("{3A4DF182-12D8-4091-8CF9-E01F92EAD455}");
  public static readonly System.Guid CompressFolderToTarGZ = new System.Guid("{3E1FE452-B92B-4F72-86AF-151135F92E02}");
  public static readonly System.Guid CompressFolderToZip = new System.Guid("{9F7943DF-0E24-46CA-887C-6F53FBA46389}");
  public static readonly System.Guid DecryptionTest = new System.Guid("{01FE5814-2543-4F14-8F4F-A18EA4F33756}");
  public static readonly System.Guid ProcessCompressedArchive = new System.Guid("{0A6FBE5F-7764-4959-8E09-92294F27606A}");
  public static readonly System.Guid ProcessZipArchive = new System.Guid("{9B204EB1-DFC6-497A-87B6-21242ED87431}");
  public static readonly System.Guid ReadProfileConfig = new System.Guid("{65C76FA3-DDD4-42B8-B064-24F73D103A39}");
  public static readonly System.Guid ReleaseLock = new System.Guid("{50D8CDBA-52AD-4D2C-8CE6-B34F156D8CAB}");
  public static readonly System.Guid RequestLock = new System.Guid("{13D7D8C0-2049-4C22-AA45-80ED4E71633E}");
}
