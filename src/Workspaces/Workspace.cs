using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Domain.Entities.Auditing;

namespace Ixtetor.AIManagement.Workspaces;

/// <summary>
/// Aggregate root for a named AI workspace. It owns its MCP server connections, which change only
/// through the methods below.
/// </summary>
[Obfuscation(Exclude = true, Feature = "renaming,controlflow,stringencryption")]
public class Workspace : AuditedAggregateRoot<Guid>
{
    /// <summary>
    /// The owning application. The configuration cache key holds the reading application's name instead.
    /// </summary>
    public string ApplicationName { get; set; }

    /// <summary>
    /// Changes go through SetName so the no-space rule always holds.
    /// </summary>
    public string Name { get; protected set; }

    public string? Provider { get; set; }

    public string? ApiKey { get; set; }

    public string? ModelName { get; set; }

    public string? SystemPrompt { get; set; }

    public float? Temperature { get; set; }

    public string? ApiBaseUrl { get; set; }

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool OverrideSystemConfiguration { get; set; }

    /// <summary>
    /// protected internal, so outside this assembly only derived types can change it; the
    /// application sync sets it.
    /// </summary>
    public bool IsSystem { get; protected internal set; }

    public string? RequiredPermissionName { get; set; }
    
    public string? EmbedderProvider { get; set; }
    
    public string? EmbedderModelName { get; set; }

    public string? EmbedderApiKey { get; set; }

    public string? EmbedderApiBaseUrl { get; set; }

    /// <summary>
    /// The vector store provider to use for document embeddings in this workspace.
    /// </summary>
    public string? VectorStoreProvider { get; set; }

    /// <summary>
    /// Settings for the vector store provider.
    /// </summary>
    public string? VectorStoreSettings { get; set; }

    /// <summary>
    /// Only the entity adds or removes items, which keeps at most one connection per MCP server.
    /// </summary>
    public virtual ICollection<WorkspaceMcpServer> McpServerConnections { get; protected set; }

    /// <summary>
    /// Internal, so workspaces are created inside the domain assembly, where
    /// ApplicationWorkspaceManager checks name uniqueness first.
    /// </summary>
    internal Workspace(
        string name,
        bool isSystem = false,
        string? provider = null,
        string? modelName = null,
        string? apiKey = null,
        string? apiBaseUrl = null,
        string? requiredPermissionName = null
    ) {
        SetName(name);
        IsSystem = isSystem;
        Provider = provider;
        ModelName = modelName;
        ApiKey = apiKey;
        ApiBaseUrl = apiBaseUrl;
        // System workspaces start inactive and user-created ones active; an object initializer can
        // still override this.
        IsActive = !isSystem;
        RequiredPermissionName = requiredPermissionName;
        McpServerConnections = new Collection<WorkspaceMcpServer>();
    }

    /// <summary>
    /// Parameterless constructor for materialization; it still creates the collection so it is
    /// never null.
    /// </summary>
    protected Workspace()
    {
        McpServerConnections = new Collection<WorkspaceMcpServer>();
    }

    internal void SetName(string name)
    {
        // Blank names fail first. Only the space character is rejected, so tabs and other
        // whitespace pass.
        Check.NotNullOrWhiteSpace(name, nameof(name));
        
        // Validate that name doesn't contain spaces
        if (name.Contains(' '))
        {
            throw new BusinessException("AIManagement:WorkspaceNameCannotContainSpaces")
                .WithData("Name", name);
        }
        
        Name = name;
    }

    /// <summary>
    /// Adds an MCP server connection to the workspace.
    /// </summary>
    /// <param name="mcpServerId">The ID of the MCP server to connect.</param>
    /// <param name="isEnabled">Whether the connection should be enabled.</param>
    /// <returns>The created workspace-MCP server relationship.</returns>
    /// <exception cref="BusinessException">Thrown when the MCP server is already connected to this workspace.</exception>
    internal virtual WorkspaceMcpServer AddMcpServerConnection(Guid mcpServerId, bool isEnabled = true)
    {
        // Check if the connection already exists
        foreach (var connection in McpServerConnections)
        {
            // The McpServerName data entry carries the server id.
            if (connection.McpServerId == mcpServerId)
            {
                throw new BusinessException("AIManagement:McpServerAlreadyConnectedToWorkspace")
                    .WithData("McpServerName", mcpServerId)
                    .WithData("WorkspaceName", Name);
            }
        }
        
        // Create the new connection
        var workspaceMcpServer = new WorkspaceMcpServer(Id, mcpServerId, isEnabled);
        // The connection copies this workspace's Id at the moment it is added.
        McpServerConnections.Add(workspaceMcpServer);
        
        return workspaceMcpServer;
    }

    /// <summary>
    /// Removes an MCP server connection from the workspace.
    /// </summary>
    /// <param name="mcpServerId">The ID of the MCP server to disconnect.</param>
    /// <exception cref="BusinessException">Thrown when the MCP server is not connected to this workspace.</exception>
    internal virtual void RemoveMcpServerConnection(Guid mcpServerId)
    {
        WorkspaceMcpServer? connectionToRemove = null;
        
        foreach (var connection in McpServerConnections)
        {
            if (connection.McpServerId == mcpServerId)
            {
                // Stops at the first match; AddMcpServerConnection keeps server ids unique, so
                // there is at most one.
                connectionToRemove = connection;
                break;
            }
        }
        
        if (connectionToRemove == null)
        {
            throw new BusinessException("AIManagement:McpServerNotConnectedToWorkspace")
                .WithData("McpServerName", mcpServerId)
                .WithData("WorkspaceName", Name);
        }
        
        McpServerConnections.Remove(connectionToRemove);
    }

    /// <summary>
    /// Gets the MCP server connection for a specific MCP server.
    /// </summary>
    /// <param name="mcpServerId">The ID of the MCP server.</param>
    /// <returns>The workspace-MCP server connection, or null if not found.</returns>
    public virtual WorkspaceMcpServer? GetMcpServerConnection(Guid mcpServerId)
    {
        // Returns null instead of throwing, unlike RemoveMcpServerConnection.
        foreach (var connection in McpServerConnections)
        {
            if (connection.McpServerId == mcpServerId)
            {
                return connection;
            }
        }
        
        return null;
    }

}
