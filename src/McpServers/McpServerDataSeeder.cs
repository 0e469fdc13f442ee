/*
 * Fills an empty MCP server store with a fixed set of sample server definitions. SeedAsync returns
 * at once when the repository already holds any server, so later runs add nothing, even if only
 * some samples exist. Otherwise it calls each per-server method in turn. Each method creates a
 * server through McpServerManager, which checks that the name is unused, configures a stdio or
 * HTTP transport, then inserts the server. Where a credential is needed, the environment-variable
 * or header JSON holds a ${NAME} placeholder as literal text rather than a token.
 */
using System;
using Microsoft.Extensions.Logging;

using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Domain.Repositories;
using System.Text.Json;

namespace Ixtetor.AIManagement.McpServers;

public class McpServerDataSeeder : IMcpServerDataSeeder, ITransientDependency
{
    protected IMcpServerRepository McpServerRepository { get; }
    protected McpServerManager McpServerManager { get; }

    public McpServerDataSeeder(
        IMcpServerRepository mcpServerRepository,
        McpServerManager mcpServerManager)
    {
        McpServerRepository = mcpServerRepository;
        McpServerManager = mcpServerManager;
    }

    /// <summary>
    /// The count check is the only guard. If a seed method throws after earlier inserts have been
    /// saved, the next run sees a non-zero count and skips the servers that were never added.
    /// </summary>
    public virtual async Task SeedAsync()
    {
        // Check if we already have sample data
        if (await McpServerRepository.GetCountAsync() > 0)
        {
            return; // Data already seeded
        }

        // Create sample MCP servers
        await SeedFilesystemMcpServerAsync();
        await SeedEverythingMcpServerAsync();
        await SeedGitHubStdioMcpServerAsync();
        await SeedGitHubRemoteMcpServerAsync();
        await SeedMsLearnMcpServerAsync();
        await SeedGitLocalMcpServerAsync();
        await SeedDockerMcpServerAsync();
        await SeedRedisMcpServerAsync();
        
        await SeedNotionMcpServerAsync();
        await SeedGmailMcpServerAsync();
        await SeedGoogleCalendarMcpServerAsync();
    }

    protected virtual async Task SeedFilesystemMcpServerAsync()
    {
        var filesystemServer = await McpServerManager.CreateAsync(
            "filesystem",
            McpServerTransportType.Stdio,
            "Filesystem",
            "Provides file system operations through MCP protocol.");

        // The command and its arguments are stored as two strings; the arguments form one
        // space-separated string, not a list.
        McpServerManager.ConfigureStdioTransport(
            filesystemServer,
            "npx",
            "-y @modelcontextprotocol/server-filesystem .");

        await McpServerRepository.InsertAsync(filesystemServer);
    }

    protected virtual async Task SeedEverythingMcpServerAsync()
    {
        var everythingServer = await McpServerManager.CreateAsync(
            "everything",
            McpServerTransportType.Stdio,
            "Everything",
            "MCP server that provides various utility tools.");

        McpServerManager.ConfigureStdioTransport(
            everythingServer,
            "npx",
            "-y @modelcontextprotocol/server-everything");

        await McpServerRepository.InsertAsync(everythingServer);
    }

    protected virtual async Task SeedGitHubStdioMcpServerAsync()
    {
        var githubStdioServer = await McpServerManager.CreateAsync(
            "github-stdio",
            McpServerTransportType.Stdio,
            "GitHub (Local)",
            "GitHub MCP server using local stdio transport. Requires GITHUB_TOKEN environment variable.");

        // Serializes with System.Text.Json to a JSON object with a single personal_access_token
        // property whose value is the literal text ${GITHUB_TOKEN}; nothing here substitutes it.
        var environmentVariables = new
        {
            personal_access_token = "${GITHUB_TOKEN}"
        };

        // The null fills the workingDirectory position so that the JSON string lands in
        // environmentVariables.
        McpServerManager.ConfigureStdioTransport(
            githubStdioServer,
            "npx",
            "-y @modelcontextprotocol/server-github",
            null,
            JsonSerializer.Serialize(environmentVariables));

        await McpServerRepository.InsertAsync(githubStdioServer);
    }

    protected virtual async Task SeedGitHubRemoteMcpServerAsync()
    {
        var githubRemoteServer = await McpServerManager.CreateAsync(
            "github-remote",
            McpServerTransportType.StreamableHttp,
            "GitHub (Remote)",
            "GitHub MCP server using remote streamable-http transport via GitHub Copilot API.");

        // Serializes to a JSON object with a single Authorization entry that keeps the
        // ${GITHUB_TOKEN} placeholder as text.
        var headers = new
        {
            Authorization = "Bearer ${GITHUB_TOKEN}"
        };

        // The transport type is passed here as well as to CreateAsync; both calls use
        // StreamableHttp.
        McpServerManager.ConfigureHttpTransport(
            githubRemoteServer,
            McpServerTransportType.StreamableHttp,
            "https://api.githubcopilot.com/mcp/",
            JsonSerializer.Serialize(headers));

        await McpServerRepository.InsertAsync(githubRemoteServer);
    }

