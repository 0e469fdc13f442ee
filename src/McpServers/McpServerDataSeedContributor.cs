/*
 * Hooks MCP server seeding into the data seeding pipeline by forwarding each SeedAsync call to
 * IMcpServerDataSeeder.
 */
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Data;
namespace Ixtetor.AIManagement.McpServers
{
    public class McpServerDataSeedContributor : IDataSeedContributor, ITransientDependency
    {
        protected IMcpServerDataSeeder McpServerDataSeeder { get; }


        public McpServerDataSeedContributor(IMcpServerDataSeeder mcpServerDataSeeder)
        {
            McpServerDataSeeder = mcpServerDataSeeder;
        }

        /// <summary>
        /// The DataSeedContext is not passed on, so the seeder runs the same way whatever tenant or
        /// properties the context carries.
        /// </summary>
        public virtual async Task SeedAsync(DataSeedContext context)
        {
            await McpServerDataSeeder.SeedAsync().ConfigureAwait(false);
        }
    }
}
