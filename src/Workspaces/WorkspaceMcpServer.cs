using System;
using System.Reflection;
using Ixtetor.Vcp.Domain.Entities;
using Ixtetor.Vcp.Domain.Entities.Auditing;

namespace Ixtetor.AIManagement.Workspaces;

/// <summary>
/// Represents the connection between a workspace and an MCP server.
/// This is an entity with no Id, using WorkspaceId and McpServerId as composite keys.
/// </summary>
[Obfuscation(Exclude = true, Feature = "renaming,controlflow,stringencryption")]
public class WorkspaceMcpServer : CreationAuditedEntity
{
    /// <summary>
    /// The ID of the workspace that owns this MCP server connection.
    /// </summary>
    public virtual Guid WorkspaceId { get; protected set; }

    /// <summary>
    /// The ID of the MCP server to connect to the workspace.
    /// </summary>
    public virtual Guid McpServerId { get; protected set; }

    /// <summary>
    /// Determines whether the MCP server connection is enabled for the workspace.
    /// </summary>
    public virtual bool IsEnabled { get; set; }

    /// <summary>
    /// Initializes a new instance of the WorkspaceMcpServer class.
    /// </summary>
    internal WorkspaceMcpServer(
        Guid workspaceId,
        Guid mcpServerId,
        bool isEnabled = true)
    {
        // Only Workspace.AddMcpServerConnection calls this, and it rejects a duplicate server id
        // first.
        WorkspaceId = workspaceId;
        McpServerId = mcpServerId;
        IsEnabled = isEnabled;
    }

    /// <summary>
    /// Initializes a new instance of the WorkspaceMcpServer class.
    /// </summary>
    protected WorkspaceMcpServer()
    {
    }

    /// <summary>
    /// Gets the keys of this entity using composite keys of WorkspaceId and McpServerId.
    /// </summary>
    public override object[] GetKeys()
    {
        // Both ids are set once in the constructor and have protected setters, so the key does not
        // change after creation.
        return [WorkspaceId, McpServerId];
    }
}
