using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

/// <summary>
/// Stands for the submission cache that the configuration selects and makes it on the first call.
/// The actions get their cache when the engine initializes the extension, before a profile has set
/// r_submission_cache; the first call comes from a running profile.
/// </summary>
public class DeferredSubmissionCache : DispatchProxy
{
    private Lazy<ISubmissionCache> _cache = null!;

    public static ISubmissionCache Create(Func<ISubmissionCache> createCache)
    {
        var proxy = Create<ISubmissionCache, DeferredSubmissionCache>();
        ((DeferredSubmissionCache)(object)proxy)._cache = new Lazy<ISubmissionCache>(createCache);
        return proxy;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        // A cache never made has nothing to release.
        if (targetMethod!.Name == nameof(IDisposable.Dispose) && !_cache.IsValueCreated)
        {
            return null;
        }

        try
        {
            return targetMethod.Invoke(_cache.Value, args);
        }
        catch (TargetInvocationException exception) when (exception.InnerException != null)
        {
            ExceptionDispatchInfo.Throw(exception.InnerException);
            throw;
        }
    }
}