    protected virtual async Task SeedMsLearnMcpServerAsync()
    {
        var msLearnServer = await McpServerManager.CreateAsync(
            "ms-learn",
            McpServerTransportType.StreamableHttp,
            "Microsoft Learn",
            "Microsoft Learn documentation MCP server.");

        // No headers argument is given, so the headers parameter takes its default of null.
        McpServerManager.ConfigureHttpTransport(
            msLearnServer,
            McpServerTransportType.StreamableHttp,
            "https://learn.microsoft.com/api/mcp");

        await McpServerRepository.InsertAsync(msLearnServer);
    }

    protected virtual async Task SeedGitLocalMcpServerAsync()
    {
        var gitLocalServer = await McpServerManager.CreateAsync(
            "git-local",
            McpServerTransportType.Stdio,
            "Git (Local)",
            "Git operations MCP server using local stdio transport.");

        McpServerManager.ConfigureStdioTransport(
            gitLocalServer,
            "npx",
            "-y @modelcontextprotocol/server-git");

        await McpServerRepository.InsertAsync(gitLocalServer);
    }

    protected virtual async Task SeedDockerMcpServerAsync()
    {
        var dockerServer = await McpServerManager.CreateAsync(
            "docker",
            McpServerTransportType.Stdio,
            "Docker",
            "Docker operations MCP server.");

        McpServerManager.ConfigureStdioTransport(
            dockerServer,
            "npx",
            "-y @modelcontextprotocol/server-docker");

        await McpServerRepository.InsertAsync(dockerServer);
    }

    protected virtual async Task SeedRedisMcpServerAsync()
    {
        var redisServer = await McpServerManager.CreateAsync(
            "redis",
            McpServerTransportType.Stdio,
            "Redis",
            "Redis operations MCP server. Requires REDIS_URL environment variable.");

        var environmentVariables = new
        {
            redis_url = "${REDIS_URL}"
        };

        // Uses the same positional pattern as the stdio GitHub entry: a null working directory,
        // then JSON environment variables holding a ${REDIS_URL} placeholder.
        McpServerManager.ConfigureStdioTransport(
            redisServer,
            "npx",
            "-y @modelcontextprotocol/server-redis",
            null,
            JsonSerializer.Serialize(environmentVariables));

        await McpServerRepository.InsertAsync(redisServer);
    }

    protected virtual async Task SeedNotionMcpServerAsync()
    {
        var notionServer = await McpServerManager.CreateAsync(
            "notion",
            McpServerTransportType.StreamableHttp,
            "Notion",
            "Notion API MCP server. Requires Notion token for authorization.");

        // Uses the same bearer-header shape as the remote GitHub entry, with a ${NOTION_TOKEN}
        // placeholder.
        var headers = new
        {
            Authorization = "Bearer ${NOTION_TOKEN}"
        };

        McpServerManager.ConfigureHttpTransport(
            notionServer,
            McpServerTransportType.StreamableHttp,
            "https://api.notion.com/mcp",
            JsonSerializer.Serialize(headers));

        await McpServerRepository.InsertAsync(notionServer);
    }

    protected virtual async Task SeedGmailMcpServerAsync()
    {
        var gmailServer = await McpServerManager.CreateAsync(
            "gmail",
            McpServerTransportType.StreamableHttp,
            "Gmail",
            "Gmail API MCP server with OAuth authentication.");

        // Unlike the token entries, this object has no header names. It serializes to a nested
        // auth object naming an OAuth type, a provider and two scopes, and it is still passed in
        // the headers position.
        var headers = new
        {
            auth = new
            {
                type = "oauth",
                provider = "google",
                scopes = new[] { "https://www.googleapis.com/auth/gmail.readonly", "https://www.googleapis.com/auth/gmail.modify" }
            }
        };

        McpServerManager.ConfigureHttpTransport(
            gmailServer,
            McpServerTransportType.StreamableHttp,
            "https://gmail.googleapis.com/mcp",
            JsonSerializer.Serialize(headers));

        await McpServerRepository.InsertAsync(gmailServer);
    }

    protected virtual async Task SeedGoogleCalendarMcpServerAsync()
    {
        var calendarServer = await McpServerManager.CreateAsync(
            "google-calendar",
            McpServerTransportType.StreamableHttp,
            "Google Calendar",
            "Google Calendar API MCP server with OAuth authentication.");

        // Has the same OAuth shape as the Gmail entry with a single scope; it is named config but
        // passed in the headers position.
        var config = new
        {
            auth = new
            {
                type = "oauth",
                provider = "google",
                scopes = new[] { "https://www.googleapis.com/auth/calendar.readonly" }
            }
        };

        McpServerManager.ConfigureHttpTransport(
            calendarServer,
            McpServerTransportType.StreamableHttp,
            "https://www.googleapis.com/calendar/mcp",
            JsonSerializer.Serialize(config));

        await McpServerRepository.InsertAsync(calendarServer);
    }
}
