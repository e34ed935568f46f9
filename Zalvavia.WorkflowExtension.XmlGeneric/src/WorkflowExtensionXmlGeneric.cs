/*
 * Provides a workflow extension. Initialize builds a dependency-injection container from the
 * host's engine, lock provider and logger factory plus one shared BackboneManager, then returns
 * the workflow actions resolved from it; Dispose releases that container. The static methods run
 * XPath queries over a caller-supplied XPathNavigator and XmlNamespaceManager: they detect
 * repeated node values, compare selected values against a regex or relation, join several XPath
 * values per node, collect node markup and write tab-separated rows. Whenever a finding arises it
 * goes to engine.Reporting unless hideFindings is set, and its text is appended to a variable
 * either way, mostly built by backboneManager.GetFindingsHelpInfo. Paths that run another item
 * store the calling activity's Guid in r_invoke_item_context_activity around RunItem and then
 * clear it.
 */
namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    using Backbones;
    using Common;
    using Engine.ExtensionContracts.v1;
    using Engine.ExtensionContracts.v1.Utilities;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.XPath;

    public sealed class WorkflowExtensionXmlGeneric : IWorkflowExtension, IDisposable
    {
        /// <summary>
        /// Null until Initialize runs. This instance owns the provider and releases it in Dispose.
        /// </summary>
        private ServiceProvider? _serviceProvider;
        #region Initialization and Cleanup

        /// <summary>
        /// The host's engine, lock provider and logger factory are registered as existing
        /// instances, so every action resolved from the container receives those same objects. The
        /// return value is every IWorkflowExtensionAction the container can resolve.
        /// </summary>
        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            var sc = new ServiceCollection();
            sc.AddSingleton<IWorkflowEngine>(engine);
            sc.AddSingleton<ILockProvider>(lockProvider);
            sc.AddSingleton<ILoggerFactory>(loggerFactory);

            // One BackboneManager instance is shared by all actions built from this container.
            sc.AddSingleton<IBackboneManager, BackboneManager>();

            // AddLogging only adds a default ILoggerFactory when none is registered, so the host's
            // factory stays in place. The call also makes ILogger<T> resolvable through that
            // factory.
            sc.AddLogging();

            // The actions returned below are whatever AddWorkflowActions registers for this
            // assembly.
            sc.AddWorkflowActions(typeof(WorkflowExtensionXmlGeneric).Assembly);
            _serviceProvider = sc.BuildServiceProvider();
            // The actions are created here, when GetServices enumerates them from the freshly
            // built provider.
            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        public void Cleanup()
        {
        }

        public int GetMaxThreads()
        {
            return -1;
        }

        public void InitializeThread(object? param)
        {
        }

        public void FinalizeThread(object? param)
        {
        }

        /// <summary>
        /// Does nothing if Initialize never ran. Disposing the provider disposes disposable
        /// services the container created itself, such as singletons it constructed. It does not
        /// dispose the engine, lock provider or logger factory, because those were registered as
        /// existing instances.
        /// </summary>
        public void Dispose()
        {
            _serviceProvider?.Dispose();
        }
        #endregion


        #region Public IWorkflowEngine handler methods
        /// <summary>
        /// Handles CheckUniqueness action. Checks the uniqueness of the nodes, defined by the provided XPath
        /// </summary>
        /// <param name="action">Calling action</param>
        /// <param name="engine">Workflow Engine instance</param>
        /// <param name="xPath">XPath of the elements that need to be checked for uniqueness</param>
        /// <param name="hideFindings">Should findings be hidden?</param>
        /// <param name="findingsHelp">Optional notification to be shown when findings</param>
        /// <param name="saveResultTo">The name of the variable to store the extracted data.</param>
        /// <param name="databaseSubjectCode">[Optional] Used by XI triage logic to match the findings and suppress them for not applicable areas.</param>
        /// <param name="databaseItemId">[Optional] Used by XI triage logic to match the findings to historical ones and prioritize their display.</param>
        /// <param name="databaseItemType">[Optional] Used by XI triage logic to identify the source check (severity and/or confidence change)</param>
        /// <param name="filePath">Optional value. Used for parent workflows to log an internal call contexts and its arguments.</param>
        public static void CheckUniqueness(
            IWorkflowAction action,
            IWorkflowEngine engine,
            IBackboneManager backboneManager,
            XPathNavigator navigator,
            XmlNamespaceManager namespaceManager,
            string xPath,
            bool hideFindings,
            string findingsHelp,
            string databaseSubjectCode,
            string databaseItemId,
            string databaseItemType,
            string saveResultTo,
            string? filePath = null)
        {
            // The file-path prefix goes only into the text stored in saveResultTo; the reported
            // finding keeps the plain findingsHelp. For example, filePath "a.xml" with help "Id"
            // gives "a.xml:Id".
            var findingsHelpWithContext =  string.IsNullOrEmpty(filePath) ? findingsHelp: filePath + ":" + findingsHelp;
            var controlString = string.Empty;
            // Holds the string values already seen. HashSet<string> compares ordinally and
            // case-sensitively, so "A" and "a" are both treated as unique.
            var uniqueNodes = new HashSet<string>();
            var iterator = navigator.Select(xPath, namespaceManager);
            while (iterator.MoveNext())
            {
                // XPathNavigator.ToString returns the node's string value, which is the
                // concatenated text of its descendants and excludes attributes. Two elements with
                // equal text but different attributes therefore count as duplicates.
                controlString = iterator.Current!.ToString();
                // The first occurrence is never flagged. For values A, B, A, A, the second and
                // third A each produce a finding, so n copies give n-1 findings.
                if (uniqueNodes.Contains(controlString))
                {
                    //finding:
                    if (!hideFindings)
                    {
                        // The reported text uses the wrapped localized label followed by the
                        // value, and it passes the database codes for triage. The text added to
                        // saveResultTo below uses the unwrapped label (GetWithDefault), the
                        // path-prefixed help and null codes. That variable is written even when
                        // hideFindings is true.
                        var findingsHelpInfo = backboneManager.GetFindingsHelpInfo(iterator.Current!, namespaceManager, findingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, out var findingDtoX, false, engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_duplicates_found", "Duplicate(s) found for:") + controlString);
                        engine.Reporting.AddFinding(action, findingDtoX, null, "", false, false, false, new[] { findingsHelpInfo });
                    }
                    //Save to Variable:
                    engine.AddTextToVariable(saveResultTo, backboneManager.GetFindingsHelpInfo(iterator.Current!, namespaceManager, findingsHelpWithContext, null, null, null, out _, true,
                        engine.Localization.GetWithDefault("i18n_txt_rpt_error_duplicates_found", "Duplicate(s) found for:") + controlString));
                }
                else
                {
                    // Only first occurrences reach the set, so later copies are compared against
                    // them.
                    uniqueNodes.Add(controlString);
                }
            }
        }


        /// <summary>
        /// Check nodes/values assuring the XPath and the compare to value
        /// </summary>
        /// <param name="action">Calling action</param>
        /// <param name="engine">Workflow Engine instance</param>
        /// <param name="file">The XML file with present location in the file system and repository id.</param>
        /// <param name="xPath">XPath to the node to be checked.</param>
        /// <param name="customValue">Value to be compared to the evaluated values.</param>
        /// <param name="customValueUnhandled">Unchanged value to be compared to the evaluated values. [custom_enum] value is not translated.</param>
        /// <param name="customRelation">The logical relation between the xPath and custom value.</param>
        /// <param name="xPathExtEnum">[Optional/Enumerators only] XPath referencing node within the Workflow Engine configuration.</param>
        /// <param name="saveResultTo">The name of the variable to store the extracted data. If empty nothing is saved.</param>
        /// <param name="findingsHelp">Optional notification to be shown when findings, applicable to nodeset and number only.</param>
        /// <param name="concatChars">[Optional] Charachters to concatenate evaluated value with the new evaluated value.</param>
        /// <param name="hideFindings">Should findings be hidden.</param>
        /// <param name="databaseSubjectCode">[Optional with the xPathExtEnum only] Used by XIv3 tracker DB.</param>
        /// <param name="databaseItemId">[Optional with the xPathExtEnum only] Used by XIv3 tracker DB.</param>
        /// <param name="databaseItemType">[Optional with the xPathExtEnum only] Used by XIv3 tracker DB.</param>
        public static void CheckXPathValue(IWorkflowAction action,
                                           IWorkflowEngine engine,
                                           IBackboneManager backboneManager,
                                           ILogger logger,
                                           XPathNavigator navigator,
                                           XmlNamespaceManager namespaceManager,
                                           string file,
                                           string xPath,
                                           string customValue,
                                           string customValueUnhandled,
                                           string customRelation,
                                           string xPathExtEnum,
                                           string saveResultTo,
                                           string findingsHelp,
                                           string concatChars,
                                           bool hideFindings,
                                           string saveErrorTo,
                                           string databaseSubjectCode,
                                           string databaseItemId,
                                           string databaseItemType)
        {
            // The result of TryParse is ignored, so an unrecognized or empty relation leaves op at
            // default(CustomRelation) instead of failing. Parsing ignores case, so "match" yields
            // Match.
            Enum.TryParse(customRelation, true, out CustomRelation op);
            // "^$" matches only the empty string. This pattern stays in effect when customValue is
            // a [custom_enum marker, which comparisons delegate to the backbone manager.
            var rex = new Regex("^$");

            // The expression is compiled once to learn its return type. Each case below evaluates
            // it differently and reports in its own format.
            var xPathCompiledExpression = navigator.Compile(xPath);

            switch (xPathCompiledExpression.ReturnType)
            {
                // customValue and the relation play no part in this case: the boolean expression
                // itself is the test, for example count(//item) > 0.
                case XPathResultType.Boolean:
                    {
                        // A false result reports the file as a finding and appends it to
                        // saveErrorTo; saveResultTo receives the evaluated result.
                        var xPathValue = (bool)navigator.Evaluate(xPathCompiledExpression.Expression, namespaceManager);
                        if (!xPathValue)
                        {
                            var finding = engine.RemoveAppPathFromPath(file);
                            if (!hideFindings)
                            {
                                engine.Reporting.AddFinding(action, null, null, engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE), false, false, false, new[] { finding });
                            }
                            // The cleaned file path is appended to saveErrorTo even when the
                            // finding is hidden.
                            engine.AddTextToVariable(saveErrorTo, finding);
                        }
                        if (!string.IsNullOrEmpty(saveResultTo))
                        {
                            // Stores a typed bool, unlike the other cases, which store strings.
                            engine.SetVariable(saveResultTo, xPathValue);
                        }
                        break;
                    }
                case XPathResultType.NodeSet:
                    {
                        // The original string xPath is selected again, this time with the
                        // namespace manager, so that each selected node can be visited.
                        var iterator = navigator.Select(xPath, namespaceManager);

                        // The regex is built once unless it would be rebuilt per node or the
                        // comparison is enumeration-based. An invalid pattern makes the Regex
                        // constructor throw ArgumentException before any node is visited.
                        if (!customValue.StartsWith("[custom_enum") && !customValue.Contains("{{xpath:"))
                        {
                            rex = new Regex(customValue);
                        }

                        var iCounter = 0;
                        while (iterator.MoveNext())
                        {

                            var xPathValue = iterator.Current!.ToString();
                            // The template is resolved against each node. For example,
                            // "^{{xpath:@id}}$" on a node with id 7 becomes "^7$". The substituted
                            // text is not escaped, so characters such as '.' act as regex syntax.
                            if (customValue.Contains("{{xpath:"))
                            {
                                rex = new Regex(ResolveRelativeXPaths(logger, customValue, iterator.Current!));
                            }

                            var xPathExtEnumResolved = XmlHelper.ResolveExtNodeReference(xPathExtEnum, iterator.Current!, namespaceManager);
                            // With Invoke the comparison is skipped and every node goes to the
                            // save branch. For other relations, a failed comparison builds a
                            // finding. The logged node text is the OuterXml when it is under 1000
                            // characters and the node name otherwise.
                            if (!op.Equals(CustomRelation.Invoke) && !CompareToCustomValue(backboneManager, rex, xPathValue, xPathExtEnumResolved, op, customValueUnhandled))
                            {
                                //Create custom finding
                                var nodeToLog = iterator.Current.OuterXml.Length < 1000 ? iterator.Current.OuterXml : iterator.Current.Name;
                                var finding = "";
                                // iCounter counts only failing nodes, so numbering is consecutive
                                // among findings: if nodes 1 and 3 fail they get "[01] " and "[02]
                                // ". XPathNodeIterator.Count is the size of the whole selection,
                                // so a single-node selection gets no prefix. The "00" format pads
                                // to at least two digits, and 100 prints as "100".
                                iCounter++;
                                if (iterator.Count > 1 && !findingsHelp.StartsWith("^ "))
                                {
                                    finding = "[" + iCounter.ToString("00") + "] ";
                                }
                                var findingsHelpTemp = findingsHelp.StartsWith("^ ") ? findingsHelp[2..] : findingsHelp;   //Skip [^] from the findingsHelp - it is a flag to have the engine xml pointer to the flagged element
                                // leafNode stays the current node only when that node is named
                                // "leaf"; otherwise it becomes the parent. For an attribute the
                                // parent is its owner element. That element's OuterXml, or its
                                // bracketed name when the markup is 1000 characters or longer, is
                                // appended after " ===> ".
                                XPathNavigator? leafNode = iterator.Current;
                                if (!iterator.Current.Name.Equals("leaf"))
                                {
                                    leafNode = iterator.Current.SelectSingleNode("..");
                                    if (iterator.Current.NodeType.Equals(XPathNodeType.Attribute))

                                    {
                                        nodeToLog += leafNode!.OuterXml.Length < 1000 ? " ===> " + leafNode.OuterXml : " [" + leafNode.Name + "] ";
                                    }
                                }

                                // Placeholders take the node's qualified and local names. For
                                // example, "Bad {name()}" on ns:item becomes "Bad ns:item".
                                findingsHelpTemp = findingsHelpTemp.Replace("{name()}", iterator.Current.Name);
                                findingsHelpTemp = findingsHelpTemp.Replace("{local-name()}", iterator.Current.LocalName);


                                var fileCleaned = engine.RemoveAppPathFromPath(file);
                                // Exactly one of three forms is used: a leaf description when the
                                // node or its parent is a leaf, otherwise nodeToLog, otherwise the
                                // file path when nodeToLog is empty. The "[NN] " prefix is added
                                // only in the latter two, and only to the reported finding, never
                                // to the variable text.
                                if (leafNode is XPathNavigator { LocalName: "leaf" })
                                {
                                    if (!hideFindings)
                                    {
                                        var dtoFinding = backboneManager.GetFindingsHelpInfo(iterator.Current!, namespaceManager, findingsHelpTemp, databaseSubjectCode, databaseItemId, databaseItemType, out var findingDto, false, XmlHelper.GetLeafDescriptionFromNav(leafNode, namespaceManager));

                                        engine.Reporting.AddFinding(action, findingDto, null, fileCleaned, false, false, false, new[] { dtoFinding });
                                    }

                                    // The variable text passes null database codes and a true
                                    // flag, unlike the reported finding above. The same pattern is
                                    // repeated in the other two branches.
                                    engine.AddTextToVariable(saveErrorTo, backboneManager.GetFindingsHelpInfo(iterator.Current!, namespaceManager, findingsHelpTemp, null, null, null, out var findingDtoTr, true, XmlHelper.GetLeafDescriptionFromNav(leafNode, namespaceManager)));
                                }
                                else if (!string.IsNullOrEmpty(nodeToLog))
                                {
                                    if (!hideFindings)
                                    {
                                        var dtoFinding = finding + backboneManager.GetFindingsHelpInfo(iterator.Current!, namespaceManager, findingsHelpTemp, databaseSubjectCode, databaseItemId, databaseItemType, out FindingDto findingDto, false, nodeToLog);
                                        engine.Reporting.AddFinding(action, findingDto, null, fileCleaned, false, false, false, new[] { dtoFinding });
                                    }

                                    engine.AddTextToVariable(saveErrorTo, backboneManager.GetFindingsHelpInfo(iterator.Current!, namespaceManager, findingsHelpTemp, null, null, null, out var findingDtoTr, true, nodeToLog));
                                }
                                else
                                {
                                    var fileStr = engine.RemoveAppPathFromPath(file);
                                    if (!hideFindings)
                                    {
                                        var dtoFinding = finding + backboneManager.GetFindingsHelpInfo(iterator.Current!, namespaceManager, findingsHelpTemp, databaseSubjectCode, databaseItemId, databaseItemType, out FindingDto findingDto, false, fileStr);
                                        // In this branch the finding's description slot holds the
                                        // wrapped see_files label, not the file path; the path
                                        // goes into the finding text instead.
                                        engine.Reporting.AddFinding(action, findingDto, null, engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_see_files"), false, false, false, new[] { dtoFinding });
                                    }

                                    engine.AddTextToVariable(saveErrorTo, backboneManager.GetFindingsHelpInfo(iterator.Current!, namespaceManager, findingsHelpTemp, null, null, null, out var findingDtoTr, true, fileStr));
                                }
                            }
                            else
                            {
                                // Passing nodes are stored only when saveResultTo is set. Because
                                // Invoke is nested inside this check, Invoke does nothing when
                                // saveResultTo is empty.
                                if (!string.IsNullOrEmpty(saveResultTo))
                                {
                                    var saveString = "";
                                    // For example, an existing "a" with concatChars "," and value
                                    // "b" gives "a,b", and an empty variable gives "b" with no
                                    // leading separator. Other relations overwrite the variable,
                                    // so after the loop it holds only the last passing node's
                                    // value.
                                    if (op.Equals(CustomRelation.AppendOrReplaceIfExists))
                                    {
                                        saveString = engine.GetVariable(saveResultTo, "");
                                        if (saveString.Length > 0)
                                        {
                                            saveString += concatChars;
                                        }
                                    }
                                    saveString += xPathValue;
                                    engine.SetVariable(saveResultTo, saveString);
                                    if (op.Equals(CustomRelation.Invoke))
                                    {
                                        // customValueUnhandled names the item to run. The calling
                                        // activity's Guid is stored for the duration of the run,
                                        // and the item can read the current node's value from
                                        // saveResultTo, which was set just above.
                                        var invokeEngine = engine.GetEngineListener(null);
                                        // The cast throws InvalidCastException when the action's
                                        // activity is not an IWorkflowItem.
                                        var itemActivity = (IWorkflowItem)action.Activity;
                                        engine.SetVariable("r_invoke_item_context_activity", itemActivity.Guid);
                                        invokeEngine.RunItem(customValueUnhandled);
                                        engine.SetVariable("r_invoke_item_context_activity", "");
                                    }
                                }
                            }
                        }

                        break;
                    }
                case XPathResultType.Number:
                    {
                        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5
                        // becomes 2 and 3.5 becomes 4. It throws OverflowException for NaN or for
                        // values outside the int range.
                        var xPathValue = (double)navigator.Evaluate(xPathCompiledExpression.Expression, namespaceManager);
                        if (!customValue.StartsWith("[custom_enum"))
                        {
                            rex = new Regex(customValue);
                        }
                        // Here xPathExtEnum is passed unresolved because there is no node context.
                        // A count expression yielding 3 is compared as the string "3".
                        if (!CompareToCustomValue(backboneManager, rex, Convert.ToInt32(xPathValue).ToString(), xPathExtEnum, op, customValueUnhandled))
                        {
                            var finding = engine.RemoveAppPathFromPath(file);
                            if (!hideFindings)
                            {
                                // The finding is attached to the navigator's own position rather
                                // than to a selected node. Its text is the file path, ": ", the
                                // count and the wrapped found_matches label.
                                var dtoFinding = backboneManager.GetFindingsHelpInfo(navigator, namespaceManager, findingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, out FindingDto findingDto, false, finding + ": " + Convert.ToInt32(xPathValue) + engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_found_matches"));

                                engine.Reporting.AddFinding(action, findingDto, null, engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE), false, false, false, new[] { dtoFinding });
                            }
                            // The variable text uses the plain localized label, not the wrapped
                            // one.
                            engine.AddTextToVariable(saveErrorTo, finding + ": " + Convert.ToInt32(xPathValue) + engine.Localization.Get("i18n_txt_rpt_xmlanalysis_found_matches"));
                        }
                        if (!string.IsNullOrEmpty(saveResultTo))
                        {
                            // The rounded number is saved as a string whether or not the
                            // comparison passed.
                            engine.SetVariable(saveResultTo, Convert.ToInt32(xPathValue).ToString());
                        }
                        break;
                    }
                // XPathResultType.Navigator has the same underlying value as
                // XPathResultType.String, so string-valued expressions such as string(@x) or
                // concat(...) land in this case. That is why the result is cast to string.
                case XPathResultType.Navigator:
                    {
                        if (!customValue.StartsWith("[custom_enum"))
                        {
                            rex = new Regex(customValue);
                        }
                        // The expression is evaluated again for each use: compare, report, error
                        // text and save.
                        if (!CompareToCustomValue(backboneManager, rex, (string)navigator.Evaluate(xPathCompiledExpression), xPathExtEnum, op, customValueUnhandled))
                        {
                            var finding = engine.RemoveAppPathFromPath(file);
                            if (!hideFindings)
                            {
                                engine.Reporting.AddFinding(action, null, null, engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE), false, false, false, new[] { finding, (string)navigator.Evaluate(xPathCompiledExpression) });
                            }
                            // Unlike the number case, the separator here is ":" without a
                            // following space.
                            engine.AddTextToVariable(saveErrorTo, finding + ":" + (string)navigator.Evaluate(xPathCompiledExpression));
                        }
                        if (!string.IsNullOrEmpty(saveResultTo))
                        {
                            var saveString = string.Empty;
                            // Same append-or-overwrite rule as in the node-set case.
                            if (op.Equals(CustomRelation.AppendOrReplaceIfExists))
                            {
                                saveString = engine.GetVariable(saveResultTo, string.Empty);
                                if (saveString.Length > 0)
                                {
                                    saveString += concatChars;
                                }
                            }
                            saveString += (string)navigator.Evaluate(xPathCompiledExpression);
                            engine.SetVariable(saveResultTo, saveString);
                        }
                        break;
                    }
            }
        }

        private static string ResolveRelativeXPaths(ILogger logger, string customValue, XPathNavigator nav)
        {
            while (customValue.Contains("{{xpath:"))
            {
                try
                {
                    var xpathInx = customValue.IndexOf("{{xpath:", StringComparison.Ordinal);
                    var xpathEndInx = customValue.IndexOf("}}", xpathInx, StringComparison.Ordinal);
                    // The offset 8 is the length of "{{xpath:". If no "}}" follows, IndexOf
                    // returns -1 and the range throws; the outer catch then logs and stops,
                    // returning the partly resolved text.
                    var xpathRelative = customValue[(xpathInx + 8)..xpathEndInx];
                    try
                    {
                        // A path that selects nothing throws NullReferenceException here, and an
                        // invalid path throws XPathException. Prefixed paths fail because no
                        // namespace manager is passed. In all these cases the placeholder is
                        // removed and the loop continues.
                        customValue = customValue.Replace("{{xpath:" + xpathRelative + "}}", nav.SelectSingleNode(xpathRelative)!.Value);
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "Invalid XPath removed from custom_value: {xPath}", xpathRelative);
                        customValue = customValue.Replace("{{xpath:" + xpathRelative + "}}", "");
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Invalid custom_value: {customValue}", customValue);
                    break;
                }
            }
            return customValue;
        }


        /// <summary>
        /// Returns true when xPathValue satisfies op. Equal and the ordering relations compare
        /// against customValueUnhandled, not the regex. Any relation not listed, including Invoke,
        /// returns false.
        /// </summary>
        private static bool CompareToCustomValue(IBackboneManager backboneManager, Regex rex, string xPathValue, string xPathExtEnum, CustomRelation op, string customValueUnhandled)
        {
            switch (op)
            {
                case CustomRelation.Match:
                    // IsMatch succeeds on a match anywhere in the value unless the pattern is
                    // anchored, so "\d" matches "a1b".
                    if (rex.IsMatch(xPathValue)) { return true; }
                    break;
                case CustomRelation.EnumMatch:
                    return backboneManager.IsEnumerationMatch(rex, customValueUnhandled, xPathValue, xPathExtEnum);
                case CustomRelation.EnumNotMatch:
                    return !backboneManager.IsEnumerationMatch(rex, customValueUnhandled, xPathValue, xPathExtEnum);
                case CustomRelation.Equal:
                    if (customValueUnhandled.Equals(xPathValue)) { return true; }
                    break;
                case CustomRelation.EqualIgnoreCase:
                    // Uses the current culture's case-insensitive comparison.
                    if (customValueUnhandled.Equals(xPathValue, StringComparison.CurrentCultureIgnoreCase)) { return true; }
                    break;
                case CustomRelation.GreaterOrEqual:
                    // When both sides parse as int the comparison is numeric; otherwise it is
                    // ordinal with the custom value on the left. For example, value "10" against
                    // "9" passes numerically, but value "10" against "9a" fails, because '1' sorts
                    // before '9'. The same rule holds for the next three cases.
                    if (int.TryParse(customValueUnhandled, out var customIntGreaterOrEqual) && int.TryParse(xPathValue, out var valIntGreaterOrEqual))
                    {
                        return valIntGreaterOrEqual >= customIntGreaterOrEqual;
                    }
                    if (string.Compare(customValueUnhandled, xPathValue, StringComparison.Ordinal) <= 0)
                    {
                        return true;
                    }
                    break;
                case CustomRelation.Greater:
                    if (int.TryParse(customValueUnhandled, out var customIntGreater) && int.TryParse(xPathValue, out var valIntGreater))
                    {
                        return valIntGreater > customIntGreater;
                    }
                    if (string.Compare(customValueUnhandled, xPathValue, StringComparison.Ordinal) < 0)
                    {
                        return true;
                    }
                    break;
                case CustomRelation.LessOrEqual:
                    if (int.TryParse(customValueUnhandled, out var customIntLessOrEqual) && int.TryParse(xPathValue, out var valIntLessOrEqual))
                    {
                        return valIntLessOrEqual <= customIntLessOrEqual;
                    }
                    if (string.Compare(customValueUnhandled, xPathValue, StringComparison.Ordinal) >= 0)
                    {
                        return true;
                    }
                    break;
                case CustomRelation.Less:
                    if (int.TryParse(customValueUnhandled, out var customIntLess) && int.TryParse(xPathValue, out var valIntLess))
                    {
                        return valIntLess < customIntLess;
                    }
                    if (string.Compare(customValueUnhandled, xPathValue, StringComparison.Ordinal) > 0)
                    {
                        return true;
                    }
                    break;
                case CustomRelation.NotEqual:
                    // Ordinal and case-sensitive, so "A" and "a" count as not equal.
                    if (string.Compare(customValueUnhandled, xPathValue, StringComparison.Ordinal) != 0)
                    {
                        return true;
                    }
                    break;
                case CustomRelation.AppendOrReplaceIfExists:
                    // Always passes, so every node is saved with append-or-overwrite semantics.
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replace multiple XPath Values with concatenated ones 
        /// </summary>
        /// <param name="action">Calling action</param>
        /// <param name="engine">Workflow Engine instance</param>
        /// <param name="xPaths">XPaths to the node to be concatenated</param>
        /// <param name="separatorMultiXPathResults">Charachters to concatenate multiple evaluated xPaths values to single value.</param>
        /// <param name="separatorCombinedResults">Charachters to concatenate  values.</param>
        /// <param name="saveResultTo">The name of the variable to store the extracted data. If empty nothing is saved.</param>
        /// <param name="hideFindings">Should findings be hidden?</param>
        public static void ConcatXPathValues(IWorkflowAction action,
                                             IWorkflowEngine engine,
                                             XPathNavigator navigator,
                                             XmlNamespaceManager namespaceManager,
                                             string[] xPaths,
                                             string separatorMultiXPathResults,
                                             string separatorCombinedResults,
                                             bool reportDuplicates,
                                             string saveResultTo,
                                             bool hideFindings,
                                             string saveErrorTo)
        {
            // xPaths[0] selects the base nodes and must exist; an empty array throws
            // IndexOutOfRangeException. Each later entry is evaluated relative to each base node.
            var iterator = navigator.Select(xPaths[0], namespaceManager);
            var valueList = new List<string>();
            foreach (XPathNavigator node in iterator)
            {
                var xPathValue = node.Value;
                for (var xPath = 1; xPath < xPaths.Length; xPath++)
                {
                    // Blank entries are skipped along with their separator. A non-blank path that
                    // selects nothing still adds the separator with an empty value. For example,
                    // node "A" with @id = "1" and separator "|" gives "A|1".
                    if (!string.IsNullOrEmpty(xPaths[xPath].Trim()))
                    {
                        var evaluatedNav = node.SelectSingleNode(xPaths[xPath], namespaceManager);
                        xPathValue += separatorMultiXPathResults + (evaluatedNav?.Value);
                    }
                }
                // The non-short-circuit & evaluates both operands. When reportDuplicates is false,
                // every value, repeats included, goes into valueList and the result. When it is
                // true, repeats are reported and left out of the result.
                if (valueList.Contains(xPathValue) & reportDuplicates)
                {
                    //finding:
                    if (!hideFindings)
                    {
                        engine.Reporting.AddFinding(action, null, null, engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_duplicates_found"), false, false, false, new[] { xPathValue });
                    }
                    //Save to Variable:
                    engine.AddTextToVariable(saveErrorTo, engine.Localization.Get("i18n_txt_rpt_xmlanalysis_duplicates_found") + ":" + xPathValue, true);
                }
                else
                {
                    valueList.Add(xPathValue);
                }
            }
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // Values are joined in document order.
                engine.SetVariable(saveResultTo, string.Join(separatorCombinedResults, valueList));
            }
        }

        /// <summary>
        /// Joins the inner or outer markup of the nodes. When invoke is set, the named item runs
        /// once per node, and that node's markup is placed in saveToVariable just before each run.
        /// The combined result is then optionally written to saveToFile and stored in
        /// saveToVariable.
        /// </summary>
        public static void GetInnerOuterXml(IWorkflowAction action, IWorkflowEngine engine, IEnumerable<XmlNode> nodesToProcess, bool getInnerXml, bool concatResults, string invoke, string saveToVariable, bool addRootElement, bool avoidOutputRedirection, string saveToFile)
        {
            var sbXml = "";
            string? tempVarInnerXml = null;
            foreach (var currentSelection in nodesToProcess)
            {
                var xmlToAdd = getInnerXml ? currentSelection.InnerXml : currentSelection.OuterXml;
                // Without concatResults only the last node's markup survives the loop.
                sbXml = concatResults ? sbXml + xmlToAdd : xmlToAdd;

                if (!string.IsNullOrEmpty(invoke))
                {
                    if (!string.IsNullOrEmpty(saveToVariable))
                    {
                        tempVarInnerXml = xmlToAdd;
                        if (addRootElement)
                        {
                            // The per-node value is wrapped in <root>, for example
                            // "<root><a/></root>", so the invoked item receives a single element.
                            tempVarInnerXml = "<root>" + tempVarInnerXml + "</root>";
                        }
                        engine.SetVariable(saveToVariable, tempVarInnerXml);
                    }

                    var invokeEngine = engine.GetEngineListener(null);

                    // With avoidOutputRedirection the context variable is neither set nor cleared
                    // around the run.
                    if (!avoidOutputRedirection)
                    {
                        var itemActivity = (IWorkflowItem)action.Activity;
                        engine.SetVariable("r_invoke_item_context_activity", itemActivity.Guid);
                    }
                    invokeEngine.RunItem(invoke);
                    if (!avoidOutputRedirection)
                    {
                        engine.SetVariable("r_invoke_item_context_activity", "");
                    }
                }
            }

            var xdoc = new XmlDocument();
            xdoc.AppendChild(xdoc.CreateElement("root"));  // add DocumentElement

            // Setting InnerXml parses sbXml, so malformed markup throws XmlException here, before
            // anything is saved, even when addRootElement is false.
            xdoc.DocumentElement!.InnerXml = sbXml;
            if (!string.IsNullOrEmpty(saveToFile))
            {
                if (addRootElement)
                {
                    // Writes the parsed document including its <root> wrapper.
                    xdoc.Save(saveToFile);
                }
                else
                {
                    // StreamWriter(path) overwrites an existing file and writes the collected
                    // string as is.
                    using var sw = new StreamWriter(saveToFile);
                    sw.Write(sbXml); //xml untrimmed
                }
            }
            if (!string.IsNullOrEmpty(saveToVariable))
            {
                // This overwrites any per-node value set during the invoke loop with the final
                // combined result.
                tempVarInnerXml = addRootElement ? xdoc.OuterXml : sbXml;
                engine.SetVariable(saveToVariable, tempVarInnerXml);
            }
        }

        /// <summary>
        /// Writes one line per node the XPath selects (or the XPath's value when it selects no
        /// nodes): the node's value, then a tab and the value of each non-empty relative xpath_N
        /// evaluated against the node, in natural xpath_N order. With a regex only values it
        /// matches are kept, as the matched part. The lines are appended to saveToFile, so repeated
        /// calls collect into one file, and replace the value of saveToVariable.
        /// </summary>
        public static void RetrieveXmlData(IWorkflowAction action, IWorkflowEngine engine, ILogger logger, XPathNavigator navigator, XmlNamespaceManager namespaceManager,
            string xPath, string saveToFile, string saveToVariable, string regex, bool reportProgress, Dictionary<string, string> relativeXPaths)
        {
            // A null regex keeps every value. An invalid pattern throws ArgumentException before
            // any output is written.
            var rex = string.IsNullOrEmpty(regex) ? null : new Regex(regex);
            // Relative paths with blank values are dropped, so they add no empty columns.
            var relatives = relativeXPaths.Where(r => !string.IsNullOrWhiteSpace(r.Value))
                .OrderBy(r => r.Key, new NaturalSortComparer(StringComparison.Ordinal)).Select(r => r.Value).ToList();
            var expression = navigator.Compile(xPath);
            // SetContext lets prefixed names in the expression resolve in both Select and Evaluate
            // below.
            expression.SetContext(namespaceManager);
            var nodes = expression.ReturnType == XPathResultType.NodeSet
                ? navigator.Select(expression).Cast<XPathNavigator>().Select(n => n.Clone()).ToList()
                : new List<XPathNavigator>();
            var lines = new List<string>();
            if (expression.ReturnType != XPathResultType.NodeSet)
            {
                // A number, string or boolean result becomes a single row with no relative
                // columns. It is formatted with the invariant culture, so 1.5 gives "1.5" and true
                // gives "True".
                AddRetrievedValue(lines, rex, Convert.ToString(navigator.Evaluate(expression), System.Globalization.CultureInfo.InvariantCulture) ?? "", []);
            }

            for (var i = 0; i < nodes.Count; i++)
            {
                if (reportProgress)
                {
                    // Progress is reported as 1-based positions out of the node count.
                    engine.SetProgressText(action, new Progress { Message = xPath, Current = i + 1, Total = nodes.Count });
                }

                var node = nodes[i];
                // A relative path that selects nothing yields an empty column. For example, node
                // "A" with @id = "1" and a missing second path gives "A\t1\t".
                AddRetrievedValue(lines, rex, node.Value, relatives.Select(r => node.SelectSingleNode(r, namespaceManager)?.Value ?? ""));
            }

            logger.LogDebug("Retrieved {count} value(s) for {xPath}", lines.Count, xPath);
            if (!string.IsNullOrEmpty(saveToFile))
            {
                File.AppendAllLines(saveToFile, lines);
            }

            if (!string.IsNullOrEmpty(saveToVariable))
            {
                // The variable holds the rows joined by newlines with no trailing newline, and it
                // is empty when no rows were kept.
                engine.SetVariable(saveToVariable, string.Join(Environment.NewLine, lines));
            }
        }

        /// <summary>
        /// The regex is applied only to the main value; relative values are never filtered. A main
        /// value without a match drops the whole row. On a match only the first match is kept, so
        /// \d+ on "id42x7" gives "42".
        /// </summary>
        private static void AddRetrievedValue(List<string> lines, Regex? rex, string value, IEnumerable<string> relativeValues)
        {
            if (rex != null)
            {
                var match = rex.Match(value);
                if (!match.Success) return;
                value = match.Value;
            }

            lines.Add(string.Join("\t", relativeValues.Prepend(value)));
        }

        /// <summary>
        /// Replaces "{name}" with placeholderValue. For example, "Hello {user}" with "Ann" gives
        /// "Hello Ann". A null or empty value is returned unchanged, and the result is written back
        /// through ref.
        /// </summary>
        internal static void ReplacePlaceholder(ref string saveThisValue, string placeholderName, string placeholderValue)
        {
            while (!string.IsNullOrEmpty(saveThisValue) && saveThisValue.Contains("{" + placeholderName + "}"))
            {
                saveThisValue = saveThisValue.Replace("{" + placeholderName + "}", placeholderValue);
            }
        }

        #endregion
    }
}
