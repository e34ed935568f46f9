/*
 * Builds a lookup of controlled-vocabulary entries, either by scanning folders of CV XML files or
 * by reading a cv.xml written by an earlier run, and can keep the result as this instance's cached
 * CvLookup. InitializeCvMappingXml is the only writer of that cache, and reading CvLookup before a
 * call with skipCacheCreation false throws. Each scanned file is reduced to its canonical version
 * URI, short name and rows of code, status and description. The combined list can be serialized
 * back to cv.xml in the report folder so later runs can reuse it.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    public class CvMappingManager : ICvMappingManager
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CvMappingManager> _logger;
        /// <summary>
        /// Null until InitializeCvMappingXml runs with skipCacheCreation false; the CvLookup getter
        /// throws while it is null.
        /// </summary>
        private CvFileList? _cvLookup;
        private const string StatusActive = "Active";
        /// <summary>
        /// Status values a row must carry, compared case-insensitively, to pass the row filter when
        /// includeCvItemsWithEmptyStatus is false.
        /// </summary>
        private static readonly string[] CommonStatusValues = { StatusActive, "Retired" };
        private const string StatusRetired = "Retired";

        /// <summary>
        /// One serializer for CvFileList serves both the read path and the write path, so cv.xml
        /// round-trips through the same mapping.
        /// </summary>
        private readonly XmlSerializer _cvSerializer = new(typeof(CvFileList));

        public CvMappingManager(IWorkflowEngine engine, ILogger<CvMappingManager> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public CvFileList CvLookup
        {
            // Throws with a localized message instead of returning null, so callers can
            // dereference the result directly.
            get => _cvLookup ?? throw new InvalidOperationException(_engine.Localization.Get("i18n_txt_rpt_application_scope_not_set"));
            private set => _cvLookup = value;
        }

        /// <summary>
        /// Returns the lookup whether or not it is cached; exceptions from reading, scanning or
        /// writing are logged as a warning and rethrown.
        /// </summary>
        public CvFileList InitializeCvMappingXml(IEnumerable<string> cvFolderPaths, bool skipCvXmlCreation, bool skipCacheCreation, string reportPath, bool includeCvItemsWithEmptyStatus)
        {
            try
            {
                var cvXmlFile = Path.Combine(reportPath, "cv.xml");

                CvFileList cvLookup;

                // Reuses cv.xml only when creation is skipped and the file exists; if creation is
                // skipped but the file is missing, the folders are scanned and the result is not
                // written.
                if (skipCvXmlCreation && File.Exists(cvXmlFile))
                {
                    using var sr = new StreamReader(cvXmlFile);
                    cvLookup = new CvFileList(((CvFileList)(_cvSerializer.Deserialize(sr) ?? throw new Exception($"Could not load '{cvXmlFile}'"))).CvFiles);
                }
                else
                {
                    var cvFiles = new List<CvFile>();

                    foreach (var cvFolderPath in cvFolderPaths)
                    {
                        // The search is recursive, and a malformed XML file makes XDocument.Load
                        // throw, which ends the whole call instead of skipping that file.
                        foreach (var cvFile in Directory.GetFiles(cvFolderPath, "*.xml", SearchOption.AllDirectories))
                        {
                            var doc = XDocument.Load(cvFile);
                            var oid = doc.XPathSelectElement("//Identification/CanonicalVersionUri")?.Value;
                            // Files without a CanonicalVersionUri are logged and left out, because
                            // the OID is the key the validators look entries up by.
                            if (oid == null)
                            {
                                _logger.LogWarning("Could not find OID in file '{path}'", cvFile);
                                continue;
                            }

                            // A row passes when includeCvItemsWithEmptyStatus is true, or when its
                            // status is Active or Retired in any casing; a row with no status
                            // element counts as Active and is kept, while a status such as
                            // "Pending" is dropped. The description comes from the first
                            // description or description-eng column.
                            cvFiles.Add(new CvFile
                            {
                                File = cvFile,
                                Oid = oid,
                                ShortName = doc.XPathSelectElement("//Identification/ShortName")?.Value,
                                CvEntries = doc.XPathSelectElements("//Row")
                                    .Where(row => includeCvItemsWithEmptyStatus || CommonStatusValues.Contains(row.XPathSelectElement("Value[@ColumnRef='status']/SimpleValue")?.Value ?? StatusActive,
                                        StringComparer.OrdinalIgnoreCase))
                                    .Select(row =>
                                    {
                                        var status = row.XPathSelectElement("Value[@ColumnRef='status']/SimpleValue")?.Value;
                                        // Example: a row with status "RETIRED" and code "X1" gives
                                        // CodeRetired "X1" and CodeActive null; any other status,
                                        // including none, puts the code in CodeActive.
                                        var isRetired = StatusRetired.Equals(status, StringComparison.OrdinalIgnoreCase);
                                        var c = row.XPathSelectElement("Value[@ColumnRef='code']/SimpleValue")?.Value;
                                        return new CvEntry
                                        {
                                            CodeActive = isRetired ? null : c,
                                            CodeRetired = isRetired ? c : null,
                                            Description = row.XPathSelectElement("Value[@ColumnRef='description' or @ColumnRef='description-eng']/SimpleValue")?.Value
                                        };
                                    })
                                    .ToList()
                            });
                        }
                    }

                    cvLookup = new CvFileList(cvFiles);

                    if (!skipCvXmlCreation)
                    {
                        var emptyNamespaces = new XmlSerializerNamespaces();
                        // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                        // writing its default xsi and xsd namespace declarations on the root
                        // element.
                        emptyNamespaces.Add("", "");
                        using var cvStream = new StreamWriter(cvXmlFile);
                        _cvSerializer.Serialize(cvStream, cvLookup, emptyNamespaces);
                    }
                }

                // With skipCacheCreation true the lookup is only returned, and any lookup cached
                // by an earlier call stays in place.
                if (!skipCacheCreation)
                {
                    CvLookup = cvLookup;
                }

                return cvLookup;
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original exception and its stack for the caller.
                _logger.LogWarning(ex, "Failed to generate CV XML");
                throw;
            }
        }
    }
}
