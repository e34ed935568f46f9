using System;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class ContextOfUseKeyword : IEquatable<ContextOfUseKeyword>
{


    public long ContextOfUseId { get; set; }
    public long Id { get; set; }
    
    /// <summary>
    /// Code
    /// </summary>
    public required string Code { get; set; }
    
    /// <summary>
    /// CodeSystem
    /// </summary>
    public required string CodeSystem { get; set; }

    /// <summary>
    /// Boolean to check if the sender is a predefined Keyword i.e a predefined keyword or certain OIDs we check in
    /// </summary>
    public bool IsPreDefined { get; private set; } 

    public bool Equals(ContextOfUseKeyword? other)
    {
        if (other == null)
        {
            return false;
        }

        return Code == other.Code && CodeSystemEquals(other);
    }

    public override bool Equals(object obj) => Equals(obj as ContextOfUseKeyword);

    public override int GetHashCode()
    {
        // When predefined, hashes the trimmed code system so keywords differing only in version
        // hash alike.
        return (Code, IsPreDefined ? CodeSystemWithoutVersion() : CodeSystem).GetHashCode();
    }

    /// <summary>
    /// here we check if we check predefined code system if it is then we map with whole value upto 123.12.12.12. 
    /// eg: OID is 2.12.12.12.1 and 2.12.12.12.3 then both are equal if the mapping is from 2.12.12.12 else they are not equal
    /// </summary>
    public bool CodeSystemEquals(ContextOfUseKeyword otherContextOfUseKeyword)
    {
        // Version is ignored only when both keywords are predefined; if only one side is
        // predefined, the full code systems must match exactly.
        if (otherContextOfUseKeyword.IsPreDefined && IsPreDefined)
        {
            return otherContextOfUseKeyword.CodeSystemWithoutVersion() == this.CodeSystemWithoutVersion();
        }
        return otherContextOfUseKeyword.CodeSystem == this.CodeSystem;
    }

    /// <summary>gets the codeSystem by removing version number at the backend
    /// eg 2.10.11.11.4 gets converetd to 2.10.11.11.
    /// </summary>
    public string CodeSystemWithoutVersion()
    {
        // Null or empty code systems are returned unchanged.
        if (string.IsNullOrEmpty(CodeSystem))
        {
            return CodeSystem;
        }
        var lastIndex = CodeSystem.LastIndexOf('.');
        // Keeps the trailing dot: "2.10.11.11.4" becomes "2.10.11.11."; a value with no dot is
        // returned whole.
        return lastIndex != -1 ? CodeSystem.Substring(0, lastIndex + 1) : CodeSystem;
    }

    /// <summary>
    /// ain function is to mentiond weather the mapping will fo upto last version (999.99) of Keyword 
    /// or upto full OID, so that the precondition can be matched
    /// </summary>
    public void CheckIfSenderDefined(CvFileList cvLookup)
    {
        // IsPreDefined stays false until this runs, so call it before comparing or hashing.
        IsPreDefined = cvLookup.GetByOid(this.CodeSystem)?.ShortName != null;
    }
}
