/*
 * Repository for workspaces that adds lookup by name and filtered, sorted, paged listing with a
 * matching total count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.Workspaces;

public interface IWorkspaceRepository : IRepository<Workspace, Guid>
{
    Task<Workspace> FindByNameAsync(string name, CancellationToken cancellationToken = default);

    /// <summary>
    /// With the default skip and result count, every matching workspace is returned in a single
    /// list.
    /// </summary>
    Task<List<Workspace>> GetFilteredPagedListAsync(
        int skipCount = 0,
        int maxResultCount = int.MaxValue,
        string sorting = null,
        string filter = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the list method, the filter has no default here, so callers must always pass it
    /// explicitly.
    /// </summary>
    Task<long> GetFilteredCountAsync(
        string filter,
        CancellationToken cancellationToken = default);
}
