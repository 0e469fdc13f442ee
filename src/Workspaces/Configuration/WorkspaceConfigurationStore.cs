using System.Threading.Tasks;
using Ixtetor.AIManagement.Factory;
using Ixtetor.Vcp;
using Ixtetor.Vcp.AI;
using Ixtetor.Vcp.Caching;
using Ixtetor.Vcp.DependencyInjection;

namespace Ixtetor.AIManagement.Workspaces.Configuration;

/// <summary>
/// Replaces other registrations of the store, so configuration reads go through this cache.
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
        IWorkspaceRepository chatClientRepository,
        IDistributedCache<ChatClientCreationConfiguration> singleItemCache,
        IApplicationInfoAccessor applicationInfoAccessor)
    {
        WorkspaceRepository = chatClientRepository;
        SingleItemCache = singleItemCache;
        ApplicationInfoAccessor = applicationInfoAccessor;
    }

    /// <summary>
    /// Cached per application name and workspace name. A miss loads from the repository, and
    /// WorkspaceChangedHandler evicts the entry when the workspace changes.
    /// </summary>
    public async Task<ChatClientCreationConfiguration?> GetOrNullAsync(string name)
    {
        var cacheKey = WorkspaceConfigurationCacheKeyGenerator.Create(
            ApplicationInfoAccessor.ApplicationName,
            name);

        var result = await SingleItemCache.GetOrAddAsync(cacheKey, async () =>
        {
            return await GetFromRepositoryAsync(name);
        });

        return result;
    }

    public Task<ChatClientCreationConfiguration?> GetOrNullAsync<T>()
    {
        // The name comes from the WorkspaceName attribute on T.
        var workspaceName = WorkspaceNameAttribute.GetWorkspaceName<T>();

        return GetOrNullAsync(workspaceName);
    }

    private async Task<ChatClientCreationConfiguration?> GetFromRepositoryAsync(string name)
    {
        var chatClient = await WorkspaceRepository.FindByNameAsync(name);
        if (chatClient is null)
        {
            // An unknown name yields null, not an exception.
            return null;
        }

        // Embedder, vector-store and MCP settings are not copied. HasEmbedderConfiguration only
        // flags a non-null embedder provider, and a null provider becomes an empty string.
        return new ChatClientCreationConfiguration
        {
            WorkspaceId = chatClient.Id,
            Name = chatClient.Name,
            Provider = chatClient.Provider ?? string.Empty,
            ApiKey = chatClient.ApiKey,
            ModelName = chatClient.ModelName,
            SystemPrompt = chatClient.SystemPrompt,
            Temperature = chatClient.Temperature,
            ApiBaseUrl = chatClient.ApiBaseUrl,
            Description = chatClient.Description,
            IsActive = chatClient.IsActive,
            IsSystem = chatClient.IsSystem,
            OverrideSystemConfiguration = chatClient.OverrideSystemConfiguration,
            RequiredPermissionName = chatClient.RequiredPermissionName,
            HasEmbedderConfiguration = chatClient.EmbedderProvider is not null,
        };
    }
}
