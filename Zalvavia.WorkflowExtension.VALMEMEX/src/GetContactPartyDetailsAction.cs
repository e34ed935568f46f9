/*
 * Gathers the contact parties of the regulatory submission units and writes them as one XML string
 * into a workflow variable. Execute first reads the contacts from the submission cache. If the
 * cache throws InvalidOperationException, it reads submissionunit.xml from the sequence folder and
 * loads controlled-vocabulary mappings from a configuration folder instead. Contacts are then
 * filtered to active ones, optionally de-duplicated, and turned into contact_party elements with
 * telecom children. Any failure goes to the engine's error handler, and whatever XML was built up
 * to that point is still written to the result variable.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using Zalvavia.Workflow.Common;
    using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
    using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

    /// <summary>
    /// Workflow action whose injected engine, mapping manager and cache are used only inside
    /// Execute; the members below only describe the action to the engine.
    /// </summary>
    public class GetContactPartyDetailsAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ICvMappingManager _cvMappingManager;
        private readonly ISubmissionCacheConfiguration _submissionCacheConfiguration;
        private readonly ISubmissionCache _submissionCache;

        private static readonly Dictionary<string, string> TelecomUses = new()
        {
            { "AS", "Answering Service" },
            { "BAD", "Bad Address" },
            { "DIR", "Direct" },
            { "EC", "Emergency Contact" },
            { "H", "Home Address" },
            { "HP", "Primary Home" },
            { "HV", "Vacation Home" },
            { "MC", "Mobile Contact" },
            { "PG", "Pager" },
            { "PUB", "Public" },
            { "TMP", "Temporary Address" },
            { "WP", "Workplace" }
        };

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_success_to",
            "save_error_to",
            "save_result_to",
            "report_error",
            "use_cv_folder",
            "only_current_regulatory_activity",
            "keep_duplicates",
            "include_cv_items_with_empty_status"
        };


        public GetContactPartyDetailsAction(IWorkflowEngine engine, ICvMappingManager cvMappingManager,
            ISubmissionCacheConfiguration submissionCacheConfiguration,
            ISubmissionCache submissionCache)
        {
            _engine = engine;
            _cvMappingManager = cvMappingManager;
            _submissionCacheConfiguration = submissionCacheConfiguration;
            _submissionCache = submissionCache;
        }

        public string Id => ActionIds.GetContactPartyDetails.ToString();
        public string Category => "VALMEMEX (eCTD 4.0)";
        public string Subject => "General";
        public string Name => "Get Contact Party Details";
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action,
            IActionParameters parameters)
        {
            string successVariable = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
            string errorVariable = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
            string resultVariable = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
            // Each flag defaults to the string "false" before BoolFromString converts it, so
            // leaving a flag out turns that behaviour off.
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());
            string useCvFolder = parameters.GetParameterResolved("use_cv_folder", false, string.Empty).Trim();
            bool onlyCurrentRegulatoryActivity = _engine.BoolFromString(parameters.GetParameterResolved("only_current_regulatory_activity", false, "false").Trim());
            bool keepDuplicates = _engine.BoolFromString(parameters.GetParameterResolved("keep_duplicates", false, "false").Trim());
            bool includeCvItemsWithEmptyStatus = _engine.BoolFromString(parameters.GetParameterResolved("include_cv_items_with_empty_status", false, "false").Trim());

            if (string.IsNullOrEmpty(useCvFolder))
            {
                useCvFolder = "us";
            }

            XElement contactPartyDetailsAll = new("root");

            // Result and error are cleared and success is preset to "true" before any work; the
            // catch block later passes the success variable to HandleError.
            _engine.SetVariablesToEmptyString(resultVariable, errorVariable);

            if (!string.IsNullOrEmpty(successVariable))
            {
                _engine.SetVariable(successVariable, "true");
            }

            try
            {
                List<(SubmissionUnit, SubmissionUnit?, Contact)> contactsFromDb;
                CvFileList? cvToUse;

                try
                {
                    //Try load all contacts from submission units
                    Dictionary<string, (SubmissionUnit, SubmissionUnit?, Contact)> allContacts = new();

                    // With only_current_regulatory_activity set, the query is narrowed by the
                    // current unit's submission id root and its legacy regulatory activity
                    // reference; otherwise both filters are null. The current unit is appended
                    // last, so its contacts are merged after all cached ones.
                    foreach (var submissionUnit in _submissionCache.GetSubmissionUnits(onlyCurrentRegulatoryActivity ? _submissionCache.CurrentSubmissionUnit.SubmissionIdRoot : null,
                                                                                        onlyCurrentRegulatoryActivity ? _submissionCacheConfiguration.GetLegacyRegulatoryActivityReference(_submissionCache.CurrentSubmissionUnit) : null,
                                                                                        false)
                                                                                                             .Append(_submissionCache.CurrentSubmissionUnit))
                    {
                        foreach (var contact in submissionUnit.Contacts)
                        {
                            // A contact without IdRoot has no dictionary key, so it is dropped and
                            // never appears in the output.
                            if (contact.IdRoot == null)
                            {
                                continue;
                            }

                            // The first unit that holds a contact is kept as its creator, with no
                            // modifying unit. Each later unit becomes the modifier and is merged
                            // into the contact. If contact X appears in units A, B and C in that
                            // order, the entry ends as (A, C, X merged twice).
                            if (!allContacts.TryGetValue(contact.IdRoot, out (SubmissionUnit, SubmissionUnit?, Contact) submissionUnitTuple))
                            {
                                allContacts.Add(contact.IdRoot, (su: submissionUnit, null, c: contact));
                            }
                            else
                            {
                                submissionUnitTuple.Item2 = submissionUnit;
                                submissionUnitTuple.Item3 = submissionUnitTuple.Item3.MergeContact(contact);
                                allContacts[contact.IdRoot] = submissionUnitTuple;
                            }
                        }
                    }

                    contactsFromDb = allContacts.Values.ToList();

                    cvToUse = _cvMappingManager.CvLookup;
                }
                catch (InvalidOperationException)
                {
                    // This branch wholly reads from submissionunit.xml. It won't detect contacts permanently deleted from
                    // the index database cache.
                    static List<(SubmissionUnit, SubmissionUnit?, Contact)> getAllContactFromSubmissionUnitFiles(IWorkflowEngine engine)
                    {
                        // The fallback pairs this one empty SubmissionUnit with every contact, and
                        // the modifying unit is always null, so created and last-modified
                        // attributes come from that single object.
                        SubmissionUnit submissionUnit = new();
                        string submissionUnitFile = Path.Combine(engine.GetVariable<string>("r_sequence_path"), "submissionunit.xml");

                        // This exception is raised inside the catch block, so it is not caught
                        // again here and reaches the outer catch and HandleError.
                        if (!File.Exists(submissionUnitFile))
                        {
                            throw new InvalidOperationException(engine.Localization.Get("i18n_txt_rpt_application_scope_not_set"));
                        }

                        return submissionUnit.ReadContacts(submissionUnitFile).Where(c => c.StatusCode == "active")
                                                                              .Select(c => (submissionUnit, (SubmissionUnit?)null, c))
                                                                              .ToList();
                    }
                    contactsFromDb = getAllContactFromSubmissionUnitFiles(_engine);
                    // include_cv_items_with_empty_status is passed only here, so that flag has an
                    // effect only when the cache path failed.
                    CvFileList cvFileList = _cvMappingManager.InitializeCvMappingXml([Path.Combine(_engine.GetVariable<string>("r_config_path"), LocalDef.PATH_TO_CV_FOLDER, useCvFolder)], true, true, _engine.GetVariable<string>("r_report_path", string.Empty), includeCvItemsWithEmptyStatus);

                    cvToUse = cvFileList;
                }

                // Only contacts whose status is exactly "active" (ordinal, case-sensitive) are
                // kept; the fallback list was already filtered this way.
                List<(SubmissionUnit subu, SubmissionUnit? subu_mod, Contact c)> truncated = contactsFromDb.Where(c => c.Item3.StatusCode == "active")
                                                  .ToList();

                List<(SubmissionUnit, SubmissionUnit? subu_mod, Contact c)> diff = new();

                if (keepDuplicates)
                {
                    diff = truncated;
                }
                else
                {
                    // Contacts are grouped by their normalized person XML, compared
                    // case-insensitively. Within each group, one contact per Code is kept, the
                    // first in list order. Two identical persons with different codes both stay.
                    // Every contact with no XML falls into the same "<nothing />" group.
                    foreach (var duplicateContact in truncated.GroupBy(tuple => XmlUtility.Normalize(XDocument.Parse(tuple.c.ContactPersonXml ?? "<nothing />")).ToString(), StringComparer.InvariantCultureIgnoreCase))
                    {
                        diff.AddRange(duplicateContact.GroupBy(c => c.c.Code)
                                                      .Select(c => c.First()));
                    }
                }

                foreach ((SubmissionUnit submissionUnit, SubmissionUnit? submissionUnitModified, Contact contact) in diff)
                {
                    XmlDocument document = new();
                    // A missing person XML is parsed as an empty element, so every query below
                    // finds nothing and the attributes end up empty.
                    document.LoadXml(contact.ContactPersonXml ?? "<nothing />");

                    XmlNamespaceManager manager = new(document.NameTable);
                    XmlHelper.SetNamespaces(manager, document);

                    // contact_type is empty when the contact has no code or when the CV source has
                    // no description for it.
                    string contactType = !string.IsNullOrEmpty(contact.Code) ? cvToUse?.GetDescriptionFromCode(contact.Code) ?? string.Empty : string.Empty;

                    //add property for each row of the specific contact type.
                    string contact_organisation = document.SelectSingleNode("any:contactPerson/any:asAgent/any:representedOrganization/any:name/any:part/@value", manager)?.InnerText ?? string.Empty;

                    string titles = string.Join(' ', document.SelectNodes("any:contactPerson/any:name/any:part[@type='TITLE']/@value", manager)?.Cast<XmlNode>().Select(nTitle => nTitle.InnerText) ?? new[] { string.Empty });
                    string givennames = string.Join(' ', document.SelectNodes("any:contactPerson/any:name/any:part[@type='GIV']/@value", manager)?.Cast<XmlNode>().Select(nFirstName => nFirstName.InnerText) ?? new[] { string.Empty });
                    string surnames = string.Join(' ', document.SelectNodes("any:contactPerson/any:name/any:part[@type='FAM']/@value", manager)?.Cast<XmlNode>().Select(lastNames => lastNames.InnerText) ?? new[] { string.Empty });
                    string names = string.Join(' ', document.SelectNodes("any:contactPerson/any:name/any:part[not(@type)]/@value", manager)?.Cast<XmlNode>().Select(value => value.InnerText) ?? new[] { string.Empty });


                    string contactName = string.Join(' ', titles, givennames, surnames, names).Trim();

                    // The last_modified attributes stay empty for a contact that was found in only
                    // one submission unit.
                    XElement parentRfe = new XElement("contact_party",
                        new XAttribute("id", contact.IdRoot ?? string.Empty),
                        new XAttribute("created_in_submission", submissionUnit.SubmissionIdRoot ?? string.Empty),
                        new XAttribute("created_in_sequence", submissionUnit.SequenceNumber ?? string.Empty),
                        new XAttribute("last_modified_in_submission", submissionUnitModified?.SubmissionIdRoot ?? string.Empty),
                        new XAttribute("last_modified_in_sequence", submissionUnitModified?.SequenceNumber ?? string.Empty),
                        new XAttribute("contact_name", contactName),
                        new XAttribute("contact_type", contactType),
                        new XAttribute("company", contact_organisation));



                    // Each telecom item becomes a telecom child element, in document order.
                    foreach (XmlNode node in document.SelectNodes("any:contactPerson/any:telecom/any:item", manager))
                    {
                        // These XPath expressions are relative to the item node, so they read that
                        // item's own attributes.
                        string value = node.SelectSingleNode("@value")?.InnerText ?? string.Empty;

                        string? useEncoded = node.SelectSingleNode("@use")?.InnerText;
                        string use = useEncoded == null ? string.Empty : TelecomUses.TryGetValue(useEncoded, out var tmp) ? tmp : string.Empty;

                        string capabilities = node.SelectSingleNode("@capabilities")?.InnerText ?? string.Empty;

                        parentRfe.Add(new XElement("telecom",
                            new XAttribute("value", value),
                            new XAttribute("use", use),
                            new XAttribute("capabilities", capabilities)));
                    }

                    contactPartyDetailsAll.Add(parentRfe);
                }
            }
            catch (Exception exception)
            {
                // Errors from either the cache path or the fallback path end up here with the
                // localized get-contact-party-details message.
                _engine.HandleError(action, successVariable, errorVariable, reportError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_get_contact_party_details_error"), exception);
            }

            // The result is written after an error too, holding whatever contact elements were
            // added before the failure; DisableFormatting keeps the XML on one line.
            if (!string.IsNullOrEmpty(resultVariable))
            {
                _engine.SetVariableWithIndirection(resultVariable, contactPartyDetailsAll.ToString(SaveOptions.DisableFormatting));
            }
        }
    }
}
