/*
 * Provides named locks backed by files. Each lock is a file in a lock folder, held open with no
 * sharing for as long as the lock lasts. The local exception types derive from the contract ones,
 * so callers can catch either. Acquiring opens the file, writes the job id, and records the stream
 * together with an optional auto-release timer. ReleaseLock and Cleanup dispose the timer, close
 * the stream and delete the file. The timer callback goes through the public ReleaseLock and
 * swallows any error it raises.
 */
using System.Security.Cryptography;
using System.Text;
using Zalvavia.Workflow.Common.Configuration;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine;

public class LockNameMissingException : Zalvavia.Workflow.Engine.ExtensionContracts.v1.LockNameMissingException
{
    public LockNameMissingException()
    {
    }
}

public class LockAlreadyAcquiredException : Zalvavia.Workflow.Engine.ExtensionContracts.v1.LockAlreadyAcquiredException
{
    public LockAlreadyAcquiredException(string name) : base( name)
    {
    }
}

public class LockNotFoundException : Zalvavia.Workflow.Engine.ExtensionContracts.v1.LockNotFoundException
{
    public LockNotFoundException(string name)
        : base(name)
    {
    }
}

public class LockTimeoutException : Zalvavia.Workflow.Engine.ExtensionContracts.v1.LockTimeoutException
{
    public LockTimeoutException(string name, string path, Exception innerException)
        : base(name, path, innerException)
    {
    }
}

/// <summary>
/// Pairs an open lock stream with its auto-release timer, if there is one, so that both are
/// disposed together on release.
/// </summary>
internal class LockEntry
{
    internal FileStream FileStream { get; }
    internal Timer ?AutoReleaseTimer { get; }

    internal LockEntry(FileStream fileStream, Timer? autoReleaseTimer)
    {
        FileStream = fileStream;
        AutoReleaseTimer = autoReleaseTimer;
    }
}

/// <summary>
/// File-based named locks. The open stream with FileShare.None is the lock (an exclusive lock on the
/// file, also against other processes), and _locks tracks the locks held by this instance under its
/// own monitor.
/// </summary>
public class LockProvider : ILockProvider, Zalvavia.Workflow.Engine.ExtensionContracts.v1.ILockProvider
{
    private readonly Workflow.Common.Configuration.IConfiguration _config;
    private readonly ILogger<LockProvider> _logger;
    /// <summary>
    /// Keyed by name alone, so this instance cannot hold the same name twice, even under different
    /// folders.
    /// </summary>
    private readonly Dictionary<string, LockEntry> _locks = new();

    public LockProvider(Zalvavia.Workflow.Common.Configuration.IConfiguration config, ILogger<LockProvider> logger)
    {
        _config = config;
        _logger = logger;
    }

