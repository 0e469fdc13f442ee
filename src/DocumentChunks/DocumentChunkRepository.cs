/*
 * Keeps document chunks in the in-memory repository and finds or deletes them by exact data source
 * id or workspace id. Deleting first loads the matching chunks and then removes them, so the count
 * it returns is the number of chunks found.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.DocumentChunks;

public class DocumentChunkRepository : InMemoryRepository<DocumentChunk, Guid>, IDocumentChunkRepository, ITransientDependency
{
    public virtual Task<List<DocumentChunk>> GetByDataSourceIdAsync(Guid dataSourceId, CancellationToken cancellationToken = default)
    {
        return GetListAsync(x => x.DataSourceId == dataSourceId, cancellationToken);
    }

    /// <summary>
    /// Returns 0 when no chunk has this data source id. DeleteManyAsync goes through DeleteAsync
    /// one chunk at a time, so each removed chunk publishes its own change event.
    /// </summary>
    public virtual async Task<int> DeleteByDataSourceIdAsync(Guid dataSourceId, CancellationToken cancellationToken = default)
    {
        var chunks = await GetByDataSourceIdAsync(dataSourceId, cancellationToken);
        await DeleteManyAsync(chunks, cancellationToken: cancellationToken);
        return chunks.Count;
    }

    public virtual Task<List<DocumentChunk>> GetByWorkspaceIdAsync(Guid workspaceId, CancellationToken cancellationToken = default)
    {
        return GetListAsync(x => x.WorkspaceId == workspaceId, cancellationToken);
    }
}
