/*
 * The kinds of auth an MCP server uses. The explicit numbers keep each value if members are
 * reordered.
 */
namespace Ixtetor.AIManagement.McpServers;

public enum McpServerAuthType
{
    None = 0,
    ApiKey = 1,
    Bearer = 2,
    Custom = 3
}
