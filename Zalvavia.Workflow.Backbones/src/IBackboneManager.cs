/*
 * Declares the contract for backbone handling: joining paths, a store of XPath strings keyed by
 * id, resolving index files and references, setting up XPath navigation, looking up help for
 * findings, checking sequence and context folders, and loading naming files by key. Only
 * signatures are declared here, so every behavior comes from the implementing class.
 */
namespace Zalvavia.Workflow.Backbones;

using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Xml;
using System.Xml.XPath;

public interface IBackboneManager
{
    string BuildFullPath(string strPath1, string strPath2, bool checkExistence = false);
    /// <summary>
    /// SetXPathHelper and TryGetXPathHelper share the same id key, and the Try method returns a
    /// bool with the value passed back through its out parameter.
    /// </summary>
    void SetXPathHelper(string id, string xPath);
    bool TryGetXPathHelper(string id, out string value);

    /// <summary>
    /// When reportFinding is true a failure to resolve is reported through the action (by default
    /// it is not); saveErrorTo names where the error text goes.
    /// </summary>
    string GetIndexFileFromBackboneKeyOrFile(IWorkflowAction action, string backboneKeyOrFile, bool reportFinding = false, string saveErrorTo = null);
    
    /// <summary>
    /// Returns help text and also sets detail through the out parameter; localizeText defaults to
    /// false and findingText to empty, so callers may leave both out.
    /// </summary>
    string GetFindingsHelpInfo(
        XPathNavigator node
        , XmlNamespaceManager namespaceManager
        , string findingsHelper
        , string databaseSubjectCode
        , string databaseItemId
        , string databaseItemType
        , out FindingDto detail
        , bool localizeText = false
        , string findingText = "");

    /// <summary>
    /// The bool result pairs with the navigator and namespace manager passed back through out
    /// parameters; namespaces defaults to null, so extra name and value bindings are optional.
    /// </summary>
    bool TryGetXPathNavigatorAndNamespaceManager(IWorkflowAction action, string file, bool parseDtd, string saveErrorTo, bool hideFindings, out XPathNavigator navigator, out XmlNamespaceManager namespaceManager, IEnumerable<(string Name, string Value)> namespaces = null);
    bool IsEnumerationMatch(System.Text.RegularExpressions.Regex rex, string customValueUnhandled, string xPathValue, string xPathExtEnum);

    /// <summary>
    /// fileProcessingAction receives a file path as a string.
    /// </summary>
    void ExecuteForEachBackboneOrMatchingFile(IWorkflowAction action, string backboneId, bool hideFindings, string saveErrorTo, bool catchExceptions, Action<string> fileProcessingAction);

    string LocateFile(string file);
    bool FileExists(string file);
    /// <summary>
    /// The first overload takes an id-to-href dictionary, and the second takes parseDtd, which
    /// defaults to true.
    /// </summary>
    string ResolveIndexReference(string href, Dictionary<string, string> id2Href, string backboneFileName);
    string ResolveIndexReference(string href, string backboneFileName, bool parseDtd = true);
        
    SortedDictionary<string, string> GetListOfAllSequenceFolders(string appPath, string sequenceAlternative = null);

    void ResetApplicationSequenceFolders();
    string GetSpecifiedIndexFile(string sequence, string currentIndexFile, string childAppPath = null, string childSeq = null);
    bool IsFileInSequenceFolder(string strHref, int iSequence, string strIndexFile, bool returnTrueForInvalidPath = false, string format = "0000");
    bool IsFileInContextFolder(string file, string context, bool returnTrueForInvalidPath = false);
    XmlDocument LoadValidatorNamingFile(string key);
}
