/*
 * Stores MCP servers in the in-memory repository and answers name lookups, id lookups, filtered
 * and paged lists, and counts. The paged list and the count both go through ApplyFilter, so a page
 * and its total come from the same matches. The list then sorts with a Dynamic LINQ string before
 * it skips and takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.McpServers;

public class McpServerRepository : InMemoryRepository<McpServer, Guid>, IMcpServerRepository, ITransientDependency
{
    /// <summary>
    /// FindAsync gives the first match in store order, or null. The ! only silences the nullable
    /// warning, so a name with no match still returns null to the caller.
    /// </summary>
    public virtual async Task<McpServer> FindByNameAsync(string name, CancellationToken cancellationToken = default)
    {
        return (await FindAsync(x => x.Name == name, cancellationToken))!;
    }

    public virtual Task<List<McpServer>> GetFilteredPagedListAsync(
        int skipCount = 0,
        int maxResultCount = int.MaxValue,
        string? sorting = null,
        string? filter = null,
        bool? isActive = null,
        McpServerTransportType? transportType = null,
        CancellationToken cancellationToken = default)
    {
        // The sorting text is parsed by System.Linq.Dynamic.Core, for example "DisplayName desc".
        // When it is blank, the list is sorted by Name ascending. With skipCount 20 and
        // maxResultCount 10, the result is the 21st to 30th sorted matches.
        return Task.FromResult(ApplyFilter(filter, isActive, transportType)
            .OrderBy(sorting.IsNullOrWhiteSpace() ? nameof(McpServer.Name) : sorting)
            .Skip(skipCount)
            .Take(maxResultCount)
            .ToList());
    }

    public virtual Task<long> GetFilteredCountAsync(
        string? filter = null,
        bool? isActive = null,
        McpServerTransportType? transportType = null,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult(ApplyFilter(filter, isActive, transportType).LongCount());
    }

    public virtual Task<List<McpServer>> GetListByIdsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default)
    {
        // The ids are materialized once, so the predicate's Contains runs on a list rather than
        // re-enumerating the caller's sequence for every stored server.
        var idList = ids.ToList();
        return GetListAsync(x => idList.Contains(x.Id), cancellationToken);
    }

    /// <summary>
    /// The filter matches part of the name, display name or description, ignoring case.
    /// </summary>
    protected virtual IQueryable<McpServer> ApplyFilter(string? filter, bool? isActive, McpServerTransportType? transportType)
    {
        // A null isActive or transportType applies no restriction. A blank filter matches every
        // server. A filter of "git" would match a Name of "GitHub". DisplayName and Description
        // are checked for null before Contains is called on them.
        return GetQueryable()
            .Where(x => filter.IsNullOrWhiteSpace()
                || x.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)
                || (x.DisplayName != null && x.DisplayName.Contains(filter, StringComparison.OrdinalIgnoreCase))
                || (x.Description != null && x.Description.Contains(filter, StringComparison.OrdinalIgnoreCase)))
            .Where(x => isActive == null || x.IsActive == isActive)
            .Where(x => transportType == null || x.TransportType == transportType);
    }
}
