/*
 * Stores workspace data sources in memory and lists them per workspace: filtered, sorted and paged
 * lists, their count, and the sources not yet processed. The paged list and the count share
 * ApplyFilter, so a page and its total cover the same matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.WorkspaceDataSources;

public class WorkspaceDataSourceRepository
    : InMemoryRepository<WorkspaceDataSource, Guid>, IWorkspaceDataSourceRepository, ITransientDependency
{
    public virtual Task<List<WorkspaceDataSource>> GetListByWorkspaceIdAsync(
        Guid workspaceId,
        int skipCount = 0,
        int maxResultCount = int.MaxValue,
        string? sorting = null,
        string? filter = null,
        CancellationToken cancellationToken = default)
    {
        // A blank sorting text sorts by FileName ascending. Otherwise the text is parsed by
        // Dynamic LINQ, for example "CreationTime desc". Skip and Take then page the sorted
        // matches.
        return Task.FromResult(ApplyFilter(workspaceId, filter)
            .OrderBy(sorting.IsNullOrWhiteSpace() ? nameof(WorkspaceDataSource.FileName) : sorting)
            .Skip(skipCount)
            .Take(maxResultCount)
            .ToList());
    }

    public virtual Task<long> GetCountByWorkspaceIdAsync(
        Guid workspaceId,
        string? filter = null,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult(ApplyFilter(workspaceId, filter).LongCount());
    }

    public virtual Task<List<WorkspaceDataSource>> GetUnprocessedByWorkspaceIdAsync(
        Guid workspaceId,
        CancellationToken cancellationToken = default)
    {
        // Ignores any text filter and returns every source of the workspace whose IsProcessed is
        // false.
        return GetListAsync(x => x.WorkspaceId == workspaceId && !x.IsProcessed, cancellationToken);
    }

    /// <summary>
    /// The filter matches part of the file name or the description, ignoring case.
    /// </summary>
    protected virtual IQueryable<WorkspaceDataSource> ApplyFilter(Guid workspaceId, string? filter)
    {
        // The workspace restriction applies even when the filter is blank, so a blank filter lists
        // only that workspace's sources. A filter of "report" matches a FileName of
        // "Q1-Report.pdf". Description is checked for null before Contains is called on it.
        return GetQueryable().Where(x => x.WorkspaceId == workspaceId
            && (filter.IsNullOrWhiteSpace()
                || x.FileName.Contains(filter, StringComparison.OrdinalIgnoreCase)
                || (x.Description != null && x.Description.Contains(filter, StringComparison.OrdinalIgnoreCase))));
    }
}
