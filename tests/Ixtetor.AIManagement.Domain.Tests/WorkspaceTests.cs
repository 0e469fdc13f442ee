/*
 * Tests ApplicationWorkspaceManager: creating workspaces with their defaults, renaming under the
 * same name rules as MCP servers, and adding or removing MCP server connections on the workspace
 * entity. The connection calls need no repository, because connections live on the workspace
 * object. That is why the last test never inserts its workspace.
 */
using Ixtetor.AIManagement.Workspaces;
using Ixtetor.Vcp;

namespace Ixtetor.AIManagement.Domain.Tests;

public class WorkspaceTests
{
    [Fact]
    public async Task Manager_creates_renames_and_connects_mcp_servers()
    {
        using var app = new TestApplication();
        var manager = app.Get<ApplicationWorkspaceManager>();
        var workspace = await app.Get<IWorkspaceRepository>().InsertAsync(await manager.CreateAsync("assistant", "OpenAI", "gpt"));
        // A new workspace takes the host's application name, starts active and is not a system
        // workspace.
        Assert.Equal((TestApplication.Name, true, false), (workspace.ApplicationName, workspace.IsActive, workspace.IsSystem));
        Assert.NotEqual(Guid.Empty, workspace.Id);

        await manager.SetNameAsync(workspace, "helper");
        var serverId = Guid.NewGuid();
        // The server id is a random Guid, so the connection does not check that the server exists.
        var connection = manager.AddMcpServerConnection(workspace, serverId, isEnabled: false);

        Assert.Equal("helper", workspace.Name);
        Assert.Equal((workspace.Id, serverId, false), (connection.WorkspaceId, connection.McpServerId, connection.IsEnabled));
        // The lookup returns the same connection object that AddMcpServerConnection handed back.
        Assert.Same(connection, workspace.GetMcpServerConnection(serverId));
        manager.RemoveMcpServerConnection(workspace, serverId);
        Assert.Empty(workspace.McpServerConnections);
    }

    [Fact]
    public async Task Manager_rejects_a_missing_provider_or_model_and_a_taken_or_spaced_name()
    {
        using var app = new TestApplication();
        var manager = app.Get<ApplicationWorkspaceManager>();
        var existing = await app.Get<IWorkspaceRepository>().InsertAsync(await manager.CreateAsync("taken", "OpenAI", "gpt"));
        // This workspace is never inserted, so its name is not taken, and it is used to test
        // renaming onto an existing name.
        var other = await manager.CreateAsync("other", "OpenAI", "gpt");

        async Task<string?> CodeOf(Func<Task> action) => (await Assert.ThrowsAsync<BusinessException>(action)).Code;
        Assert.Equal("AIManagement:WorkspaceProviderIsRequired", await CodeOf(() => manager.CreateAsync("a", "", "gpt")));
        // A null model name is rejected with the same kind of business error as an empty provider.
        Assert.Equal("AIManagement:WorkspaceModelNameIsRequired", await CodeOf(() => manager.CreateAsync("a", "OpenAI", null!)));
        Assert.Equal("AIManagement:WorkspaceNameAlreadyExists", await CodeOf(() => manager.CreateAsync("taken", "OpenAI", "gpt")));
        Assert.Equal("AIManagement:WorkspaceNameAlreadyExists", await CodeOf(() => manager.SetNameAsync(other, "taken")));
        Assert.Equal("AIManagement:WorkspaceNameCannotContainSpaces", await CodeOf(() => manager.CreateAsync("with space", "OpenAI", "gpt")));
        // Renaming a workspace to its own name must not count as a clash.
        await manager.SetNameAsync(existing, "taken");
    }

    [Fact]
    public async Task A_server_cannot_be_connected_twice_or_disconnected_when_missing()
    {
        using var app = new TestApplication();
        var manager = app.Get<ApplicationWorkspaceManager>();
        var workspace = await manager.CreateAsync("tools", "OpenAI", "gpt");
        var serverId = Guid.NewGuid();
        manager.AddMcpServerConnection(workspace, serverId);

        Assert.Equal("AIManagement:McpServerAlreadyConnectedToWorkspace",
            Assert.Throws<BusinessException>(() => manager.AddMcpServerConnection(workspace, serverId)).Code);
        Assert.Equal("AIManagement:McpServerNotConnectedToWorkspace",
            Assert.Throws<BusinessException>(() => manager.RemoveMcpServerConnection(workspace, Guid.NewGuid())).Code);
        // The two rejected calls leave the one original connection in place.
        Assert.Single(workspace.McpServerConnections);
    }
}
