/*
 * Contract for a single asynchronous step that seeds MCP server data.
 */
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.McpServers;

public interface IMcpServerDataSeeder
{
    Task SeedAsync();
}
