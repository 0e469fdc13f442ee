// Stand-in for the Ixtetor.Vcp framework: background jobs, run in process when they are enqueued.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixtetor.Vcp.BackgroundJobs;

public interface IAsyncBackgroundJob<in TArgs>
{
    Task ExecuteAsync(TArgs args);
}

public abstract class AsyncBackgroundJob<TArgs> : IAsyncBackgroundJob<TArgs>, IHasLazyServiceProvider
{
    public IServiceProvider LazyServiceProvider { get; set; } = null!;

    protected ILogger Logger => LazyServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType().FullName!);

    public abstract Task ExecuteAsync(TArgs args);
}

public class VcpBackgroundJobOptions
{
    /// <summary>
    /// The known jobs, by the type of their arguments.
    /// </summary>
    public Dictionary<Type, Type> JobTypes { get; } = new();

    public void AddJob<TJob>()
    {
        var argsType = typeof(TJob).GetInterfaces()
            .Single(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAsyncBackgroundJob<>))
            .GetGenericArguments()[0];
        JobTypes[argsType] = typeof(TJob);
    }
}

public interface IBackgroundJobManager
{
    Task<string> EnqueueAsync<TArgs>(TArgs args);
}

/// <summary>
/// Runs the job of the arguments' type in a new scope before returning. A failed job is logged and
/// does not throw into the caller.
/// </summary>
public class InProcessBackgroundJobManager(
    IServiceScopeFactory serviceScopeFactory,
    IOptions<VcpBackgroundJobOptions> options,
    ILogger<InProcessBackgroundJobManager> logger) : IBackgroundJobManager, ISingletonDependency
{
    public async Task<string> EnqueueAsync<TArgs>(TArgs args)
    {
        var jobId = Guid.NewGuid().ToString();
        if (!options.Value.JobTypes.TryGetValue(typeof(TArgs), out var jobType))
        {
            throw new ArgumentException($"No background job is registered for {typeof(TArgs).FullName}.");
        }

        await using var scope = serviceScopeFactory.CreateAsyncScope();
        try
        {
            await ((IAsyncBackgroundJob<TArgs>)scope.ServiceProvider.GetRequiredService(jobType)).ExecuteAsync(args);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Background job {JobId} ({JobType}) failed", jobId, jobType.Name);
        }

        return jobId;
    }
}
