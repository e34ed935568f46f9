/*
 * Holds cv lists read from XML: a root element with cv children, each giving a file name, an oid,
 * a short name and item entries with a code, a retired code and a description. The constructor
 * that takes files also builds a case-insensitive index by oid. GetByOid uses that index, and the
 * code lookups first find a file through GetByOid and then scan that file's entries. GetByOidStart
 * and the description lookup skip the index and scan every file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// XML deserialized object model
/// </summary>
[XmlRoot("root")]
public class CvFileList
{
    [XmlElement("cv")]
    public CvFile[] CvFiles;

    /// <summary>
    /// Keys compare case-insensitively, so "ABC" and "abc" reach the same file. In the code shown,
    /// only the constructor that takes files fills this index.
    /// </summary>
    private readonly Dictionary<string, CvFile> _cvOidDictionary;

    public CvFileList()
    {
    }
    
    public CvFileList(IEnumerable<CvFile> cvFiles)
    {
        CvFiles = cvFiles.ToArray();
        // Files whose oid is na or n/a, in any case, are left out of the index. Among duplicate
        // oids the first file in input order wins: two files with oids X and x give the single key
        // X, which maps to the first file.
        _cvOidDictionary = CvFiles.Where(cv =>
                !cv.Oid.Equals("na", StringComparison.OrdinalIgnoreCase) &&
                !cv.Oid.Equals("n/a", StringComparison.OrdinalIgnoreCase))
            .GroupBy(cv => cv.Oid, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
    }
    
    public IEnumerable<CvFile> GetByOidStart(string startOfOid)
    {
        // A case-sensitive prefix test over every file, including those with oid na or n/a that
        // the index leaves out. A null or empty prefix gives an empty sequence.
        return !string.IsNullOrEmpty(startOfOid) ? CvFiles.Where(cv => cv.Oid.StartsWith(startOfOid)) : Array.Empty<CvFile>();
    }

    public CvFile? GetByOid(string oid)
    {
        if (!string.IsNullOrEmpty(oid))
        {
            return _cvOidDictionary.TryGetValue(oid, out var file) ? file : null;
        }

        return null;
    }

    public CvEntry? GetByOidAndCode(string oid, string code)
    {
        if (!string.IsNullOrEmpty(code))
        {
            var file = GetByOid(oid);
            if (file == null)
            {
                return null;
            }
            // Compares against Code, so an entry with no active code can still match on its
            // retired code.
            return file.CvEntries.FirstOrDefault(entry => code.Equals(entry.Code));
        }
        
        return null;
    }
    
    public CvEntry? GetByOidAndActiveCode(string oid, string code)
    {
        if (!string.IsNullOrEmpty(code))
        {
            var file = GetByOid(oid);
            if (file == null)
            {
                return null;
            }
            // Only the active code is compared, so an entry that holds only a retired code never
            // matches here.
            return file.CvEntries.FirstOrDefault(entry => code.Equals(entry.CodeActive));
        }
        
        return null;
    }
    
    /// <summary>
    /// Return all entries in all CvFiles
    /// </summary>
    /// <returns></returns>
    public IEnumerable<CvEntry> GetAllEntries()
    {
        return CvFiles.SelectMany(cv => cv.CvEntries);
    }
    
    /// <summary>
    /// Returns the description that corresponds to the code in all CvFiles, spaces in the stored codes being read as underscores. If no description is found, the code is returned directly.
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    public string GetDescriptionFromCode(string code)
    {
        // The match is exact and case-sensitive, after spaces in stored codes are turned into
        // underscores. For example, a stored "foo bar" matches "foo_bar". Files and entries are
        // scanned in order, and the first hit wins.
        return GetAllEntries().FirstOrDefault(entry => code.Equals(entry.Code?.Replace(' ', '_')))?.Description ?? code;
    }
}

public class CvFile
{
    [XmlElement(ElementName = "file", Order = 1)] 
    public required string File { get; set; }

    [XmlElement(ElementName = "oid", Order = 2)]
    public required string Oid { get; set; }

    [XmlElement(ElementName = "shortname", Order = 3)]
    public string ShortName { get; set; }

    [XmlElement(ElementName = "item", Order = 4)]
    public required List<CvEntry> CvEntries;
}

public class CvEntry
{
    [XmlElement(ElementName = "code")]
    public string CodeActive { get; set; }
    
    [XmlElement(ElementName = "code_retired")]
    public string CodeRetired { get; set; }

    [XmlIgnore]
    public string Code
    {
        get
        {
            // The active code wins whenever its element was present, even if it was empty. The
            // retired code is used only when the active code is null.
            return CodeActive ?? CodeRetired;
        }
    }
    
    [XmlElement(ElementName = "desc")]
    public string Description { get; set; }
}
