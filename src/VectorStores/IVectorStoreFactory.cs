using System;
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.VectorStores;

/// <summary>
/// Builds the vector stores of one provider, the name a workspace's VectorStoreProvider matches.
/// </summary>
public interface IVectorStoreFactory
{
    string Provider { get; }

    Task<IVectorStore> CreateAsync(Guid workspaceId, string? settings);
}
