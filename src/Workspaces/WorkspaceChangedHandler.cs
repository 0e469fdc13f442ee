using System.Threading.Tasks;
using Ixtetor.AIManagement.Factory;
using Ixtetor.Vcp.Caching;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Domain.Entities.Events;
using Ixtetor.Vcp.EventBus;

namespace Ixtetor.AIManagement.Workspaces;

/// <summary>
/// Evicts the cached configuration for a workspace whenever it changes, so the next read rebuilds
/// it from the repository.
/// </summary>
public class WorkspaceChangedHandler
    : ILocalEventHandler<EntityChangedEventData<Workspace>>,
      ITransientDependency
{
    private readonly IDistributedCache<ChatClientCreationConfiguration> _cache;

    public WorkspaceChangedHandler(IDistributedCache<ChatClientCreationConfiguration> cache)
    {
        _cache = cache;
    }

    public Task HandleEventAsync(EntityChangedEventData<Workspace> eventData)
    {
        // A null application name maps to an empty string, as CreateAsync stores it.
        return _cache.RemoveAsync(WorkspaceConfigurationCacheKeyGenerator.Create(
            eventData.Entity.ApplicationName ?? string.Empty,
            eventData.Entity.Name));
    }
}
