/*
 * Builds the list of MCP client configurations a workspace should start with. It reads the
 * workspace by name, collects the server IDs of its enabled connections, loads those servers in
 * one repository call and keeps only the active ones. Each kept server entity is flattened by
 * MapToConfiguration into a McpClientCreationConfiguration: enum values become fixed strings, and
 * the stored text for arguments, environment variables and headers is parsed into lists and
 * dictionaries. A missing workspace, or one with no enabled connections, yields an empty list
 * without querying servers. The mapping and parsing steps are virtual, so a subclass can replace a
 * single conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.AIManagement.McpServers;
using Ixtetor.AIManagement.Workspaces;

namespace Ixtetor.AIManagement.Mcp;

/// <summary>
/// Retrieves MCP server configurations from the database for a given workspace.
/// </summary>
public class McpServerConfigurationStore : IMcpServerConfigurationStore, ITransientDependency
{
    protected IWorkspaceRepository WorkspaceRepository { get; }
    protected IMcpServerRepository McpServerRepository { get; }

    public McpServerConfigurationStore(
        IWorkspaceRepository workspaceRepository,
        IMcpServerRepository mcpServerRepository)
    {
        WorkspaceRepository = workspaceRepository;
        McpServerRepository = mcpServerRepository;
    }

    /// <summary>
    /// Gets all active MCP server configurations for the specified workspace.
    /// </summary>
    public virtual async Task<IReadOnlyList<McpClientCreationConfiguration>> GetByWorkspaceAsync(
        string workspaceName,
        CancellationToken cancellationToken = default)
    {
        var workspace = await WorkspaceRepository.FindByNameAsync(workspaceName, cancellationToken).ConfigureAwait(false);
        // An unknown workspace name is not an error here; a null from FindByNameAsync becomes an
        // empty result.
        if (workspace == null)
        {
            return [];
        }

        // Get enabled workspace-MCPServer connections
        var mcpServerIds = new List<Guid>();
        // Only connections flagged enabled contribute IDs, so a disabled connection drops its
        // server even when the server itself is active. IDs are added as found, so two connections
        // to one server put its ID in the list twice.
        foreach (var connection in workspace.McpServerConnections)
        {
            if (connection.IsEnabled)
            {
                mcpServerIds.Add(connection.McpServerId);
            }
        }

        // Returning early skips the repository round trip when nothing is enabled, including a
        // workspace with no connections at all.
        if (mcpServerIds.Count == 0)
        {
            return [];
        }

        // Fetch the actual MCP server records
        var mcpServers = await McpServerRepository.GetListByIdsAsync(mcpServerIds, cancellationToken)
            .ConfigureAwait(false);

        // Convert to configuration objects
        var configurations = new List<McpClientCreationConfiguration>();
        // A server is kept only when both filters pass: its connection is enabled and the server
        // record itself is active.
        foreach (var mcpServer in mcpServers)
        {
            if (mcpServer.IsActive)
            {
                configurations.Add(MapToConfiguration(mcpServer));
            }
        }

        return configurations;
    }

    /// <summary>
    /// Copies fields one to one except the transport and auth enums, which go through the string
    /// mappers, and the three text columns, which are parsed. GetByWorkspaceAsync only calls this
    /// for active servers, so IsActive is always true on that path.
    /// </summary>
    protected virtual McpClientCreationConfiguration MapToConfiguration(McpServer server)
    {
        return new McpClientCreationConfiguration
        {
            McpServerId = server.Id,
            Name = server.Name,
            DisplayName = server.DisplayName,
            TransportType = MapTransportType(server.TransportType),
            IsActive = server.IsActive,
            Command = server.Command,
            Arguments = ParseJsonArray(server.Arguments),
            WorkingDirectory = server.WorkingDirectory,
            EnvironmentVariables = ParseJsonDictionary(server.EnvironmentVariables),
            Endpoint = server.Endpoint,
            Headers = ParseJsonDictionary(server.Headers),
            AuthType = MapAuthType(server.AuthType),
            ApiKey = server.ApiKey,
            CustomAuthHeaderName = server.CustomAuthHeaderName,
            CustomAuthHeaderValue = server.CustomAuthHeaderValue
        };
    }

    /// <summary>
    /// An enum value outside the three named cases, such as a number cast into the enum, falls back
    /// to "Stdio" rather than throwing.
    /// </summary>
    protected virtual string MapTransportType(McpServerTransportType transportType)
    {
        return transportType switch
        {
            McpServerTransportType.Stdio => "Stdio",
            McpServerTransportType.Sse => "Sse",
            McpServerTransportType.StreamableHttp => "StreamableHttp",
            _ => "Stdio"
        };
    }

    /// <summary>
    /// Any enum value outside the four named cases falls back to "None" rather than throwing.
    /// </summary>
    protected virtual string MapAuthType(McpServerAuthType authType)
    {
        return authType switch
        {
            McpServerAuthType.None => "None",
            McpServerAuthType.ApiKey => "ApiKey",
            McpServerAuthType.Bearer => "Bearer",
            McpServerAuthType.Custom => "Custom",
            _ => "None"
        };
    }

    /// <summary>
    /// Accepts two stored forms, and blank or null input gives null rather than an empty list. Text
    /// starting with '[' after leading whitespace is read as a JSON string array, so ["--root",
    /// "/my files"] keeps the space inside the second item. Anything else, or an array that fails
    /// to deserialize, is split on single spaces with empty entries dropped. For example, "--port
    /// 8080" becomes ["--port", "8080"], while "[a" becomes ["[a"].
    /// </summary>
    protected virtual IReadOnlyList<string>? ParseJsonArray(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        // Simple parsing - assumes it's a space-separated string or JSON array
        if (json.TrimStart().StartsWith("["))
        {
            try
            {
                // JsonSerializer throws on invalid JSON or on non-string elements such as numbers;
                // the empty catch lets those cases reach the space split below.
                return JsonSerializer.Deserialize<List<string>>(json);
            }
            catch
            {
                // Fall through
            }
        }

        // Fallback: split by space (non-JSON)
        return json.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Expects a JSON object whose values are all strings, such as {"API_HOST":"localhost"}. Blank
    /// input, malformed JSON, the literal null and objects with number, boolean or nested values
    /// all give null. One bad entry therefore discards the whole dictionary, not just that entry.
    /// </summary>
    protected virtual IReadOnlyDictionary<string, string>? ParseJsonDictionary(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<Dictionary<string, string>>(json);
        }
        catch
        {
            return null;
        }
    }

}
