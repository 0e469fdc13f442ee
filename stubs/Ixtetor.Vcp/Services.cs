// Stand-in for the Ixtetor.Vcp framework: ids, time, cancellation, units of work, the local event
// bus, the typed distributed cache, data seeding and workspace names.
using System;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.Vcp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class GuidGenerator : IGuidGenerator, ISingletonDependency
    {
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Ixtetor.Vcp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    public class Clock : IClock, ISingletonDependency
    {
        public DateTime Now => DateTime.Now;
    }
}

namespace Ixtetor.Vcp.Threading
{
    public interface ICancellationTokenProvider
    {
        CancellationToken Token { get; }
    }

    /// <summary>
    /// There is no request here, so there is no token to give.
    /// </summary>
    public class NullCancellationTokenProvider : ICancellationTokenProvider, ISingletonDependency
    {
        public CancellationToken Token => CancellationToken.None;
    }
}

namespace Ixtetor.Vcp.Uow
{
    /// <summary>
    /// Marks a method that runs in one unit of work; the in-memory store has no transaction to open.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class UnitOfWorkAttribute(bool isTransactional = false) : Attribute
    {
        public bool IsTransactional { get; } = isTransactional;
    }
}

namespace Ixtetor.Vcp.EventBus
{
    public interface ILocalEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface ILocalEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData);
    }

    /// <summary>
    /// Calls every registered handler of the event's type, in the publisher's scope.
    /// </summary>
    public class LocalEventBus(IServiceProvider serviceProvider) : ILocalEventBus, ITransientDependency
    {
        public async Task PublishAsync<TEvent>(TEvent eventData)
        {
            foreach (var handler in serviceProvider.GetServices<ILocalEventHandler<TEvent>>())
            {
                await handler.HandleEventAsync(eventData);
            }
        }
    }
}

namespace Ixtetor.Vcp.Caching
{
    public interface IDistributedCache<TCacheItem> where TCacheItem : class
    {
        Task<TCacheItem?> GetOrAddAsync(string key, Func<Task<TCacheItem?>> factory, CancellationToken token = default);

        Task RemoveAsync(string key, CancellationToken token = default);
    }

    /// <summary>
    /// Keeps items as JSON in the registered distributed cache, under keys prefixed by the item type.
    /// </summary>
    public class DistributedCache<TCacheItem>(IDistributedCache cache) : IDistributedCache<TCacheItem>
        where TCacheItem : class
    {
        private static string NormalizeKey(string key) => $"{typeof(TCacheItem).FullName}:{key}";

        public async Task<TCacheItem?> GetOrAddAsync(string key, Func<Task<TCacheItem?>> factory, CancellationToken token = default)
        {
            var cached = await cache.GetAsync(NormalizeKey(key), token);
            if (cached != null)
            {
                return JsonSerializer.Deserialize<TCacheItem>(cached);
            }

            var item = await factory();
            await cache.SetAsync(NormalizeKey(key), JsonSerializer.SerializeToUtf8Bytes(item), new DistributedCacheEntryOptions(), token);
            return item;
        }

        public Task RemoveAsync(string key, CancellationToken token = default) => cache.RemoveAsync(NormalizeKey(key), token);
    }
}

namespace Ixtetor.Vcp.Data
{
    public class DataSeedContext;

    public interface IDataSeedContributor
    {
        Task SeedAsync(DataSeedContext context);
    }

    public interface IDataSeeder
    {
        Task SeedAsync(DataSeedContext? context = null);
    }

    /// <summary>
    /// Runs every registered contributor in a scope of its own.
    /// </summary>
    public class DataSeeder(IServiceScopeFactory serviceScopeFactory) : IDataSeeder, ITransientDependency
    {
        public async Task SeedAsync(DataSeedContext? context = null)
        {
            await using var scope = serviceScopeFactory.CreateAsyncScope();
            foreach (var contributor in scope.ServiceProvider.GetServices<IDataSeedContributor>())
            {
                await contributor.SeedAsync(context ?? new DataSeedContext());
            }
        }
    }
}

namespace Ixtetor.Vcp.AI
{
    /// <summary>
    /// Names the workspace whose configuration a type uses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class WorkspaceNameAttribute(string name) : Attribute
    {
        public string Name { get; } = name;

        public static string GetWorkspaceName<T>()
            => typeof(T).GetCustomAttribute<WorkspaceNameAttribute>()?.Name ?? typeof(T).FullName!;
    }
}
