/*
 * Implements eCTD 4.0 workflow actions on the partial eVExtension_VALMEMEX class, plus private
 * helpers that resolve keywords and build document elements. Each exported action resolves its
 * parameters, clears the result and error variables, presets success to true, and runs its work
 * inside a try whose failures go to Extension.HandleError. It then publishes an XML string through
 * the result variable. Keyword lookups try the CV lookup held by _cvMappingManager first, then the
 * keywords of the current submission unit, then _submissionCache. The helpers in the second half
 * resolve context-of-use keywords, compare them with leaf keywords, and build document elements
 * with their keyword lists from either a document or a leaf.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using docuBridgeConnector;
using Zalvavia.Data;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using Common.Logging;
using Contact = ZALVAVIA.eValidator.SubmissionCache.Models.Contact;
using ContextOfUse = ZALVAVIA.eValidator.SubmissionCache.Models.ContextOfUse;
using Document = ZALVAVIA.eValidator.SubmissionCache.Models.Document;
using Keyword = ZALVAVIA.eValidator.SubmissionCache.Models.Keyword;
using Leaf = ZALVAVIA.eValidator.SubmissionCache.Models.Leaf;
using LeafKeyword = ZALVAVIA.eValidator.SubmissionCache.Models.LeafKeyword;
using Lifecycle = ZALVAVIA.eValidator.SubmissionCache.Models.Lifecycle;
using SubmissionUnit = ZALVAVIA.eValidator.SubmissionCache.Models.SubmissionUnit;

// ReSharper disable once CheckNamespace
namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_VALMEMEX
    {
#region data export functions


            [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{46EE5DFB-3C61-4ED4-9BAE-BDEFBCEAC5C9}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Get Keyword Type and Display Text", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_CODE_SYSTEM + "," + P_CODE + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
        public void GetKeywordTypeAndDisplayText(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Selects the rule implementation whose ActionParameters are resolved together with
            // modParams in every parameter read below.
            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> actionParams = rule.Implementations[actionIndex].ActionParameters;

            // obligatory ActionParams
            string successVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string errorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string codeSystemName = Extension.GetParamResolved(P_CODE_SYSTEM, actionParams, modParams).Trim();

            string codeValue = Extension.GetParamResolved(P_CODE, actionParams, modParams).Trim();
            string resultVariable = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            // The report-error flag defaults to false when the parameter is absent, and the same
            // value is passed to each HandleError call.
            var reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParams, modParams, "false"));


            XElement result = new XElement("item");


            // The result and error variables are cleared and success is preset to true before any
            // work, so a run that ends early or fails never leaves values from an earlier run
            // behind.
            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, string.Empty);
            }

            if (!string.IsNullOrEmpty(errorVariable))
            {
                Extension.SetVariable(errorVariable, string.Empty);                
            }
            
            if (!string.IsNullOrEmpty(successVariable))
            {
                Extension.SetVariable(successVariable, "true");                
            }

            try
            {

                string codeSystemShortName = "";
                string CodeType = "";
                string CodeTypeDisplayName = "";
                
                // check builtin code systems (may refers to other cvs)
                CvFile cvByOID = _cvMappingManager.CvLookup.GetByOid(codeSystemName);
                // The code system is a built-in CV OID. The code goes to the code type and the CV
                // entry description to the display name.
                if (cvByOID != null)
                {
                    // For a built-in CV OID the short name comes from the CV file. Code type and
                    // display name are filled only when a code was given and that code exists in
                    // the CV; otherwise they stay empty strings.
                    codeSystemShortName = cvByOID.ShortName;
                    if (!string.IsNullOrEmpty(codeValue))
                    {
                        var cvEntry = _cvMappingManager.CvLookup.GetByOidAndCode(codeSystemName, codeValue);
                        if (cvEntry != null)
                        {
                            CodeType = codeValue;
                            CodeTypeDisplayName = cvEntry.Description ?? "";
                        }
                    }
                }
                // check keyword (submission unit)
                else
                {
                    Keyword resultingKeyword;

                    if (!string.IsNullOrEmpty(codeValue))
                    {
                        // With a code, the keyword must match both code system and code. The
                        // current submission unit is searched first, then the cache.
                        resultingKeyword = GetKeywordFromCurrentSubmissionUnitOrDatabase(codeSystemName, codeValue);
                    }
                    else
                    {
                        // Without a code, any keyword of that code system will do, because only
                        // its code system short name is used below. The current submission unit is
                        // again searched before the cache.
                        resultingKeyword = _submissionCache.CurrentSubmissionUnit.Keywords.FirstOrDefault(kw => kw.ValueCodeSystem == codeSystemName) ??
                                           _submissionCache.GetKeywords(codeSystemName).FirstOrDefault();
                    }

                    if (resultingKeyword != null)
                    {
                        // For a submission-unit or database keyword, its CodeSystem value becomes
                        // the codeSystemType attribute.
                        codeSystemShortName = resultingKeyword.CodeSystem;
                        if (!string.IsNullOrEmpty(codeValue))
                        {
                            CodeType = resultingKeyword.Code;
                            CodeTypeDisplayName = resultingKeyword.ValueDisplayNameValue;
                        }
                    }
                }

                // An empty short name means neither the CV nor any keyword knew the code system.
                // The action reports failure and returns before the result is written, so the
                // result variable stays empty.
                if (!string.IsNullOrEmpty(codeSystemShortName))
                {
                    result.Add(new XElement("keyword",
                        new XAttribute("codeSystemType", codeSystemShortName),
                        new XAttribute("codeType", CodeType),
                        new XAttribute("displayName", CodeTypeDisplayName)));   
                }
                else
                {
                    Extension.HandleError(rule, actionIndex, successVariable, errorVariable, reportError,
                        I18N.AddWrapper("i18n_txt_rpt_resolve_keyword_fail", codeSystemName, codeValue), null);
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception is reported here, but execution falls through, so the result
                // variable still receives the item element, possibly with no keyword child.
                Extension.HandleError(rule, actionIndex, successVariable, errorVariable, reportError, I18N.AddWrapper("i18n_txt_rpt_resolve_keyword_error"), ex);
            }


            // Two-variable indirection: the result variable gets the name of a second variable,
            // which holds the unformatted XML. For example, a result variable res gets the value
            // res_, and res_ gets the item markup.
            if (!string.IsNullOrEmpty(resultVariable))
            {
                // for downward compatibility
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", result.ToString(SaveOptions.DisableFormatting));
            }

            
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{0892114E-06FA-48C5-8B3B-5E3F8E080043}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Get Contact Party Details", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
        public void GetContactPartyDetails(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> actionParams = rule.Implementations[actionIndex].ActionParameters;

            // obligatory ActionParams
            string successVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string errorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string resultVariable = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            var reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParams, modParams, "false"));


            // Each distinct contact adds one contact_party child to this root.
            XElement result = new XElement("root");


            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, string.Empty);
            }

            if (!string.IsNullOrEmpty(errorVariable))
            {
                Extension.SetVariable(errorVariable, string.Empty);                
            }
            
            if (!string.IsNullOrEmpty(successVariable))
            {
                Extension.SetVariable(successVariable, "true");                
            }

            try
            {
                Contact[] submUnitContacts;
                CvFileList cvFileList;
                // If the cache call or the lookup throws InvalidOperationException, the fallback
                // reads contacts from submissionunit.xml in the sequence folder. It also builds a
                // CV lookup from the us folder under the configured CV path.
                try
                {
                    submUnitContacts = _submissionCache.GetActiveContacts();
                    cvFileList = _cvMappingManager.CvLookup;
                }
                catch (InvalidOperationException)
                {
                    var submUnit = new SubmissionUnit();
                    string path = Path.Combine(Extension.GetVariable<string>("r_sequence_path"),
                        "submissionunit.xml");
                    // Without submissionunit.xml nothing can be read; the localized exception
                    // thrown here is caught by the outer catch and reported through HandleError.
                    if (!File.Exists(path))
                    {
                        throw new InvalidOperationException(I18N.L10N("i18n_txt_rpt_application_scope_not_set"));
                    }
                    submUnitContacts = submUnit.ReadContacts(path);
                    cvFileList = _cvMappingManager.InitializeCvMappingXml(new[]
                    {
                        Path.Combine(Extension.GetVariable<string>("r_config_path"), PATH_TO_CV_FOLDER, "us")
                    }, true, true, Extension.GetVariable<string>("r_report_path", string.Empty));
                }

                List<Contact> distinctSubmUnitContacts = new List<Contact>();
                // Contacts are grouped by their normalized person XML, compared
                // case-insensitively. A null XML is parsed as an empty nothing element, so all
                // contacts without person XML fall into one group.
                var distinctContacts = submUnitContacts.GroupBy(
                    c => XmlUtility.Normalize(XDocument.Parse(c.ContactPersonXml ?? "<nothing />")).ToString(),
                    StringComparer.InvariantCultureIgnoreCase);

                foreach (var distinctContact in distinctContacts)
                {
                    // Within each person group only the first contact per Code is kept. For
                    // example, one person listed with codes A, A and B yields two entries, the
                    // first A and the B.
                    distinctSubmUnitContacts.AddRange((from c in distinctContact group c by c.Code into cgrp select cgrp.First()));
                }

                foreach (Contact nContact in distinctSubmUnitContacts)
                {
                    XmlDocument xXml = new XmlDocument();
                    // The any: prefix in the XPath queries below depends on the namespaces
                    // registered on this manager.
                    xXml.LoadXml(nContact.ContactPersonXml ?? "<nothing />");
                    var xXmlNSMgr = new XmlNamespaceManager(xXml.NameTable);
                    XmlHelper.SetNamespaces(xXmlNSMgr, xXml);

                    // The contact type is the description of the entry in the
                    // us-submission-contact-type CV whose code equals the contact's Code. A
                    // missing lookup, CV or entry gives an empty string.
                    var contactType = cvFileList?.CvFiles.Where(
                        cv => cv.ShortName.Equals("us-submission-contact-type"))
                        .SelectMany(cv => cv.CvEntries).FirstOrDefault(entry => entry.Code.Equals(nContact.Code))?.Description ?? "";

                    string organization = "";
                    // A missing organization node makes SelectSingleNode return null, so InnerText
                    // throws. The empty catch keeps the organization empty instead of failing the
                    // whole action.
                    try
                    {
                        organization = xXml
                            .SelectSingleNode(
                                "any:contactPerson/any:asAgent/any:representedOrganization/any:name/any:part/@value",
                                xXmlNSMgr).InnerText;
                    }
                    catch
                    {
                    }

                    // Title, given and family parts are each followed by a space, in that order,
                    // and the whole is then trimmed. For example, parts T, G1, G2 and F give "T G1
                    // G2 F".
                    var prefixes = xXml.SelectNodes(
                        "any:contactPerson/any:name/any:part[@type='TITLE']/@value", xXmlNSMgr);
                    string namePrefix = "";
                    foreach (XmlNode prefix in prefixes)
                    {
                        namePrefix = namePrefix + prefix.InnerText + " ";
                    }

                    string givenName = "";
                    var givenNames = xXml.SelectNodes(
                        "any:contactPerson/any:name/any:part[@type='GIV']/@value", xXmlNSMgr);
                    foreach (XmlNode givenN in givenNames)
                    {
                        givenName = givenName + givenN.InnerText + " ";
                    }

                    string familyName = "";
                    var familyNames = xXml.SelectNodes(
                        "any:contactPerson/any:name/any:part[@type='FAM']/@value", xXmlNSMgr);
                    foreach (XmlNode familyN in familyNames)
                    {
                        familyName = familyName + familyN.InnerText + " ";
                    }

                    string contactName = (namePrefix + givenName + familyName).Trim();

                    XElement contactPartyX = new XElement("contact_party",
                        new XAttribute("contact_name", contactName),
                        new XAttribute("contact_type", contactType),
                        new XAttribute("company", organization));

                    // Each telecom item becomes one telecom child. An absent attribute, or a use
                    // value the _telecomUses lookup rejects with an exception, is written as an
                    // empty string because the empty catches swallow the failure.
                    var telecoms = xXml.SelectNodes("any:contactPerson/any:telecom/any:item", xXmlNSMgr);

                    foreach (XmlNode telecom in telecoms)
                    {
                        string value = "";
                        try
                        {
                            value = telecom.SelectSingleNode("@value").InnerText;
                        }
                        catch
                        {
                        }

                        string telecomUse = "";
                        try
                        {
                            telecomUse = _telecomUses[telecom.SelectSingleNode("@use").InnerText];
                        }
                        catch
                        {
                        }

                        string telecomCapabilities = "";
                        try
                        {
                            telecomCapabilities = telecom.SelectSingleNode("@capabilities").InnerText;
                        }
                        catch
                        {
                        }


                        contactPartyX.Add(new XElement("telecom",
                            new XAttribute("value", value),
                            new XAttribute("use", telecomUse),
                            new XAttribute("capabilities", telecomCapabilities)));
                    }

                    result.Add(contactPartyX);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing submissionunit.xml, is reported here. Contact
                // parties added before the failure are still written out below.
                Extension.HandleError(rule, actionIndex, successVariable, errorVariable, reportError, I18N.AddWrapper("i18n_txt_rpt_get_contact_party_details_error"), ex);
            }


            // Same two-variable indirection as in GetKeywordTypeAndDisplayText: the result
            // variable names resultVariable plus an underscore, which holds the XML.
            if (!string.IsNullOrEmpty(resultVariable))
            {
                // for downward compatibility
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", result.ToString(SaveOptions.DisableFormatting));
            }

            
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E907F109-DC97-4950-8510-1B05F42D2E53}", Category = "VALMEMEX (eCTD 4.0)", Subject = "General", Check = "Check uniqueness of Sequence Number", Parameters = P_SAVE_SUCCESS_TO + "," + P_SAVE_ERROR_TO + "," + P_SAVE_RESULT_TO + "," + P_REPORT_ERROR, LicKey = "eCTD")]
        public void CheckUniqueSequenceNumber(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int actionIndex = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> actionParams = rule.Implementations[actionIndex].ActionParameters;

            // obligatory ActionParams
            string successVariable = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, actionParams, modParams).Trim();
            string errorVariable = Extension.GetParamResolved(P_SAVE_ERROR_TO, actionParams, modParams).Trim();
            string resultVariable = Extension.GetParamResolved(P_SAVE_RESULT_TO, actionParams, modParams).Trim();
            var reportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, actionParams, modParams, "false"));


            XElement result = new XElement("item");


            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, string.Empty);
            }

            if (!string.IsNullOrEmpty(errorVariable))
            {
                Extension.SetVariable(errorVariable, string.Empty);        
            }
            
            if (!string.IsNullOrEmpty(successVariable))
            {
                Extension.SetVariable(successVariable, "true");                
            }

            try
            {
                // A non-null submission unit from the cache marks the sequence number as
                // duplicated. Null leaves the result as an empty item element and raises no
                // finding.
                var duplicate = _submissionCache.GetSameSequenceSubmissionUnit();
                if (duplicate != null)
                {
                    // The application code is shown by the description of the first CV entry with
                    // that code, or by the code itself when no entry matches.
                    string submissionTypeDescription = _cvMappingManager.CvLookup.GetAllEntries().FirstOrDefault(entry => entry.Code.Equals(duplicate.ApplicationCode))?.Description ?? duplicate.ApplicationCode;

                    // target_id joins sequence number, application identifier, application code,
                    // description and path with pipes, in that order, so consumers must split on
                    // that character.
                    result.Add(new XElement("item",
                        new XAttribute("target_id", duplicate.SequenceNumber + "|" + _submissionCacheConfiguration.GetApplicationIdentifier(duplicate) + "|" + duplicate.ApplicationCode + "|" + submissionTypeDescription + "|" + duplicate.Path),
                        new XAttribute("error_code", "duplicated_sequence_number_in_application")));

                    var description = I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_duplicate_finding", 
                        duplicate.SequenceNumber, 
                        _submissionCacheConfiguration.GetApplicationIdentifier(duplicate), 
                        submissionTypeDescription,
                        duplicate.Path);


                    // Finding records the duplicate, using the details text built above as its
                    // description.
                    Extension.Finding(rule, actionIndex, successVariable, reportError, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_duplicate"), false,
                        description);
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(rule, actionIndex, successVariable, errorVariable, reportError, I18N.AddWrapper("i18n_txt_rpt_uniqueness_of_sequence_number_error"), ex);
            }


            if (!string.IsNullOrEmpty(resultVariable))
            {
                // for downward compatibility
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", result.ToString(SaveOptions.DisableFormatting));
            }

            
        }
#endregion

        /// <summary>
        /// Splits context-of-use keywords into two lists. Keywords whose CodeSystem is a known CV
        /// OID go unchanged into the second list; the rest are resolved into the first list. A
        /// keyword that resolves nowhere appears in neither list.
        /// </summary>
        private Tuple<List<Keyword>, List<ContextOfUseKeyword>> ResolveCoUKeywords(IEnumerable<ContextOfUseKeyword> coUKeywords)
        {
            List<Keyword> listKeywords = new List<Keyword>();
            List<ContextOfUseKeyword> listCoUKeywords = new List<ContextOfUseKeyword>();
            

            foreach (ContextOfUseKeyword kw in coUKeywords)
            {
                // check cv
                var knownBuiltinKeyword = _cvMappingManager.CvLookup.GetByOid(kw.CodeSystem) != null;

                if (knownBuiltinKeyword)
                {
                    listCoUKeywords.Add(kw);
                    continue;
                }

                // check keyword (submission unit)
                Keyword k = GetKeywordFromCurrentSubmissionUnitOrDatabase(kw.CodeSystem, kw.Code);

                if (k != null)
                {
                    listKeywords.Add(k);
                }
            }

            return Tuple.Create(listKeywords, listCoUKeywords);
        }


        /// <summary>
        /// Prefers a keyword of the current submission unit that matches both code system and code,
        /// and asks the cache only when none matches. The result is null when neither has one.
        /// </summary>
        private Keyword GetKeywordFromCurrentSubmissionUnitOrDatabase(string codeSystem, string code)
        {
            return _submissionCache.CurrentSubmissionUnit.Keywords.FirstOrDefault(kw => kw.ValueCodeSystem == codeSystem && kw.ValueCode == code) ??
                   _submissionCache.GetKeyword(codeSystem, code);
        }

        /// <summary>
        /// A built-in CV keyword returns its CV short name with keywordIsCustom false. Otherwise
        /// the keyword is custom and its type is the CV description of the resolved keyword's Code,
        /// or of the keyword's own Code when nothing resolves.
        /// </summary>
        private string GetKeywordTypeShortName(ContextOfUseKeyword couKeyword, out bool keywordIsCustom)
        {
            var shortNameFromCv = _cvMappingManager.CvLookup.GetByOid(couKeyword.CodeSystem)?.ShortName;
            
            if (shortNameFromCv != null)
            {
                keywordIsCustom = false;
                return shortNameFromCv;
            }

            keywordIsCustom = true;
            Keyword k = GetKeywordFromCurrentSubmissionUnitOrDatabase(couKeyword.CodeSystem, couKeyword.Code);
            return GetDescriptionFromCode(k?.Code ?? couKeyword.Code);
        }
        /// <summary>
        /// Sender-defined leaf keywords carry a code-like type, which is translated to a CV
        /// description. Other leaf keyword types are returned as they are.
        /// </summary>
        private string GetLeafKeywordTypeDescription(LeafKeyword leafKeyword)
        {
            if (leafKeyword.IsSenderDefined())
            {
                return GetDescriptionFromCode(leafKeyword.KeywordType);
            }

            return leafKeyword.KeywordType;
        }
        /// <summary>
        /// CV entry codes have spaces replaced by underscores before comparing, so an entry coded
        /// "study report" answers the code "study_report". The first match across all entries wins,
        /// and an unmatched code is returned unchanged.
        /// </summary>
        private string GetDescriptionFromCode(string code)
        {
            return _cvMappingManager.CvLookup.GetAllEntries().FirstOrDefault(
                entry => entry.Code.Replace(" ", "_").Equals(code))?.Description ?? code;
        }

        /// <summary>
        /// Both flags start true and are cleared only by the checks below. The return value tells
        /// whether the keyword types match.
        /// </summary>
        private bool IsLeafKeywordMatchingKeyword(LeafKeyword leafKeyword, ContextOfUseKeyword keyword,
            out bool codeMatch, out bool displayNameMatch)
        {
            displayNameMatch = true;
            codeMatch = true;

            var keywordTypeShortName = GetKeywordTypeShortName(keyword, out bool keywordIsCustom);
            // A sender-defined leaf keyword can match only a custom context-of-use keyword.
            // Against a CV keyword, both the result and displayNameMatch are false, while
            // codeMatch stays true.
            if (leafKeyword.IsSenderDefined())
            {
                if (!keywordIsCustom)
                {
                    displayNameMatch = false;
                    return false;
                }

                // The type match compares the resolved keyword's Code, with spaces turned into
                // underscores, against the leaf's KeywordType. The display name is compared
                // separately with the leaf's Value.
                Keyword k = GetKeywordFromCurrentSubmissionUnitOrDatabase(keyword.CodeSystem, keyword.Code);
                displayNameMatch = k?.ValueDisplayNameValue == leafKeyword.Value;
                return k?.Code?.Replace(" ", "_") == leafKeyword.KeywordType;
            }

            // For a leaf that is not sender-defined, codeMatch needs a CV keyword whose Code
            // equals the leaf Type. The return value compares the short name or custom description
            // with the leaf's KeywordType.
            codeMatch = !keywordIsCustom && keyword.Code == leafKeyword.Type;
            return keywordTypeShortName == leafKeyword.KeywordType;
        }

        /// <summary>
        /// An empty allowed list admits every path. Otherwise the extension without its dot must be
        /// in the list: "a/report.pdf" is checked as "pdf", and a path with no extension is
        /// rejected.
        /// </summary>
        private static bool IsFileTypeAllowed(string path, ICollection<string> allowedFileTypes)
        {
            if (!allowedFileTypes.Any())
            {
                return true;
            }

            var extension = Path.GetExtension(path);
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }

            return allowedFileTypes.Contains(extension.Remove(0, 1));
        }

        /// <summary>
        /// Finds the item a context of use points to and the submission unit owning it. Returns
        /// false when the referenced leaf or document cannot be found.
        /// </summary>
        private bool GetDocumentOrLeaf(ContextOfUse contextOfUse, ref Document document, 
            out Leaf leaf, out SubmissionUnit submissionUnit)
        {
            leaf = null;
            submissionUnit = _submissionCache.CurrentSubmissionUnit;


            // When the current submission unit allows forward compatibility and the context of use
            // has a reference extension, a leaf is resolved instead of a document, and the
            // document argument is left as passed.
            if (_submissionCacheConfiguration.IsForwardCompatibilityAllowed(submissionUnit)
                && !string.IsNullOrEmpty(contextOfUse.DocumentReferenceIdExtension))
            {
                if (!IsReferencedLeafFound(contextOfUse.DocumentReferenceIdExtension, out leaf))
                {
                    return false;
                }
                    
                submissionUnit = _submissionCache.GetSubmissionUnit(leaf.SubmissionUnitIdFk);
            }
            else if (document == null)
            {
                // The document is looked up by its reference root only when the caller passed
                // none, and the caller receives it through ref. A document passed in keeps the
                // current submission unit.
                document = _submissionCache.GetDocument(contextOfUse.DocumentReferenceIdRoot);

                if (document == null)
                {
                    return false;
                }

                submissionUnit = _submissionCache.GetSubmissionUnit(document.SubmissionUnitIdFk);
            }

            return true;
        }
        /// <summary>
        /// Builds one document element from a document, or from a leaf when document is null.
        /// Returns null when both are null or the file type is not allowed.
        /// </summary>
        private static XElement CreateStudyElement(string documentBasePath, Document document, 
            string sequence, ContextOfUse contextOfUse, Leaf leaf, Keyword studyKeyword, 
            bool addCouId, ICollection<string> allowedFileTypes)
        {
            if (document == null && leaf == null)
            {
                return null;
            }

            // The document's text reference takes precedence for the file-type check, and the leaf
            // path is used when that reference is null.
            var submissionItemPath = document?.DocumentTextReferenceValue;
            if (submissionItemPath == null)
            {
                submissionItemPath = leaf?.DocumentPath;
            }

            if (!IsFileTypeAllowed(submissionItemPath, allowedFileTypes))
            {
                return null;
            }

            string id;
            string path;
            string submissionItemType;
            XElement keywordsElement;

            if (document != null)
            {
                keywordsElement = GetKeywords(contextOfUse.Keywords, studyKeyword, out submissionItemType);

                id = document.IdRoot;
                path = document.DocumentTextReferenceValue;
            }
            else
            {
                // For a leaf, the context-of-use keywords are used when a context of use is given;
                // otherwise the leaf's own keywords are used.
                keywordsElement = contextOfUse == null
                    ? GetKeywords(leaf.Keywords, studyKeyword, out submissionItemType)
                    : GetKeywords(contextOfUse.Keywords, studyKeyword, out submissionItemType);

                id = leaf.LeafId;
                path = leaf.DocumentPath;
            }

            // A relative path is made absolute against documentBasePath, and an empty path gives
            // an empty path element.
            var basePath = string.IsNullOrEmpty(path)
                ? string.Empty
                : Path.GetFullPath(Path.Combine(documentBasePath, path));
            // Full paths longer than 256 characters get the prefix added by IO.AddLongPathPrefix.
            if (basePath.Length > 256)
            {
                basePath = IO.AddLongPathPrefix(basePath);
            }
            // cou_id appears only when addCouId is set and a context of use exists, since XElement
            // skips null content. The element holding the submission item type is named by
            // COU_LEAF_XML_TYPE.
            XElement result = new XElement("document",
                new XElement("id", id),
                addCouId && contextOfUse != null ? new XElement("cou_id", contextOfUse.IdRoot) : null,
                new XElement("path", basePath),
                new XElement("filename", Path.GetFileName(path)),
                new XElement("sequence", sequence),
                new XElement(COU_LEAF_XML_TYPE, submissionItemType),
                keywordsElement);

            return result;
        }

        /// <summary>
        /// Writes code and codeSystem for each context-of-use keyword except two kinds. Keywords
        /// under the given code system prefix set documentType from their Code, the last one
        /// winning and null when there is none. The study keyword itself, matched on both code and
        /// code system, is skipped.
        /// </summary>
        private static XElement GetKeywords(IEnumerable<ContextOfUseKeyword> keywords, Keyword studyKeyword, 
            out string documentType)
        {
            XElement keywordsElement = new XElement("keywords");
            documentType = null;
            foreach (var keyword in keywords)
            {
                if (keyword.CodeSystem.StartsWith("2.16.840.1.113883.3.989.2.2.1.3"))
                {
                    documentType = keyword.Code;
                    continue;
                }

                if (keyword.Code == studyKeyword.ValueCode &&
                    keyword.CodeSystem == studyKeyword.ValueCodeSystem)
                {
                    continue;
                }
                    
                keywordsElement.Add(new XElement("keyword",
                    new XElement("code", keyword.Code),
                    new XElement("codeSystem", keyword.CodeSystem)));
            }

            return keywordsElement;
        }
        /// <summary>
        /// Leaf variant: a Type starting with ich_document_type_ sets documentType, and a Value
        /// equal to the study keyword's display name is skipped. The rest write their code and
        /// display name, with sender-defined keywords using KeywordType as the code and all others
        /// using Type.
        /// </summary>
        private static XElement GetKeywords(IEnumerable<LeafKeyword> keywords, Keyword studyKeyword, 
            out string documentType)
        {
            XElement keywordsElement = new XElement("keywords");
            documentType = null;
            foreach (var keyword in keywords)
            {
                if (keyword.Type?.StartsWith("ich_document_type_") == true)
                {
                    documentType = keyword.Type;
                    continue;
                }

                if (keyword.Value == studyKeyword.ValueDisplayNameValue)
                {
                    continue;
                }
                    
                keywordsElement.Add(new XElement("keyword",
                    new XElement("code", keyword.IsSenderDefined() ? keyword.KeywordType: keyword.Type),
                    new XElement("displayName", keyword.Value)));
            }

            return keywordsElement;
        }
    }
}
