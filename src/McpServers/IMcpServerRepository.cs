using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.McpServers;

public interface IMcpServerRepository : IRepository<McpServer, Guid>
{
    /// <summary>
    /// Finds an MCP server by its name.
    /// </summary>
    Task<McpServer> FindByNameAsync(string name, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a filtered paged list of MCP servers.
    /// </summary>
    Task<List<McpServer>> GetFilteredPagedListAsync(
        int skipCount = 0,
        int maxResultCount = int.MaxValue,
        string sorting = null,
        string filter = null,
        bool? isActive = null,
        McpServerTransportType? transportType = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total count for filtered MCP servers.
    /// </summary>
    Task<long> GetFilteredCountAsync(
        string filter = null,
        bool? isActive = null,
        McpServerTransportType? transportType = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets MCP servers by their IDs.
    /// </summary>
    Task<List<McpServer>> GetListByIdsAsync(
        IEnumerable<Guid> ids,
        CancellationToken cancellationToken = default);
}
