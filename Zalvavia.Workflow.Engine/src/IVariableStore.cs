/*
 * Keyed variable storage with typed get and set, replacement through a function, resolution of
 * variables in text, and persistence to and restore from disk.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.Extensions;

namespace Zalvavia.Workflow.Engine;

public interface IVariableStore
{
    void Set<T>(string key, T value);

    void Replace<T>(string key, Func<T, T> replacementFunction, T defaultOldValue);

    T Get<T>(string key);

    T Get<T>(string key, T defaultValue);

    IReadOnlyDictionary<string, object> GetVariables();

    string ResolveVariables(string text, bool isRegexContext, IParameters? modParams = null);

    object Get(string key);

    IEnumerable<string> GetKeys();

    bool KeyExists(string key);

    void RemoveVariable(string name);

    /// <summary>
    /// The parameterless Clear sits alongside an overload that chooses profile and runtime
    /// variables separately.
    /// </summary>
    void Clear();

    void RestoreVariables(string restoreFromPath, bool isResume);

    void PersistVariables(string persistenceDirectory);

    void CleanupPersistenceFiles(string persistenceDirectory);

    public void Clear(bool clearProfileVariables, bool clearRuntimeVariables);
}
