/*
 * Lists the connection settings of the MCP servers that belong to the workspace with the given
 * name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.Mcp;

public interface IMcpServerConfigurationStore
{
    Task<IReadOnlyList<McpClientCreationConfiguration>> GetByWorkspaceAsync(
        string workspaceName,
        CancellationToken cancellationToken = default);
}
