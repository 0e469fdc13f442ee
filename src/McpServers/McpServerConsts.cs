/*
 * Maximum lengths for an MCP server's name, API key, and custom auth header name and value.
 */
namespace Ixtetor.AIManagement.McpServers;

public static class McpServerConsts
{
    public const int MaxNameLength = 128;

    public const int MaxApiKeyLength = 1024;

    public const int MaxCustomAuthHeaderNameLength = 128;

    public const int MaxCustomAuthHeaderValueLength = 1024;
}