    /// <summary>
    /// Holds the _locks monitor for the whole wait, so while one call retries, every other acquire,
    /// release, cleanup and timer callback on this instance blocks. A retryTimeoutSeconds of 0 or
    /// less retries forever with 500 ms pauses. A positive value throws LockTimeoutException once
    /// that many seconds have passed since entry, checked after each pause; for example, 2 gives up
    /// after roughly 2 to 2.5 seconds.
    /// </summary>
    public void AcquireLock(string name, string? path = null, bool createPath = false, int retryTimeoutSeconds = 0, int autoReleaseTimeoutSeconds = 0, string? jobId = null)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new LockNameMissingException();
        }

        lock (_locks)
        {
            var now = DateTimeOffset.UtcNow;

            if (string.IsNullOrEmpty(path))
            {
                // With no path given, the default folder under the config path is always created,
                // and any failure surfaces as CreateLockDirectoryException.
                path = Path.Combine(_config.ConfigPath, "Repositories", "Lock");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    throw new CreateLockDirectoryException(path, ex);
                }
            }

            // A caller-supplied folder is created only when createPath is set. Otherwise, a
            // missing folder makes File.Open throw DirectoryNotFoundException, which the retry
            // filter does not match because it requires exactly IOException, so the call fails at
            // once.
            if (!Directory.Exists(path) & createPath)
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    throw new CreateLockDirectoryException(path, ex);
                }
            }

            if (_locks.ContainsKey(name))
            {
                throw new LockAlreadyAcquiredException(name);
            }

            while (true)
            {
                FileStream? fileStream = null;

                try
                {
                    // FileShare.None makes the open fail while any other handle to the file, in
                    // this process or another, is open.
                    fileStream = File.Open(Path.Combine(path, name), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

                    // A one-shot timer (its period is infinite) releases the lock by name after
                    // autoReleaseTimeoutSeconds. A value of 0 or less means the lock lasts until
                    // it is released.
                    var autoReleaseTimer = autoReleaseTimeoutSeconds > 0
                        ? new Timer(o =>
                            {
                                try
                                {
                                    ReleaseLock((string)o!);
                                }
                                catch
                                {
                                    // ignore
                                }
                            },
                            name, // Lock name
                            TimeSpan.FromSeconds(autoReleaseTimeoutSeconds), // Lock timeout
                            Timeout.InfiniteTimeSpan)
                        : null;

                    if (string.IsNullOrEmpty(jobId))
                    {
                        jobId = "?";
                    }

                    fileStream.Write(Encoding.UTF8.Preamble);
                    fileStream.Write(Encoding.UTF8.GetBytes(jobId));
                    fileStream.Flush();
                    _locks.Add(name, new LockEntry(fileStream, autoReleaseTimer));
                    break;
                }
                // A lock file held by another job fails to open with a plain IOException (sharing
                // violation) and is tried again; other errors opening it end the request.
                catch (Exception e) when (fileStream != null || e.GetType() == typeof(IOException))
                {
                    // A stream opened before the failure, for example when a write fails, is
                    // closed so the next attempt can reopen the file.
                    fileStream?.Close();
                    _logger.LogError(e, "Error acquiring lock \"{LockName}\"", name);
                    Thread.Sleep(500);
                    if (retryTimeoutSeconds > 0 && DateTimeOffset.UtcNow > now.AddSeconds(retryTimeoutSeconds))
                    {
                        throw new LockTimeoutException(name, path, e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The entry is removed before the release steps run, so a close or delete failure, which is
    /// only logged, still leaves the name free for a new acquire.
    /// </summary>
    public void ReleaseLock(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new LockNameMissingException();
        }

        lock (_locks)
        {
            if (!_locks.Remove(name, out var entry))
            {
                throw new LockNotFoundException(name);
            }

            ReleaseLock(entry, name);
        }
    }

    /// <summary>
    /// Disposes the timer, then closes the stream, which ends the exclusive hold, then deletes the
    /// file. Each step catches and logs its own error, so the later steps still run.
    /// </summary>
    private void ReleaseLock(LockEntry entry, string name)
    {
        if (entry.AutoReleaseTimer != null)
        {
            try
            {
                entry.AutoReleaseTimer.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error disposing lock \"{LockName}\" autorelease timer", name);
            }
        }

        try
        {
            entry.FileStream.Close();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error closing lock \"{LockName}\" file \"{FileName}\"", name, entry.FileStream.Name);
        }

        try
        {
            File.Delete(entry.FileStream.Name);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error deleting lock \"{LockName}\" file \"{FileName}\"", name, entry.FileStream.Name);
        }
    }

    /// <summary>
    /// Releases every lock this instance holds, logging rather than throwing on per-lock errors,
    /// and then empties the map. The private overload is used so the dictionary is not changed
    /// while it is being enumerated.
    /// </summary>
    public void Cleanup()
    {
        lock (_locks)
        {
            foreach (var (key, entry) in _locks)
            {
                ReleaseLock(entry, key);
            }

            _locks.Clear();
        }
    }
}
