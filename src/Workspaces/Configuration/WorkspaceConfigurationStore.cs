/*
 * Supplies the chat client creation settings for a workspace by name. Reads go through a
 * distributed cache keyed by the current application's name plus the workspace name. On a cache
 * miss the workspace is loaded from the repository and mapped into a
 * ChatClientCreationConfiguration. The generic overload takes the name from the
 * WorkspaceNameAttribute of its type argument. Entries are evicted by the workspace change handler
 * and, under the old name, by ApplicationWorkspaceManager.SetNameAsync before a rename.
 */
using System.Threading.Tasks;
using Ixtetor.AIManagement.Factory;
using Ixtetor.Vcp;
using Ixtetor.Vcp.AI;
using Ixtetor.Vcp.Caching;
using Ixtetor.Vcp.DependencyInjection;

namespace Ixtetor.AIManagement.Workspaces.Configuration;

/// <summary>
/// Replaces any other registration of the store and exposes both the concrete class and the
/// interface.
/// </summary>
[Dependency(ReplaceServices = true)]
[ExposeServices(typeof(WorkspaceConfigurationStore), typeof(IWorkspaceConfigurationStore))]
public class WorkspaceConfigurationStore :
    IWorkspaceConfigurationStore,
    ITransientDependency
{
    protected IWorkspaceRepository WorkspaceRepository { get; }
    protected IDistributedCache<ChatClientCreationConfiguration> SingleItemCache { get; }
    protected IApplicationInfoAccessor ApplicationInfoAccessor { get; }

    public WorkspaceConfigurationStore(
        IWorkspaceRepository workspaceRepository,
        IDistributedCache<ChatClientCreationConfiguration> singleItemCache,
        IApplicationInfoAccessor applicationInfoAccessor)
    {
        WorkspaceRepository = workspaceRepository;
        SingleItemCache = singleItemCache;
        ApplicationInfoAccessor = applicationInfoAccessor;
    }

    public async Task<ChatClientCreationConfiguration?> GetOrNullAsync(string name)
    {
        var cacheKey = WorkspaceConfigurationCacheKeyGenerator.Create(
            ApplicationInfoAccessor.ApplicationName,
            name);

        return await SingleItemCache.GetOrAddAsync(cacheKey, async () =>
        {
            return await GetFromRepositoryAsync(name);
        });
    }

    public Task<ChatClientCreationConfiguration?> GetOrNullAsync<T>()
    {
        var workspaceName = WorkspaceNameAttribute.GetWorkspaceName<T>();

        return GetOrNullAsync(workspaceName);
    }

    private async Task<ChatClientCreationConfiguration?> GetFromRepositoryAsync(string name)
    {
        var workspace = await WorkspaceRepository.FindByNameAsync(name);
        if (workspace is null)
        {
            // A missing workspace gives null rather than an exception, and GetOrNullAsync passes
            // that null on.
            return null;
        }

        // Provider falls back to an empty string. For the embedder, only whether a provider is set
        // is exposed, not its model or key.
        return new ChatClientCreationConfiguration
        {
            WorkspaceId = workspace.Id,
            Name = workspace.Name,
            Provider = workspace.Provider ?? string.Empty,
            ApiKey = workspace.ApiKey,
            ModelName = workspace.ModelName,
            SystemPrompt = workspace.SystemPrompt,
            Temperature = workspace.Temperature,
            ApiBaseUrl = workspace.ApiBaseUrl,
            Description = workspace.Description,
            IsActive = workspace.IsActive,
            IsSystem = workspace.IsSystem,
            OverrideSystemConfiguration = workspace.OverrideSystemConfiguration,
            RequiredPermissionName = workspace.RequiredPermissionName,
            HasEmbedderConfiguration = workspace.EmbedderProvider is not null,
        };
    }
}
