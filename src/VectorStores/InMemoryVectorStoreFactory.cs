using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;

namespace Ixtetor.AIManagement.VectorStores;

/// <summary>
/// Vector stores kept in memory for the life of the application, one collection per workspace.
/// The workspace's settings are not used.
/// </summary>
[ExposeServices(typeof(IVectorStoreFactory))]
public class InMemoryVectorStoreFactory : IVectorStoreFactory, ISingletonDependency
{
    private readonly ConcurrentDictionary<Guid, InMemoryVectorStore.Collection> _collections = new();

    public string Provider => "InMemory";

    public Task<IVectorStore> CreateAsync(Guid workspaceId, string? settings)
    {
        return Task.FromResult<IVectorStore>(new InMemoryVectorStore(_collections, workspaceId));
    }
}
