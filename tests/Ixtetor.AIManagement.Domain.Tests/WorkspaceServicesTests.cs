/*
 * Tests the services that sit on top of stored workspaces and MCP servers. IWorkspaceSaver records
 * an application's providers and keeps its system workspaces in line with a list of definitions.
 * IWorkspaceConfigurationStore serves cached workspace settings by name or through an attributed
 * type, and the cache is only refreshed by repository updates and deletes.
 * IMcpServerConfigurationStore builds connection settings from a workspace's enabled links to
 * active servers. The assertions show which edits count only after UpdateAsync and how stored text
 * fields become lists and dictionaries.
 */
using Ixtetor.AIManagement.ApplicationWorkspaceProviders;
using Ixtetor.AIManagement.Factory;
using Ixtetor.AIManagement.Mcp;
using Ixtetor.AIManagement.McpServers;
using Ixtetor.AIManagement.Workspaces;
using Ixtetor.Vcp.AI;
using Ixtetor.Vcp.Domain.Repositories;

namespace Ixtetor.AIManagement.Domain.Tests;

public class WorkspaceServicesTests
{
    /// <summary>
    /// The attribute links this type to the "chat" workspace, so GetOrNullAsync&lt;ChatUser&gt;
    /// resolves the same configuration as the name "chat".
    /// </summary>
    [WorkspaceName("chat")]
    private class ChatUser;

    [Fact]
    public async Task Saver_records_providers_and_syncs_system_workspaces()
    {
        using var app = new TestApplication();
        var saver = app.Get<IWorkspaceSaver>();
        var workspaces = app.Get<IWorkspaceRepository>();
        var providers = app.Get<IRepository<ApplicationAIProvider, Guid>>();
        var own = await workspaces.InsertAsync(await app.Get<ApplicationWorkspaceManager>().CreateAsync("own", "OpenAI", "gpt"));
        // A workspace created by hand but tagged with the same application name is not a system
        // workspace, and later syncs leave it in place.
        own.ApplicationName = "App";

        // The arguments are the application name, chat providers, workspace definitions, embedder
        // providers and vector store providers. The saved workspaces come out marked as system and
        // active.
        await saver.SaveAsync("App", ["OpenAI"], [new() { Name = "a" }, new() { Name = "b" }], ["Ollama"], ["InMemory"]);
        var b = await workspaces.FindByNameAsync("b");
        Assert.Equal((true, true, "App"), (b.IsSystem, b.IsActive, b.ApplicationName));

        await saver.SaveAsync("App", ["Ollama"], [new() { Name = "b" }, new() { Name = "c" }]);
        // Saving again updates the one provider record for the application rather than adding a
        // second one.
        var provider = Assert.Single(await providers.GetListAsync(p => p.ApplicationName == "App"));
        Assert.Equal(["Ollama", "Ollama", "InMemory"], provider.SupportedProviders.Concat(provider.SupportedEmbedderProviders).Concat(provider.SupportedVectorStoreProviders));
        // Workspace a, which left the definitions, is removed, c is added, and the non-system
        // workspace own survives.
        Assert.Equal(["b", "c", "own"], (await workspaces.GetListAsync(w => true)).Select(w => w.Name).Order());
        // Workspace b, present in both saves, is the same instance as before, so it was updated in
        // place.
        Assert.Same(b, await workspaces.FindByNameAsync("b"));

        await saver.SaveAsync("App", [], []);
        // An empty definition list removes nothing: b, c and own all remain.
        Assert.Equal(3, await workspaces.GetCountAsync());
    }

