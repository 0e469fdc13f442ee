/*
 * Stores workspaces in the in-memory repository and serves lookups by name, filtered and paged
 * lists, and filtered counts. The list and the count share ApplyFilter, so a page and its total
 * come from the same matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.Workspaces;

public class WorkspaceRepository : InMemoryRepository<Workspace, Guid>, IWorkspaceRepository, ITransientDependency
{
    /// <summary>
    /// With duplicate names, this returns the first in store order. With no match, it returns null
    /// despite the non-nullable return type, because the ! only silences the warning.
    /// </summary>
    public virtual async Task<Workspace> FindByNameAsync(string name, CancellationToken cancellationToken = default)
    {
        return (await FindAsync(x => x.Name == name, cancellationToken))!;
    }

    public virtual Task<List<Workspace>> GetFilteredPagedListAsync(
        int skipCount = 0,
        int maxResultCount = int.MaxValue,
        string? sorting = null,
        string? filter = null,
        CancellationToken cancellationToken = default)
    {
        // A blank sorting text sorts by Name ascending. Otherwise the text is parsed by Dynamic
        // LINQ before skipping and taking.
        return Task.FromResult(ApplyFilter(filter)
            .OrderBy(sorting.IsNullOrWhiteSpace() ? nameof(Workspace.Name) : sorting)
            .Skip(skipCount)
            .Take(maxResultCount)
            .ToList());
    }

    public virtual Task<long> GetFilteredCountAsync(string filter, CancellationToken cancellationToken = default)
    {
        // A null or blank filter counts every workspace, because ApplyFilter treats both as no
        // restriction.
        return Task.FromResult(ApplyFilter(filter).LongCount());
    }

    /// <summary>
    /// The filter matches part of the name or the description, ignoring case.
    /// </summary>
    protected virtual IQueryable<Workspace> ApplyFilter(string? filter)
    {
        // Matching ignores case, so a filter of "docs" matches a Name of "Documents". Description
        // is checked for null before Contains is called on it.
        return GetQueryable().Where(x => filter.IsNullOrWhiteSpace()
            || x.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)
            || (x.Description != null && x.Description.Contains(filter, StringComparison.OrdinalIgnoreCase)));
    }
}
