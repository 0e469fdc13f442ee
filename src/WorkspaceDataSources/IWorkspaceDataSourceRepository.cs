/*
 * Repository for workspace data sources that adds paged, sorted and filtered listing within one
 * workspace, a matching count, and a lookup of data sources still waiting to be processed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.WorkspaceDataSources;

public interface IWorkspaceDataSourceRepository : IRepository<WorkspaceDataSource, Guid>
{
    /// <summary>
    /// With the defaults of skip 0 and int.MaxValue results, every matching data source is returned
    /// in a single list.
    /// </summary>
    Task<List<WorkspaceDataSource>> GetListByWorkspaceIdAsync(
        Guid workspaceId,
        int skipCount = 0,
        int maxResultCount = int.MaxValue,
        string sorting = null,
        string filter = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the filter but no paging or sorting, so it can supply the total count for a page from
    /// the list method.
    /// </summary>
    Task<long> GetCountByWorkspaceIdAsync(
        Guid workspaceId,
        string filter = null,
        CancellationToken cancellationToken = default);

    Task<List<WorkspaceDataSource>> GetUnprocessedByWorkspaceIdAsync(
        Guid workspaceId,
        CancellationToken cancellationToken = default);
}