    [Fact]
    public async Task Configuration_is_cached_until_the_workspace_changes()
    {
        using var app = new TestApplication();
        var store = app.Get<IWorkspaceConfigurationStore>();
        var repository = app.Get<IWorkspaceRepository>();
        var manager = app.Get<ApplicationWorkspaceManager>();
        // An unknown workspace name gives null rather than an exception.
        Assert.Null(await store.GetOrNullAsync("chat"));
        var workspace = await repository.InsertAsync(await manager.CreateAsync("chat", "OpenAI", "gpt"));

        var configuration = await store.GetOrNullAsync("chat");
        // HasEmbedderConfiguration is false while the workspace has no embedder provider.
        Assert.Equal((workspace.Id, "OpenAI", "gpt", true, false), (configuration!.WorkspaceId, configuration.Provider, configuration.ModelName, configuration.IsActive, configuration.HasEmbedderConfiguration));

        workspace.ModelName = "gpt-2";
        workspace.EmbedderProvider = "Ollama";
        workspace.ApplicationName = "Other";
        // The edits are not yet saved through the repository, so the cached configuration still
        // shows gpt. Changing ApplicationName does not stop the lookup either.
        Assert.Equal("gpt", (await store.GetOrNullAsync<ChatUser>())!.ModelName);
        await repository.UpdateAsync(workspace);
        var changed = await store.GetOrNullAsync<ChatUser>();
        // After UpdateAsync the store reloads: the new model appears, and setting EmbedderProvider
        // turns HasEmbedderConfiguration on.
        Assert.Equal(("gpt-2", true), (changed!.ModelName, changed.HasEmbedderConfiguration));

        await manager.SetNameAsync(workspace, "renamed");
        await repository.UpdateAsync(workspace);
        // After the rename is saved, the old name no longer resolves and the new name returns the
        // same workspace id.
        Assert.Null(await store.GetOrNullAsync("chat"));
        Assert.Equal(workspace.Id, (await store.GetOrNullAsync("renamed"))!.WorkspaceId);

        await repository.DeleteAsync(workspace);
        Assert.Null(await store.GetOrNullAsync("renamed"));
    }

    [Fact]
    public async Task Mcp_configurations_hold_enabled_connections_to_active_servers()
    {
        using var app = new TestApplication();
        var servers = app.Get<McpServerManager>();
        var serverRepository = app.Get<IMcpServerRepository>();
        var manager = app.Get<ApplicationWorkspaceManager>();
        var workspace = await app.Get<IWorkspaceRepository>().InsertAsync(await manager.CreateAsync("tools", "OpenAI", "gpt"));
        // Creates and stores a stdio server, then links it to the workspace, with the active and
        // enabled flags controlling the two exclusion cases.
        async Task<McpServer> AddAsync(string name, bool isActive = true, bool isEnabled = true)
        {
            var server = await serverRepository.InsertAsync(await servers.CreateAsync(name, McpServerTransportType.Stdio, isActive: isActive));
            manager.AddMcpServerConnection(workspace, server.Id, isEnabled);
            return server;
        }

        // The double space in the arguments does not produce an empty entry; the result is ["-y",
        // "pkg"]. The environment variables JSON becomes a dictionary.
        servers.ConfigureStdioTransport(await AddAsync("files"), "npx", "-y  pkg", environmentVariables: "{\"HOME\":\"/tmp\"}");
        var web = await AddAsync("web");
        // Headers that are not valid JSON end up as null in the configuration instead of raising
        // an error.
        servers.ConfigureHttpTransport(web, McpServerTransportType.StreamableHttp, "http://localhost/mcp", "{not json");
        web.ConfigureBearerAuth("token");
        // Arguments written as a JSON array are read as an array, so "b c" stays one argument.
        web.Arguments = "[\"--a\",\"b c\"]";
        await AddAsync("disabled", isEnabled: false);
        // A disabled connection and an inactive server are both left out of the configuration.
        await AddAsync("inactive", isActive: false);

        var configurations = await app.Get<IMcpServerConfigurationStore>().GetByWorkspaceAsync("tools");

        Assert.Equal(["files", "web"], configurations.Select(c => c.Name).Order());
        var files = configurations.Single(c => c.Name == "files");
        // Transport and auth types are given as enum names in text.
        Assert.Equal(("Stdio", "None", "/tmp"), (files.TransportType, files.AuthType, files.EnvironmentVariables!["HOME"]));
        Assert.Equal(["-y", "pkg"], files.Arguments!);
        var http = configurations.Single(c => c.Name == "web");
        Assert.Equal(("StreamableHttp", "Bearer", "token", null), (http.TransportType, http.AuthType, http.ApiKey, http.Headers));
        Assert.Equal(["--a", "b c"], http.Arguments!);
        // An unknown workspace gives an empty collection, not null.
        Assert.Empty(await app.Get<IMcpServerConfigurationStore>().GetByWorkspaceAsync("unknown"));
    }
}
