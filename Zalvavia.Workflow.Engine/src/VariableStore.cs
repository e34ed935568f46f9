/*
 * Holds workflow variables in a name-to-value dictionary, guarded by a reader-writer lock, and
 * expands variable references embedded in strings. Keys are lower-cased on every write and lookup.
 * Typed reads go through a private Get that converts strings and bools, and resolves references
 * inside them, before casting. ResolveVariables substitutes stored values, and optionally module
 * parameters, pass after pass until nothing new resolves. PersistVariables writes each value with
 * XmlSerializer into two XML files split by the p_ prefix. RestoreVariables reads them back and
 * picks each value's type from its serialized root element name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.Utils;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine {
    public class VariableStore : IVariableStore {
        public const string VariableReferenceStart = "{{";
        public const string PersistenceFileRuntimeVariables = "RuntimeVariables.xml";
        public const string PersistenceFileProfileVariables = "ProfileVariables.xml";

        private const string PersistenceFileRootElement = "variables";
        private const string PersistenceFileVariableElement = "variable";
        private const string PersistenceFileVariableElementXPath = "/variables/variable";
        private const string PersistenceFileVariableNameAttribute = "name";

        // Not all chars that need to be (or can) be escaped for .NET are listed here. The asterisk e.g. (.NET: \*, java: \\*).
        private static readonly HashSet<char> RegexCharsToEscape = new HashSet<char> {
            '\\', // Not sure why it's necessary to escape the backslash at the very beginning, but it is. Must be in first place.
            '.', '(', ')', '[', ']', '$', '+', '^', '{', '}', '?'
        };

        /// <summary>
        /// Runtime variables listed here survive Clear(false, true), so the logging, culture and
        /// operating-system settings stay in place across a runtime reset.
        /// </summary>
        private static readonly HashSet<string> VariablesToKeepDuringReset = new HashSet<string> {
            "r_log_file",
            "r_log_file_actual",
            "r_log_enabled",
            "r_log_debug_wfe",
            "r_log_level",
            "r_log_separation_enabled",
            "r_culture",
            "r_operating_system"
        };

        private readonly ILogger<VariableStore> _logger;
        /// <summary>
        /// Key prefixes: any variable whose key starts with one of them is left out of
        /// PersistVariables.
        /// </summary>
        private readonly string[] _persistenceExcludeList;
        /// <summary>
        /// Applied to a resolved string value when its reference ends in ':decrypt'.
        /// </summary>
        private readonly Func<string, string> _decrypt;

        /// <summary>
        /// Every public accessor except GetVariables and ResolveVariables takes this lock. The
        /// private Get and RestoreFromFile expect the caller to hold it already.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();

        public VariableStore(ILogger<VariableStore> logger, IEnumerable<string> persistenceExcludeList, Func<string, string> decrypt) {
            _logger = logger;
            _persistenceExcludeList = persistenceExcludeList.ToArray();
            _decrypt = decrypt;
        }

        /// <summary>
        /// A null or empty key is ignored without error. The key is lower-cased, so Set("Foo", 1)
        /// followed by Get&lt;int&gt;("FOO") returns 1. An existing value of any type is
        /// overwritten.
        /// </summary>
        public void Set<T>(string key, T value) {
            if (string.IsNullOrEmpty(key)) {
                return;
            }

            _lock.EnterWriteLock();

            try {
                _variables[key.ToLower()] = value;
            } finally {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The read and the store happen under one write lock, so no other writer can change the
        /// value in between. A missing key or a failed conversion hands defaultOldValue to
        /// replacementFunction; for example, Replace&lt;int&gt;("n", v =&gt; v + 1, 0) on a missing
        /// key stores 1.
        /// </summary>
        public void Replace<T>(string key, Func<T, T> replacementFunction, T defaultOldValue) {
            if (string.IsNullOrEmpty(key)) {
                return;
            }

            key = key.ToLower();

            _lock.EnterWriteLock();

            try {
                T oldValue = Get(key, defaultOldValue, true);
                _variables[key] = replacementFunction(oldValue);
            } finally {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Without a default, a missing key throws ArgumentException and a failed conversion
        /// rethrows the conversion error.
        /// </summary>
        public T Get<T>(string key) {
            _lock.EnterReadLock();

            T result;

            try {
                result = Get(key, default(T), false);
            } finally {
                _lock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// A missing key or a failed conversion returns defaultValue instead of throwing.
        /// </summary>
        public T Get<T>(string key, T defaultValue) {
            _lock.EnterReadLock();

            try {
                return Get(key, defaultValue, true);
            } finally {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the underlying dictionary itself, not a copy, and takes no lock.
        /// </summary>
        public IReadOnlyDictionary<string, object> GetVariables() {
            return _variables;
        }

        /// <summary>
        /// Converts in this order. A value read as bool is stringified, resolved and mapped from
        /// yes/no/1/0. A string value is resolved and passed to Convert.ChangeType, so "42" read as
        /// int gives 42. A bool read as string gives "True" or "False". Anything else is unboxed
        /// directly, so an int read as long fails and goes to the default handling.
        /// </summary>
        private T Get<T>(string key, T defaultValue, bool hasDefaultValue) {
            key = key.ToLower();

            if (_variables.ContainsKey(key)) {
                object value = _variables[key];

                try {
                    if (typeof(T) == typeof(bool)) {
                        string valueString = value.ToString();

                        if (valueString.Contains(VariableReferenceStart)) {
                            try {
                                valueString = ResolveVariables(valueString, false);
                            } catch (Exception e) {
                                _logger.LogTrace(e, "Unable to resolve value of variable '{key}'.", key);
                            }
                        }

                        // Maps common spellings to bool text before conversion: "Yes" becomes
                        // "yes" and then "true", and "0" becomes "false".
                        valueString = valueString.ToLowerInvariant().Replace("yes", "true").Replace("1", "true").Replace("no", "false").Replace("0", "false");
                        return (T) Convert.ChangeType(valueString, typeof(T));
                    }
                    
                    if (value is string stringValue) {
                        if (stringValue.Contains(VariableReferenceStart)) {
                            try {
                                stringValue = ResolveVariables(stringValue, false);
                            } catch (Exception e) {
                                _logger.LogTrace(e, "Unable to resolve value of variable '{key}'.", key);
                            }
                        }

                        return (T) Convert.ChangeType(stringValue, typeof(T));
                    }

                    if (value is bool && typeof(T) == typeof(string)) {
                        return (T) Convert.ChangeType(value.ToString(), typeof(T));
                    }

                    // The direct cast needs the stored runtime type to match T exactly.
                    return (T) _variables[key];
                } catch (Exception e) {
                    _logger.LogTrace(e, "Error converting variable '{key}'.", key);

                    // With a default the error is swallowed, and control falls through to return
                    // defaultValue.
                    if (!hasDefaultValue) {
                        throw;
                    }
                }
            }

            if (hasDefaultValue) {
                return defaultValue;
            }

            throw new ArgumentException("Unable to find variable with key '" + key + "'.", nameof(key));
        }

        /// <summary>
        /// Returns the raw stored object, with no conversion and no reference resolution.
        /// </summary>
        public object Get(string key) {
            _lock.EnterReadLock();

            try {
                if (_variables.TryGetValue(key.ToLower(), out object value)) {
                    return value;
                }

                throw new ArgumentException("Unable to find variable with key '" + key + "'.", nameof(key));
            } finally {
                _lock.ExitReadLock();
            }
        }

        public IEnumerable<string> GetKeys() {
            _lock.EnterReadLock();

            try {
                // Copies the keys into an array while the read lock is held, so callers get a
                // snapshot.
                return _variables.Keys.ToArray();
            } finally {
                _lock.ExitReadLock();
            }
        }

        public bool KeyExists(string key) {
            _lock.EnterReadLock();

            try {
                return _variables.ContainsKey(key.ToLower());
            } finally {
                _lock.ExitReadLock();
            }
        }

        public void RemoveVariable(string name) {
            _lock.EnterWriteLock();

            try {
                _variables.Remove(name.ToLower());
            } finally {
                _lock.ExitWriteLock();
            }
        }

        public void Clear() {
            _lock.EnterWriteLock();

            try {
                _variables.Clear();
            } finally {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The runtime file is loaded before the profile file, so a name present in both ends up
        /// with the profile file's value. A missing file is skipped.
        /// </summary>
        public void RestoreVariables(string restoreFromPath, bool isResume) {
            if (string.IsNullOrEmpty(restoreFromPath)) {
                return;
            }

            _lock.EnterWriteLock();

            try {
                RestoreFromFile(Path.Combine(restoreFromPath, PersistenceFileRuntimeVariables), isResume);
                RestoreFromFile(Path.Combine(restoreFromPath, PersistenceFileProfileVariables), isResume);
            } finally {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Writes straight into _variables without locking; RestoreVariables holds the write lock
        /// around both calls. A load or XPath error propagates, while a single value that fails to
        /// deserialize is logged and skipped.
        /// </summary>
        private void RestoreFromFile(string filePath, bool isResume) {
            if (!File.Exists(filePath)) {
                return;
            }

            XDocument doc = XDocument.Load(filePath);

            foreach (XElement rootElement in doc.XPathSelectElements(PersistenceFileVariableElementXPath)) {
                string variableName = rootElement.GetAttributeValueOrDefault(PersistenceFileVariableNameAttribute, "");

                // On resume the stored report paths are not restored, so the values the current
                // run already holds stay in place.
                if (isResume && (variableName.Equals("r_report_path") || variableName.Equals("r_report_path_backslash"))) {
                    continue;
                }

                XmlSerializer ser;

                // An element with no child was written for a null value or a value that could not
                // be serialized; it is skipped, and the following variables are still restored.
                if (!rootElement.HasElements) {
                    continue;
                }

                // The type is chosen from the first child element's name, which is the root name
                // XmlSerializer writes in PersistVariables. Unknown names fall back to
                // string.
                switch (rootElement.Elements().First().Name.LocalName) {
                    case "int":
                        ser = new XmlSerializer(typeof(int));
                        break;

                    case "long":
                        ser = new XmlSerializer(typeof(long));
                        break;

                    case "double":
                        ser = new XmlSerializer(typeof(double));
                        break;

                    case "boolean":
                        ser = new XmlSerializer(typeof(bool));
                        break;

                    case "ArrayOfIdentifiedBackbone":
                        ser = new XmlSerializer(typeof(List<IdentifiedBackbone>));
                        break;

                    case "ArrayOfString":
                        ser = new XmlSerializer(typeof(List<string>));
                        break;

                    default:
                        ser = new XmlSerializer(typeof(string));
                        break;
                }

                // The serializer reads the variable element's inner XML, which is the child
                // document PersistVariables wrote.
                StringReader rdr = new StringReader(rootElement.InnerXml());

                try {
                    _variables[variableName] = ser.Deserialize(rdr);
                } catch (Exception e) {
                    _logger.LogError(e, "Error restoring variable '{variableName}'.", variableName);
                } finally {
                    rdr?.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes only the read lock because it does not change _variables. Both files are rewritten
        /// on each call: a key starting with p_ goes to the profile file and every other key to the
        /// runtime file.
        /// </summary>
        public void PersistVariables(string persistenceDirectory) {
            if (string.IsNullOrEmpty(persistenceDirectory)) {
                return;
            }
            
            _lock.EnterReadLock();

            try {
                XElement xDocWfe = new XElement(PersistenceFileRootElement);
                XElement xDocUser = new XElement(PersistenceFileRootElement);

                // Read through the private Get because the read lock is already held. The flag is
                // false when it is missing or cannot be converted.
                bool isConfigured = Get("r_is_configured_resumepoint", false, true);

                foreach (KeyValuePair<string, object> kvp in _variables) {
                    // Prefix match: an exclude entry "tmp_" drops both tmp_a and tmp_b.
                    bool excludeFlag = _persistenceExcludeList.Any(kvp.Key.StartsWith);

                    // When the profile is configured with a resume point, the resume target is
                    // persisted even if an exclude prefix matches it.
                    if (isConfigured && kvp.Key.Equals("p_profile_resume_at")) {
                        excludeFlag = false;
                    }

                    if (excludeFlag) {
                        continue;
                    }

                    XElement variableElement = new XElement(PersistenceFileVariableElement, new XAttribute(PersistenceFileVariableNameAttribute, kvp.Key));

                    try {
                        // Null values are written as an empty variable element. On restore that
                        // element has no child and is skipped.
                        if (kvp.Value != null) {
                            // The serializer is built for the runtime type, so an int is written
                            // under an int root element, which RestoreFromFile maps back to int.
                            XmlSerializer ser = new XmlSerializer(kvp.Value.GetType());

                            using MemoryStream ms = new MemoryStream();

                            ser.Serialize(ms, kvp.Value);

                            // Rewinds the stream so XDocument.Load reads the serialized bytes from
                            // the start.
                            ms.Seek(0, SeekOrigin.Begin);
                            XDocument xDoc = XDocument.Load(ms);

                            variableElement.Add(xDoc.Root);
                        }
                    } catch (Exception e) {
                        // On failure the element is still added, empty, so a later restore skips
                        // it.
                        _logger.LogError(e, "Error serializing variable '{variableName}'.", kvp.Key);
                    }

                    if (kvp.Key.StartsWith("p_")) {
                        xDocUser.Add(variableElement);
                    } else {
                        xDocWfe.Add(variableElement);
                    }
                }
                
                XDocument xFileRuntime = new XDocument(xDocWfe);
                xFileRuntime.Save(Path.Combine(persistenceDirectory, PersistenceFileRuntimeVariables));

                XDocument xFileProfile = new XDocument(xDocUser);
                xFileProfile.Save(Path.Combine(persistenceDirectory, PersistenceFileProfileVariables));
            } finally {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Each file is deleted in its own try, so a failure on the runtime file does not stop
        /// deletion of the profile file. Failures are only logged at trace level.
        /// </summary>
        public void CleanupPersistenceFiles(string persistenceDirectory) {
            string filePathRuntime = Path.Combine(persistenceDirectory, PersistenceFileRuntimeVariables);

            try {
                File.Delete(filePathRuntime);
            } catch (Exception e) {
                _logger.LogTrace(e, "Unable to delete persistence file from '{filePath}'.", filePathRuntime);
            }

            string filePathProfile = Path.Combine(persistenceDirectory, PersistenceFileProfileVariables);

            try {
                File.Delete(filePathProfile);
            } catch (Exception e) {
                _logger.LogTrace(e, "Unable to delete persistence file from '{filePath}'.", filePathProfile);
            }
        }

        /// <summary>
        /// Profile variables are those with a p_ or [checksum] prefix. Runtime variables are the
        /// rest, minus VariablesToKeepDuringReset and [checksum] entries. For example, Clear(false,
        /// true) removes r_foo but keeps r_culture, p_x and [checksum]x.
        /// </summary>
        public void Clear(bool clearProfileVariables, bool clearRuntimeVariables) {
            _lock.EnterWriteLock();

            try {
                // Both flags false leaves the store unchanged. Both true empties it, including the
                // names normally kept during a runtime reset.
                if (!clearProfileVariables && !clearRuntimeVariables) {
                    return;
                }

                if (clearProfileVariables && clearRuntimeVariables) {
                    _variables.Clear();
                    return;
                }

                foreach (string key in _variables.Keys) {
                    if (clearProfileVariables) {
                        if (key.StartsWith("p_") || key.StartsWith("[checksum]")) {
                            _variables.Remove(key);
                            continue;
                        }
                    }

                    if (clearRuntimeVariables &&
                        !key.StartsWith("p_") &&
                        !VariablesToKeepDuringReset.Contains(key) &&
                        !key.StartsWith("[checksum]")) {
                        _variables.Remove(key);
                    }
                }
            } finally {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Reads _variables without taking _lock; when called from the private Get it runs under
        /// the caller's lock. Each pass replaces every variable reference, then the
        /// module-parameter references when modParams is given, and passes repeat while something
        /// changed. A reference to an unknown or null variable stays as written.
        /// </summary>
        public string ResolveVariables(string input, bool isRegExScope, IParameters modParams = null) {
            string output = input;

            bool anythingChanged = true;
            // Reset to 0 whenever a name is resolved for the first time, and incremented once per
            // pass. Reaching 100 means 100 passes in a row found no new name, as with a variable
            // whose value refers back to itself; the original input is then returned.
            int iterationsWithoutNewVariable = 0;

            HashSet<string> resolvedVariables = new HashSet<string>();

            // Continue while variables could be resolved (they could have resolved to other variable names). Continue if iterations stay the same to prevent infinite loops.
            while (anythingChanged && iterationsWithoutNewVariable < 100) {
                anythingChanged = false;

                output = RegularExpressions.VariableReference().Replace(output, match => {
                    // First group will always be present - otherwise there is a bug since the regex expectes at least one character.
                    string variableName = match.Groups[1].Value;
                    bool decryptRequested = false;

                    // A trailing ':decrypt' is removed before lookup, and only a string value is
                    // then passed to _decrypt.
                    if (variableName.EndsWith(":decrypt")) {
                        variableName = variableName[..^":decrypt".Length];
                        decryptRequested = true;
                    }

                    try {
                        // On failure variableValue holds match.Value, so the reference text is
                        // returned unchanged and anythingChanged stays false.
                        if (!TryResolveVariable(input, resolvedVariables, variableName, _variables.TryGetValue, out object variableValue, ref iterationsWithoutNewVariable, match.Value)) {
                            return variableValue.ToString();
                        }

                        switch (variableValue) {
                            case bool:
                            case int:
                            case long:
                                anythingChanged = true;
                                return variableValue.ToString();

                            case double doubleValue:
                                anythingChanged = true;
                                // Fixed en-US formatting keeps the decimal point independent of
                                // the current culture; for example, 1.5 becomes "1.5".
                                return doubleValue.ToString("G", new CultureInfo("en-US"));

                            case string stringValue:
                                anythingChanged = true;

                                // Inside a regular-expression scope, a substituted value is
                                // escaped unless the variable's name contains "[regex]".
                                if (isRegExScope && !variableName.Contains("[regex]")) {
                                    stringValue = stringValue.Escape('\\', RegexCharsToEscape);
                                }

                                if (decryptRequested) {
                                    return _decrypt(stringValue);
                                }

                                return stringValue;

                            default:
                                _logger.LogWarning("Unable to resolve variable '{variableName}' because it has an unexpected type '{variableType}'.", variableName, variableValue.GetType());
                                // Return the original match value to prevent a change.
                                return match.Value;
                        }
                    } catch (Exception e) {
                        _logger.LogWarning(e, "Unable to resolve variable '{variableName}'.", variableName);

                        // Return the original match value to prevent a change.
                        return match.Value;
                    }
                });

                // global mod params are placed inside the engine like p_xxx
                if (modParams != null) {
                    // If the entire current output equals a module parameter name, it is replaced
                    // by that parameter's value, with null becoming an empty string.
                    if (modParams.TryGetValue(output, out object modParamValue)) {
                        string modParamValueString = modParamValue?.ToString() ?? string.Empty;

                        output = modParamValueString;
                        anythingChanged = true;

                        if (resolvedVariables.Add(output)) {
                            iterationsWithoutNewVariable = 0;
                        }
                    }

                    // An unknown parameter leaves its match text in place, because the fallback
                    // value is match.Value.
                    output = RegularExpressions.ModParamReference().Replace(output, match => {
                        string modParamName = match.Groups[1].Value;

                        if (TryResolveVariable(input, resolvedVariables, modParamName, modParams.TryGetValue, out object modParamValue, ref iterationsWithoutNewVariable, match.Value)) {
                            anythingChanged = true;
                        }

                        return modParamValue.ToString();
                    });

                    output = RegularExpressions.ModParamLcReference().Replace(output, match => {
                        string modParamName = match.Groups[1].Value;

                        if (TryResolveVariable(input, resolvedVariables, modParamName, modParams.TryGetValue, out object modParamValue, ref iterationsWithoutNewVariable, match.Value)) {
                            anythingChanged = true;
                        }

                        // This variant lowers the resolved value. An unresolved reference is kept
                        // but lowered too, since the fallback is match.Value.
                        return modParamValue.ToString().ToLower();
                    });
                }

                iterationsWithoutNewVariable++;
            }

            // A self-reference returns the untouched input rather than a partly resolved string.
            if (iterationsWithoutNewVariable >= 100) {
                _logger.LogWarning("Caution! At least one variable has a direct or indirect self-reference and could not be resolved in '{currentlyResolved}'. Original input was: '{input}'.", output, input);
                return input;
            }

            // Output prefixed with [formatted] is split on '|' into a format string and its
            // arguments: "[formatted]{0}-{1}|a|b" gives "a-b".
            if (output.StartsWith("[formatted]")) {
                string[] parameters = output.Replace("[formatted]", "").Split('|');
                output = string.Format(parameters[0], parameters.Skip(1).ToArray());
            }

            return output;
        }

        /// <summary>
        /// Shared by variable and module-parameter lookups through tryGetValue. Returns false for a
        /// missing or null value, with value set to fallbackValue. On success it records the name,
        /// and resets the loop counter only when the name is new.
        /// </summary>
        private bool TryResolveVariable(string input, HashSet<string> resolvedVariables, string variableName, TryGetValueDelegate tryGetValue, out object value, ref int iterationsWithoutNewVariable, object fallbackValue) {
            if (!tryGetValue(variableName, out object retValVar)) {
                _logger.LogDebug("The variable '{variableName}' could not be resolved while resolving '{input}'.", variableName, input);

                value = fallbackValue;
                return false;
            }

            if (retValVar == null) {
                _logger.LogDebug("The variable '{variableName}' exists but has a null value. Resolving it as if it was never set.", variableName);

                value = fallbackValue;
                return false;
            }

            // Can resolve this variable - certainly something has changed. Prevent rechecking the same thing twice.
            if (resolvedVariables.Add(variableName)) {
                // Reset counter because there is still thing to be resolved.
                iterationsWithoutNewVariable = 0;
            }

            value = retValVar;
            return true;
        }

        /// <summary>
        /// Matches the TryGetValue shape of both the variable dictionary and IParameters, so either
        /// can be passed in.
        /// </summary>
        private delegate bool TryGetValueDelegate(string key, out object value);
    }
}
