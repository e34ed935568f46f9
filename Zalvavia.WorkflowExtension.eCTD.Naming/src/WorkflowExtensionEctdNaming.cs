/*
 * Registers the extension's workflow actions through a private dependency-injection container and
 * implements the eCTD naming check those actions run. CheckNamingConventions loads the backbone's
 * naming rules and the index XML, then walks every leaf. For each leaf it decides whether the href
 * stays in the same application and index scope, strips leading ../ folders, and tests the rest
 * against the rule items whose element attribute equals the leaf's parent path. Results are
 * collected in sorted lists keyed by leaf ID, so a repeated ID keeps only its first entry.
 * Failures and, for the reuse check, reused files become report findings only after the walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.Naming
{
    /// <summary>
    /// Entry point the workflow engine loads; it owns the service provider whose singletons the
    /// resolved actions share.
    /// </summary>
    public sealed class WorkflowExtensionEctdNaming : IWorkflowExtension
    {
        /// <summary>
        /// Built in Initialize and disposed in Dispose; it is null until Initialize runs, which the
        /// null-conditional call in Dispose tolerates.
        /// </summary>
        private ServiceProvider _serviceProvider;

        /// <summary>
        /// Registers the engine objects passed in plus a BackboneManager singleton, adds the
        /// workflow actions of this assembly, and returns the actions resolved from the new
        /// container.
        /// </summary>
        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            // Configure services
            var services = new ServiceCollection();
            services.AddSingleton(engine);
            services.AddSingleton(lockProvider);
            services.AddSingleton<IBackboneManager, BackboneManager>();
            services.AddSingleton(loggerFactory);
            // AddLogging only adds its own logger factory when none is registered, so loggers come
            // from the engine's factory registered above.
            services.AddLogging();
            services.AddWorkflowActions(typeof(WorkflowExtensionEctdNaming).Assembly);

            // build a service provider
            _serviceProvider = services.BuildServiceProvider();

            // resolve actions
            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        public void Cleanup()
        {
        }

        public int GetMaxThreads()
        {
            return -1;
        }

        public void InitializeThread(object param)
        {
        }

        public void FinalizeThread(object param)
        {
        }

        public void Dispose()
        {
            // The provider disposes services it created itself; the engine, lock provider and
            // logger factory were registered as ready instances and are not disposed by it.
            _serviceProvider?.Dispose();
        }

        /// <summary>
        /// Runs one kind of naming check on an index file and writes findings through
        /// engine.Reporting. Failures are reported for files, extensions, folders, fullpath and
        /// foldersandfileswherenofilesareallowed; reused files are reported only when checkType is
        /// reuse. includeCrossApplication lists leaves from other applications as reused even when
        /// they are not in another folder structure.
        /// </summary>
        internal static void CheckNamingConventions(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger logger, IWorkflowAction action, string backboneKey, string indexFile, bool ignoreDtd, CheckType checkType, bool includeCrossApplication = false)

        {
            XmlDocument xmlDocNaming;

            // Each list maps a leaf ID, or a fresh GUID plus ? when the leaf has none, to text.
            // SortedList.Add throws on a repeated key, the empty catches below swallow it, and the
            // first leaf with a given ID wins. reportedNotInSet holds passing hrefs,
            // reportedNotMatched and reportedNotMatchedElem hold failures and their report lines,
            // reportedFilenameReUsed holds raw hrefs seen in this application, and reportedReUsed
            // holds reuse lines.
            var reportedNotInSet = new SortedList();
            var reportedNotMatched = new SortedList();
            var reportedNotMatchedElem = new SortedList();
            var reportedReUsed = new SortedList();
            var reportedFilenameReUsed = new SortedList();

            // Sequence of the current application, 0000 if unset; a linked file's sequence is
            // compared with it as a string, e.g. 0003 sorts before 0010 because both have four
            // digits.
            var lastAppSequence = engine.GetVariable("r_app_sequence", "0000");

            try
            {
                xmlDocNaming = backboneManager.LoadValidatorNamingFile(backboneKey);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Could not load naming file from {0} and {1}", engine.Config.ConfigPath, backboneKey);
                xmlDocNaming = null;
            }

            // A thrown load and a null result are reported the same way: the finding names the
            // naming file from the backbone definition, or ? if the key is unknown, and the check
            // stops.
            if (xmlDocNaming == null)
            {
                engine.Reporting.AddFinding(action, null, null, engine.Localization.AddWrapper("i18n_txt_rpt_naming_could_not_load_naming_file"), true, false, false, [
                    engine.Profile.GetBackboneDefinitions().TryGetValue(backboneKey, out var backbone) ? backbone.NamingFile : "?"
                ]);
                return;
            }


            // Both loads receive !ignoreDtd, so ignoreDtd switches off their DTD handling; the
            // namespace manager has to resolve the xxx, xlink and any prefixes used in the queries
            // below.
            var xmlDocIndexFile = engine.GetXmlDocument(indexFile, !ignoreDtd, null);
            var nsmgr = engine.GetXmlNameSpaceManager(indexFile, !ignoreDtd, null);

            if (nsmgr == null || xmlDocIndexFile == null)
            {
                engine.Reporting.AddFinding(action, null, null, engine.Localization.AddWrapper("i18n_rpt_cannot_load_index_file"), false, false, false, [
                    indexFile
                ]);
                return;
            }

            // Every leaf element anywhere in the index, in document order.
            var hLeaves = xmlDocIndexFile.SelectNodes("//xxx:leaf", nsmgr);


            var leafCnt = hLeaves.Count;
            var subLeafCnt = 0;
            var leafNumber = 0;
            foreach (XmlNode leaf in hLeaves)
            {
                // Progress is reported only for indexes with more than 100 leaves, and then on
                // every 31st leaf: subLeafCnt reaches 31 on leaves 31, 62, 93 and so on, and is
                // reset there. With 250 leaves the texts are 31/250, 62/250 up to 248/250.
                if (leafCnt > 100)
                {
                    subLeafCnt++;
                    leafNumber++;
                    if (subLeafCnt > 30)
                    {
                        engine.SetProgressText(action, new Progress
                        {
                            Message = leafNumber + "/" + leafCnt,
                            Current = leafNumber,
                            Total = leafCnt
                        }, null);
                        subLeafCnt = 0;
                    }
                }

                var href = XmlHelper.GetXmlValue(leaf, "@xlink:href", nsmgr, "");
                if (string.IsNullOrEmpty(href))
                {
                    continue;
                }

                // The full index path is passed because IsInSameIndexFileScope resolves the href
                // against its directory and tests it for an m1 folder.
                var isInSameApplication = IsInSameIndexFileScope(engine, backboneManager, logger, href, Path.GetFullPath(indexFile));

                var inOtherFolderStructure = false;


                // Sequence of the linked file, taken from its resolved path; it is used only by
                // the other-folder-structure test below.
                var seq = IO.GetSequenceFromFilePath(engine, backboneManager.BuildFullPath(Path.GetDirectoryName(indexFile), href, false), null, null);

                try
                {
                    // The last argument is true for leaves outside this application's scope; a
                    // throw here leaves the flag false.
                    inOtherFolderStructure = backboneManager.IsFileInContextFolder(backboneManager.BuildFullPath(Path.GetDirectoryName(indexFile), href, false), engine.GetVariable<string>("r_app_path"), !isInSameApplication);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Error in CheckNamingConventions, checking isInSameApplication 1");
                }

                try
                {
                    // Each step can only clear the flag: the linked sequence must not be later
                    // than lastAppSequence, the href must be relative, and resolving it with the
                    // last argument true must give a non-empty path. A throw keeps the value
                    // reached before the failing step.
                    inOtherFolderStructure = inOtherFolderStructure && seq.CompareTo(lastAppSequence) <= 0;
                    inOtherFolderStructure = inOtherFolderStructure && !PathsHelper.IsPathRooted(href.Replace('/', Path.DirectorySeparatorChar));
                    inOtherFolderStructure = inOtherFolderStructure && (!string.IsNullOrEmpty(backboneManager.BuildFullPath(Path.GetDirectoryName(indexFile), href, true)));
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Error in CheckNamingConventions, checking isInSameApplication 2");
                }

                // origHref keeps the href as written for reuse lines and the duplicate-href test;
                // href becomes the core part used for rule matching and for comparing passing and
                // failing leaves.
                var origHref = href;


                href = GetCorePartHref(href);

                // An href made only of ../ steps reduces to an empty string, so the leaf is
                // skipped.
                if (href.Length == 0)
                {
                    continue;
                }

                bool ok;

                // The extension check ignores scope, while the naming check lets every leaf
                // outside this application pass, so only local hrefs can fail it. Strict naming
                // comes from the backbone definition and changes how wildcards become regexes.
                if (checkType.Equals(CheckType.extensions))
                {
                    ok = CheckSingleHrefExtension(href, leaf, xmlDocNaming);
                }
                else
                {
                    ok = CheckSingleHrefNaming(logger, href, leaf, nsmgr, xmlDocNaming,
                        engine.Profile.GetBackboneDefinitions()[backboneKey].IsStrictNaming,
                        checkType) || !isInSameApplication;
                }


                // Cross-application reuse: a leaf from another application is listed when it lies
                // in another folder structure or includeCrossApplication is set, unless its parent
                // is the m1-administrative-information-and-prescribing-information element. Each
                // line reads href <=== [ID] context.
                if (!isInSameApplication && (inOtherFolderStructure || includeCrossApplication) &&
                    !leaf.ParentNode.Name.Equals("m1-administrative-information-and-prescribing-information"))
                {
                    try
                    {
                        reportedReUsed.Add(XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?"), origHref + " <=== [" + XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?") + "] " + GetReusedFileContext(leaf, nsmgr));
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // Same-application reuse: a raw href already recorded for an earlier leaf means
                // one file is linked twice, so both the current leaf and the earlier leaf are
                // listed.
                if (isInSameApplication && !checkType.Equals(CheckType.extensions))
                {
                    if (reportedFilenameReUsed.ContainsValue(origHref))
                    {
                        try
                        {
                            reportedReUsed.Add(XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?"), origHref + " <=== [" + XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?") + "] " + GetReusedFileContext(leaf, nsmgr));
                        }
                        catch
                        {
                            // ignored
                        }

                        var reusedFileContext = "";
                        // The earlier leaf is found again by the ID stored with its href;
                        // IndexOfValue gives the first leaf that recorded it. When that key was a
                        // generated GUID, no element matches and the else branch runs.
                        var reUsedParentNode = xmlDocIndexFile.SelectSingleNode(string.Format("//xxx:leaf[@ID='{0}']", (string)reportedFilenameReUsed.GetKey(reportedFilenameReUsed.IndexOfValue(origHref))), nsmgr);
                        if (reUsedParentNode != null)
                        {
                            try
                            {
                                reusedFileContext = GetReusedFileContext(reUsedParentNode, nsmgr);
                            }
                            catch
                            {
                                // ignored
                            }

                            try
                            {
                                reportedReUsed.Add(XmlHelper.GetXmlValue(reUsedParentNode, "@ID", nsmgr, Guid.NewGuid() + "?"), origHref + " <=== [" + XmlHelper.GetXmlValue(reUsedParentNode, "@ID", nsmgr, Guid.NewGuid() + "?") + "] " + reusedFileContext);
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                        else
                        {
                            // The earlier leaf cannot be identified, so the line gets a fresh GUID
                            // key, [???] instead of an ID and an empty context.
                            reportedReUsed.Add(Guid.NewGuid() + "?", origHref + " <=== [???]" + reusedFileContext);
                        }
                    }

                    try
                    {
                        // The href is recorded after the duplicate test, so a leaf is never
                        // compared with itself; a repeated ID keeps the first href.
                        reportedFilenameReUsed.Add(XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?"), origHref);
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // A failing leaf gets a plain href entry and a report line; a passing leaf goes to
                // reportedNotInSet.
                if (!ok)
                {
                    try
                    {
                        reportedNotMatched.Add(XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?"), href);
                    }
                    catch
                    {
                        // ignored
                    }

                    try
                    {
                        if (checkType.Equals(CheckType.extensions))
                        {
                            reportedNotMatchedElem.Add(XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?"), GetReusedFileContext(leaf, nsmgr) + " " + engine.Localization.Get("i18n_txt_rpt_leaf_elem_error2") + href);
                        }
                        else
                        {
                            reportedNotMatchedElem.Add(XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?"), GetReusedFileContext(leaf, nsmgr) + " " + engine.Localization.Get("i18n_txt_rpt_leaf_elem_error") + href);
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
                else
                {
                    try
                    {
                        reportedNotInSet.Add(XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, Guid.NewGuid() + "?"), href);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            // A naming failure is dropped when the same core href passed on another leaf, e.g. if
            // two leaves link m2/a.pdf and one passes, neither is reported; extension failures are
            // always reported. reuse is absent from the type test, so its failures are gathered
            // but never reported.
            foreach (var key in reportedNotMatched.Keys)
            {
                if (!reportedNotInSet.ContainsValue(reportedNotMatched[key]) || checkType.Equals(CheckType.extensions))
                {
                    if (checkType.Equals(CheckType.files) || checkType.Equals(CheckType.extensions) || checkType.Equals(CheckType.folders) || checkType.Equals(CheckType.fullpath) || checkType.Equals(CheckType.foldersandfileswherenofilesareallowed))
                    {
                        var reportedLine = reportedNotMatchedElem[key];
                        // The indexer returns null when no report line was stored for this ID,
                        // e.g. because GetReusedFileContext threw.
                        if (reportedLine == null)
                        {
                            continue;
                        }

                        // The finding text is the index path with the application path removed,
                        // and the stored line is its argument.
                        engine.Reporting.AddFinding(action, null, null, engine.RemoveAppPathFromPath(indexFile), false, false, false, [(string)reportedLine]);
                    }
                }
            }

            // Lines start with the href, so sorting by text puts all entries for one file next to
            // each other, whatever the leaf IDs.
            if (reportedReUsed.Count > 0 && checkType.Equals(CheckType.reuse))
            {
                List<string> lines = [];
                foreach (var line in reportedReUsed.Values)
                {
                    lines.Add((string)line);
                }

                lines.Sort();

                foreach (var line in lines)
                {
                    engine.Reporting.AddFinding(action, null, null, engine.RemoveAppPathFromPath(indexFile), false, false, false, [line]);
                }
            }
        }


        /// <summary>
        /// True only when the resolved href lies under both the sequence path and the application
        /// path and is on the same side of an m1 folder as the index file. E.g. index
        /// .../0002/m1/eu/eu-regional.xml with href ../../m2/a.pdf, once resolved to
        /// .../0002/m2/a.pdf, has no m1 folder and gives false. Any exception is logged and returns
        /// returnTrueForInvalidPath, which CheckNamingConventions leaves false.
        /// </summary>
        private static bool IsInSameIndexFileScope(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger logger, string strHref, string strIndexFile, bool returnTrueForInvalidPath = false)
        {
            try
            {
                if (string.IsNullOrEmpty(strHref))
                {
                    return false;
                }

                // Hrefs use / as in XML links; converting first lets the rooted test and the m1
                // test work with platform separators.
                strHref = strHref.Replace('/', Path.DirectorySeparatorChar);
                var strDirIndexFile = Path.GetDirectoryName(strIndexFile);
                var fullHref = strHref;

                // If path resolution throws, fullHref stays the raw href and then fails the prefix tests
                // below.
                if (!PathsHelper.IsPathRooted(fullHref))
                {
                    try
                    {
                        fullHref = backboneManager.BuildFullPath(strDirIndexFile, strHref, false);
                        fullHref = Path.GetFullPath(fullHref);
                    }
                    catch
                    {
                        // ignored
                    }
                }


                // Both prefix tests ignore case; an href that resolves outside the current
                // sequence folder or the application folder is out of scope.
                if (!fullHref.StartsWith(engine.GetVariable<string>("r_sequence_path_backslash"), StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }

                if (!fullHref.StartsWith(engine.GetVariable<string>("r_app_path"), StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }


                // An index file inside an m1 folder keeps only m1 targets in scope, and any other
                // index keeps only targets outside m1.
                var mPart = $"{Path.DirectorySeparatorChar}{"m1"}{Path.DirectorySeparatorChar}";

                if (strIndexFile.Contains(mPart))
                {
                    return fullHref.Contains(mPart);
                }

                return !fullHref.Contains(mPart);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error checking file location");
                return returnTrueForInvalidPath;
            }
        }

        /// <summary>
        /// Removes each leading ../ and then as many following folders. E.g. ../0001/m2/a.pdf
        /// becomes 0001/m2/a.pdf with one step counted, then m2/a.pdf. When no / is left, IndexOf
        /// gives -1 and the slice keeps the whole string.
        /// </summary>
        private static string GetCorePartHref(string strHref)
        {
            var downlevelCount = 0;

            while (strHref.StartsWith("../"))
            {
                var idx = strHref.IndexOf('/');
                strHref = strHref[(idx + 1)..];
                downlevelCount++;
            }

            for (; downlevelCount > 0; downlevelCount--)
            {
                var idx = strHref.IndexOf('/');
                strHref = strHref[(idx + 1)..];
            }

            return strHref;
        }


        /// <summary>
        /// Tests the href's folder part against the path rules and its file name against the file
        /// rules of the items whose element attribute equals the leaf's parent path. folders and
        /// foldersandfileswherenofilesareallowed return the folder result, fullpath needs both
        /// parts, files tests only the name, and any other check type returns false.
        /// </summary>
        private static bool CheckSingleHrefNaming(ILogger logger, string strHref, XmlNode leaf, XmlNamespaceManager nsmgr, XmlDocument xmlDocNaming, bool isStrictNamingMode, CheckType check)
        {
            Regex re;
            // Removing every /node-extension and /study step lets leaves inside these wrappers
            // match the item of their enclosing path.
            var elementPath = Zalvavia.Workflow.Common.XmlHelper.GetAbsoluteNodePath(leaf.ParentNode, false);

            elementPath = elementPath.Replace("/node-extension", "");
            elementPath = elementPath.Replace("/study", "");

            var matched = false;

            var homeDir = "";

            // Optional home attribute on the rules root; its text is cut out of each path rule
            // before conversion.
            var nHomeDirVar = xmlDocNaming.DocumentElement.SelectSingleNode("@home");
            if (nHomeDirVar != null)
            {
                homeDir = nHomeDirVar.InnerText;
            }


            XmlNodeList nl;
            Match match;
            string patternFolders;
            // Folder part: the first path rule that matches ends the loop; when none matches, or
            // no item exists for the element, the href fails.
            if (check.Equals(CheckType.folders) || check.Equals(CheckType.fullpath) || check.Equals(CheckType.foldersandfileswherenofilesareallowed))
            {
                nl = xmlDocNaming.DocumentElement.SelectNodes("item[@element='" + elementPath + "']/@path");

                foreach (XmlNode nPath in nl)
                {
                    if (nPath != null)
                    {
                        var pathRule = nPath.InnerText;

                        // {{xpath}} placeholders are filled from the leaf before the rule becomes
                        // a regex.
                        pathRule = ResolveContainedXPath(logger, leaf, nsmgr, pathRule);

                        pathRule = pathRule.Replace('\\', '/');

                        if (homeDir.Length > 0)
                        {
                            homeDir = homeDir.Replace('\\', '/');

                            pathRule = pathRule.Replace(homeDir, "");
                        }


                        if (!pathRule.EndsWith('/'))
                        {
                            if (pathRule.Contains('/'))
                            {
                                patternFolders = pathRule;

                                if (isStrictNamingMode)
                                {
                                    if (patternFolders.EndsWith("/**"))
                                    {
                                        patternFolders = patternFolders[..^2] + "(([a-z0-9-]{1,}/)+|)";
                                    }

                                    if (patternFolders.EndsWith("/*"))
                                    {
                                        patternFolders = patternFolders[..^1] + "([a-z0-9-]{1,}/|)";
                                    }

                                    patternFolders = patternFolders.ReplaceOrphanedHyphensAndEmptyFolders();

                                    // Strict mode keeps a remaining * inside one folder name; the
                                    // lax replacement also allows /, so a * may span folders.
                                    patternFolders = patternFolders.Replace("*", "[a-z0-9-]{0,}");
                                }
                                else
                                {
                                    patternFolders = patternFolders.ReplaceOrphanedHyphensAndEmptyFolders();

                                    patternFolders = patternFolders.Replace("*", "[a-z0-9-/]{0,}");
                                }
                            }
                            else
                            {
                                patternFolders = "[a-z0-9-/]{1,}";
                            }

                            // The regex is always anchored at the start but only at the end in
                            // strict mode, so a lax rule also accepts folders below the matched
                            // prefix.
                            re = new Regex("^" + patternFolders + (isStrictNamingMode ? "$" : ""));
                        }
                        else
                        {
                            string pathsPatternReg;
                            if (isStrictNamingMode)
                            {
                                pathsPatternReg = pathRule.ReplaceOrphanedHyphensAndEmptyFolders();

                                pathsPatternReg = pathsPatternReg.Replace("*", "[a-z0-9-]{0,}");
                            }
                            else
                            {
                                pathsPatternReg = pathRule.ReplaceOrphanedHyphensAndEmptyFolders();

                                pathsPatternReg = pathsPatternReg.Replace("*", "[a-z0-9-/]{0,}");
                            }

                            re = new Regex("^" + pathsPatternReg + (isStrictNamingMode ? "$" : ""));
                        }

                        // Only the folder part is tested: the text up to and including the last /,
                        // or an empty string when the href has none.
                        match = re.Match(strHref[..(strHref.LastIndexOf('/') + 1)]);
                        if (match.Success)
                        {
                            var filename = "";
                            try
                            {
                                // File attribute of the same item; when it is missing, filename
                                // stays empty.
                                filename = nPath.SelectSingleNode("..")!.Attributes!["file"]!.Value;
                            }
                            catch
                            {
                                // ignored
                            }

                            // A - file rule under foldersandfileswherenofilesareallowed marks a
                            // folder that may hold no files, so a match there fails the href and
                            // stops the search; for other checks the match passes.
                            if (!filename.Equals("-") || !check.Equals(CheckType.foldersandfileswherenofilesareallowed))
                            {
                                matched = true;
                                break;
                            }

                            matched = false;
                            break;
                        }

                        // Each path rule that did not match is logged at information level as its
                        // regex.
                        logger.LogInformation(re.ToString());
                    }
                }

                if (!matched)
                {
                    return false;
                }
            }

            // files and fullpath continue to the file-name rules; the folder checks end here with
            // the folder result.
            if (!check.Equals(CheckType.files) && !check.Equals(CheckType.fullpath))
            {
                return matched;
            }

            // File part: the first file rule whose regex matches the name after the last / passes
            // the href, and an item with an empty file attribute passes it at once.
            nl = xmlDocNaming.DocumentElement.SelectNodes("item[@element='" + elementPath + "']/@file");
            foreach (XmlNode nPath in nl)
            {
                if (nPath != null)
                {
                    if (nPath.InnerText.Length > 0)
                    {
                        patternFolders = nPath.InnerText;

                        patternFolders = ResolveContainedXPath(logger, leaf, nsmgr, patternFolders);

                        // * becomes any run of characters other than ?*:/|<>, and - becomes ^$,
                        // which only an empty name matches. Other rules are used as written and
                        // are not anchored, so a match anywhere in the name is enough.
                        switch (patternFolders)
                        {
                            case "*":
                                patternFolders = "[^?*:/|<>]{0,}";
                                break;
                            case "-":
                                patternFolders = patternFolders.Replace("-", "^$");
                                break;
                        }

                        re = new Regex(patternFolders);

                        var idx = strHref.LastIndexOf('/');
                        if (idx >= 0)
                        {
                            match = re.Match(strHref[(idx + 1)..]);
                        }
                        else
                        {
                            match = re.Match(strHref);
                        }
                    }
                    else
                    {
                        return true;
                    }

                    if (match.Success)
                    {
                        return true;
                    }
                }
            }

            // With file rules present and none matching the result is false; when no item carries
            // a file rule it is true.
            if (nl != null)
            {
                return nl.Count == 0;
            }

            return true;
        }


        private static string ResolveContainedXPath(ILogger logger, XmlNode nRef, XmlNamespaceManager nsmgr, string s)
        {
            var xpathRef = "";
            var xpathContainer = "";
            while (s.IndexOf("{{", StringComparison.Ordinal) >= 0)
            {
                var idxStart = s.IndexOf("{{", StringComparison.Ordinal);
                try
                {
                    if (idxStart >= 0)
                    {
                        // A missing }} makes Substring throw, and a placeholder that selects no
                        // node throws on InnerText; both end in the catch.
                        xpathContainer = s.Substring(idxStart, s.IndexOf("}}", StringComparison.Ordinal) - idxStart + 2);
                        xpathRef = xpathContainer[2..^2];
                    }

                    if (!string.IsNullOrEmpty(xpathRef))
                    {
                        s = s.Replace(xpathContainer, nRef.SelectSingleNode(xpathRef, nsmgr)!.InnerText);
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "ResolveContainedXPath: {0}", s);
                    return s;
                }
            }

            return s;
        }


        /// <summary>
        /// Tests only the file name against the first item for the leaf's element path. A missing
        /// item, an empty file rule, * or - all pass; any other rule is an unanchored regex, e.g.
        /// \.pdf$ passes m2/a.pdf because a.pdf matches.
        /// </summary>
        private static bool CheckSingleHrefExtension(string strHref, XmlNode leaf, XmlDocument xmlDocNaming)
        {
            var elementPath = XmlHelper.GetAbsoluteNodePath(leaf.ParentNode, false);

            elementPath = elementPath.Replace("/node-extension", "");
            elementPath = elementPath.Replace("/study", "");

            var nodeAttributes = xmlDocNaming.DocumentElement.SelectSingleNode("item[@element='" + elementPath + "']/@file");
            if (nodeAttributes == null)
            {
                return true;
            }

            if (nodeAttributes.InnerText.Length <= 0)
            {
                return true;
            }

            var patternFolders = nodeAttributes.InnerText;

            if (patternFolders.Equals("*"))
            {
                return true;
            }

            if (patternFolders.Equals("-"))
            {
                return true;
            }

            var re = new Regex(patternFolders);

            var idx = strHref.LastIndexOf('/');
            var match = re.Match(idx >= 0 ? strHref[(idx + 1)..] : strHref);

            return match.Success;
        }

        /// <summary>
        /// Report context for a leaf: under node-extension it is that element name, its title (or
        /// ?) and the leaf's absolute path; otherwise it is just the parent element name.
        /// </summary>
        private static string GetReusedFileContext(XmlNode leaf, XmlNamespaceManager nsmgr)
        {
            return leaf.ParentNode.Name.Equals("node-extension")
                ? $"{leaf.ParentNode.Name} ({XmlHelper.GetXmlValue(leaf.ParentNode, "any:title", nsmgr, "?")})  {XmlHelper.GetAbsoluteNodePath(leaf, false)}"
                : leaf.ParentNode.Name;
        }
    }
}
