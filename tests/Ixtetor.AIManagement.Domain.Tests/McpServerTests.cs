/*
 * Exercises the MCP server domain rules through a fresh TestApplication per test, so every test
 * starts from its own module instance and scope and no data leaks between tests. It covers four
 * areas. Seeding can run more than once. Server names must be unique and well formed. Configuring
 * one transport wipes the fields of the other. Each auth mode replaces the credentials stored by
 * the previous one. The entity returned by McpServerManager.CreateAsync is changed in place, and
 * most assertions read its properties back straight away.
 */
using Ixtetor.AIManagement.McpServers;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Data;

namespace Ixtetor.AIManagement.Domain.Tests;

public class McpServerTests
{
    [Fact]
    public async Task Seeding_stores_the_eleven_sample_servers_once()
    {
        using var app = new TestApplication();
        var repository = app.Get<IMcpServerRepository>();

        // Seeding twice and still expecting eleven servers shows the second run adds nothing.
        await app.Get<IDataSeeder>().SeedAsync();
        await app.Get<IDataSeeder>().SeedAsync();

        Assert.Equal(11, await repository.GetCountAsync());
        var github = await repository.FindByNameAsync("github-remote");
        Assert.Equal(McpServerTransportType.StreamableHttp, github.TransportType);
        // The headers come back as the raw JSON text, with the ${GITHUB_TOKEN} placeholder left
        // unexpanded.
        Assert.Equal("{\"Authorization\":\"Bearer ${GITHUB_TOKEN}\"}", github.Headers);
    }

    [Fact]
    public async Task Manager_keeps_names_unique_and_renames()
    {
        using var app = new TestApplication();
        var manager = app.Get<McpServerManager>();
        var repository = app.Get<IMcpServerRepository>();
        // Both servers are inserted so that the later name checks have stored rows to collide
        // with.
        var first = await repository.InsertAsync(await manager.CreateAsync("first", McpServerTransportType.Stdio));
        var second = await repository.InsertAsync(await manager.CreateAsync("second", McpServerTransportType.Stdio));

        // The name clash is reported even though the new server asks for a different transport, so
        // uniqueness depends on the name alone.
        var duplicate = await Assert.ThrowsAsync<BusinessException>(() => manager.CreateAsync("first", McpServerTransportType.Sse));
        Assert.Equal("AIManagement:McpServerNameAlreadyExists", duplicate.Code);
        var taken = await Assert.ThrowsAsync<BusinessException>(() => manager.SetNameAsync(second, "first"));
        Assert.Equal("AIManagement:McpServerNameAlreadyExists", taken.Code);

        // Renaming a server to its own current name must succeed, so the uniqueness check has to
        // skip the server being renamed.
        await manager.SetNameAsync(first, "first");
        await manager.SetNameAsync(second, "renamed");
        Assert.Equal("renamed", second.Name);
        var spaced = await Assert.ThrowsAsync<BusinessException>(() => manager.SetNameAsync(second, "with space"));
        // A name containing a space fails with the transport-configuration error code, not a
        // name-specific one, and the test pins that code.
        Assert.Equal("AIManagement:McpServerInvalidTransportConfiguration", spaced.Code);
        // A name one character over McpServerConsts.MaxNameLength fails with an ArgumentException,
        // not a BusinessException.
        await Assert.ThrowsAsync<ArgumentException>(() => manager.CreateAsync(new string('n', McpServerConsts.MaxNameLength + 1), McpServerTransportType.Stdio));
    }

    [Fact]
    public async Task Configuring_a_transport_clears_the_other_transport()
    {
        using var app = new TestApplication();
        var manager = app.Get<McpServerManager>();
        var server = await manager.CreateAsync("switching", McpServerTransportType.Stdio);

        manager.ConfigureStdioTransport(server, "npx", "-y pkg", "/tmp", "{}");
        manager.ConfigureHttpTransport(server, McpServerTransportType.Sse, "http://localhost/mcp", "{}");
        // Switching from stdio to SSE sets Endpoint and clears the Command and Arguments left by
        // the stdio configuration.
        Assert.Equal((McpServerTransportType.Sse, "http://localhost/mcp", null, null), (server.TransportType, server.Endpoint, server.Command, server.Arguments));

        manager.ConfigureStdioTransport(server, "uvx");
        // With only a command given, switching back to stdio clears Endpoint and Headers from the
        // HTTP configuration.
        Assert.Equal((McpServerTransportType.Stdio, "uvx", null, null), (server.TransportType, server.Command, server.Endpoint, server.Headers));

        Assert.Equal("AIManagement:McpServerInvalidTransportConfiguration",
            Assert.Throws<BusinessException>(() => manager.ConfigureHttpTransport(server, McpServerTransportType.Stdio, "http://x")).Code);
        Assert.Equal("AIManagement:McpServerEndpointRequired",
            Assert.Throws<BusinessException>(() => manager.ConfigureHttpTransport(server, McpServerTransportType.Sse, " ")).Code);
        Assert.Equal("AIManagement:McpServerCommandRequired",
            Assert.Throws<BusinessException>(() => manager.ConfigureStdioTransport(server, "")).Code);
        Assert.Equal("AIManagement:McpServerEndpointRequired",
            Assert.Throws<BusinessException>(() => server.SetTransportType(McpServerTransportType.StreamableHttp).ValidateTransportConfiguration()).Code);
    }

    [Fact]
    public async Task Each_auth_mode_replaces_the_credentials_of_the_others()
    {
        using var app = new TestApplication();
        var server = await app.Get<McpServerManager>().CreateAsync("auth", McpServerTransportType.Sse);

        server.ConfigureCustomAuth("X-Key", "secret");
        // Custom auth stores its header name and value, and ApiKey stays null.
        Assert.Equal((McpServerAuthType.Custom, null, "X-Key", "secret"), (server.AuthType, server.ApiKey, server.CustomAuthHeaderName, server.CustomAuthHeaderValue));
        server.ConfigureApiKeyAuth("key");
        // Switching to API key auth clears both custom header fields.
        Assert.Equal((McpServerAuthType.ApiKey, "key", null, null), (server.AuthType, server.ApiKey, server.CustomAuthHeaderName, server.CustomAuthHeaderValue));
        server.ConfigureBearerAuth("token");
        // Bearer auth keeps its token in the ApiKey property.
        Assert.Equal((McpServerAuthType.Bearer, "token"), (server.AuthType, server.ApiKey));
        server.ClearAuth();
        Assert.Equal((McpServerAuthType.None, null), (server.AuthType, server.ApiKey));
        // An API key of only whitespace is rejected with an ArgumentException.
        Assert.Throws<ArgumentException>(() => server.ConfigureApiKeyAuth(" "));
    }
}
