using System;
using System.Collections.Generic;

namespace Ixtetor.AIManagement.Mcp;

/// <summary>
/// What an MCP client needs to connect to one server; transport and auth types are given by name.
/// </summary>
public class McpClientCreationConfiguration
{
    public Guid McpServerId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    public string TransportType { get; set; } = string.Empty;

    public bool IsActive { get; set; }

    public string? Command { get; set; }

    public IReadOnlyList<string>? Arguments { get; set; }

    public string? WorkingDirectory { get; set; }

    public IReadOnlyDictionary<string, string>? EnvironmentVariables { get; set; }

    public string? Endpoint { get; set; }

    public IReadOnlyDictionary<string, string>? Headers { get; set; }

    public string AuthType { get; set; } = string.Empty;

    public string? ApiKey { get; set; }

    public string? CustomAuthHeaderName { get; set; }

    public string? CustomAuthHeaderValue { get; set; }
}
