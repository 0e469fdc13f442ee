using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.VectorStores;

public interface IVectorStore
{
    /// <summary>
    /// Prepares the collection of the workspace the store was created for.
    /// </summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds the vector, or replaces the one stored under the same external id.
    /// </summary>
    Task StoreAsync(
        Guid workspaceId,
        string externalId,
        float[] embedding,
        IDictionary<string, object> metadata,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The topK vectors most like the given one, the most similar first.
    /// </summary>
    Task<IReadOnlyList<VectorSearchResult>> SearchAsync(
        Guid workspaceId,
        float[] vector,
        int topK,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the workspace's vectors whose "data_source_id" metadata is the data source's id and
    /// returns how many it removed.
    /// </summary>
    Task<int> DeleteAllByDataSourceAsync(
        Guid workspaceId,
        Guid dataSourceId,
        CancellationToken cancellationToken = default);
}
