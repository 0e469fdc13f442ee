namespace Ixtetor.AIManagement.McpServers;

public enum McpServerTransportType
{
    Stdio = 0,
    Sse = 1,
    StreamableHttp = 2
}
