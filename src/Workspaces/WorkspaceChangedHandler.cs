/*
 * Evicts a workspace's cached chat client configuration whenever a local entity-changed event is
 * raised for it, so the next read through the configuration store reloads it from the repository.
 */
using System.Threading.Tasks;
using Ixtetor.AIManagement.Factory;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Caching;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Domain.Entities.Events;
using Ixtetor.Vcp.EventBus;

namespace Ixtetor.AIManagement.Workspaces;

public class WorkspaceChangedHandler
    : ILocalEventHandler<EntityChangedEventData<Workspace>>,
      ITransientDependency
{
    private readonly IDistributedCache<ChatClientCreationConfiguration> _cache;
    private readonly IApplicationInfoAccessor _applicationInfoAccessor;

    public WorkspaceChangedHandler(IDistributedCache<ChatClientCreationConfiguration> cache, IApplicationInfoAccessor applicationInfoAccessor)
    {
        _cache = cache;
        _applicationInfoAccessor = applicationInfoAccessor;
    }

    /// <summary>
    /// Only the entity's current name is used, so an entry cached under an earlier name is not
    /// reached here; the rename path in ApplicationWorkspaceManager evicts that entry itself.
    /// </summary>
    public Task HandleEventAsync(EntityChangedEventData<Workspace> eventData)
    {
        // The key is built as WorkspaceConfigurationStore builds it, from the reading application's name.
        return _cache.RemoveAsync(WorkspaceConfigurationCacheKeyGenerator.Create(
            _applicationInfoAccessor.ApplicationName,
            eventData.Entity.Name));
    }
}
