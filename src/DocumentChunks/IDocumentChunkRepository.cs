/*
 * Repository for document chunks that adds reads and a bulk delete keyed by data source id, and a
 * read keyed by workspace id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.DocumentChunks;

public interface IDocumentChunkRepository : IRepository<DocumentChunk, Guid>
{
    Task<List<DocumentChunk>> GetByDataSourceIdAsync(
        Guid dataSourceId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns how many chunks were removed; the indexing job logs this count only when it is above
    /// zero.
    /// </summary>
    Task<int> DeleteByDataSourceIdAsync(
        Guid dataSourceId,
        CancellationToken cancellationToken = default);

    Task<List<DocumentChunk>> GetByWorkspaceIdAsync(
        Guid workspaceId,
        CancellationToken cancellationToken = default);
}
