/*
 * Checks repository queries for workspaces, MCP servers, data sources and document chunks. The
 * queries cover filtering that ignores case across name and description, sorting strings,
 * skip/take paging, and counts that use the same filters. Each test builds its own
 * TestApplication, so the counts depend only on the rows the test creates.
 */
using System.Text;
using Ixtetor.AIManagement.DocumentChunks;
using Ixtetor.AIManagement.DocumentProcessing;
using Ixtetor.AIManagement.McpServers;
using Ixtetor.AIManagement.WorkspaceDataSources;
using Ixtetor.AIManagement.Workspaces;

namespace Ixtetor.AIManagement.Domain.Tests;

public class RepositoryTests
{
    [Fact]
    public async Task Workspaces_are_filtered_ignoring_case_sorted_and_paged()
    {
        using var app = new TestApplication();
        var repository = app.Get<IWorkspaceRepository>();
        var manager = app.Get<ApplicationWorkspaceManager>();
        foreach (var name in new[] { "beta", "alpha", "gamma" })
        {
            // The names go in out of alphabetical order, so the default sort is really tested.
            await repository.InsertAsync(await manager.CreateAsync(name, "OpenAI", "gpt"));
        }
        (await repository.FindByNameAsync("gamma")).Description = "The ALPHA backup";

        // With no arguments the list is ordered by name ascending, not by insertion order.
        Assert.Equal(["alpha", "beta", "gamma"], (await repository.GetFilteredPagedListAsync()).Select(w => w.Name));
        // "Alph" matches alpha by name and gamma through its description "The ALPHA backup",
        // ignoring case. The description was changed on the returned entity without an update
        // call, and the query still sees it.
        Assert.Equal(["gamma", "alpha"], (await repository.GetFilteredPagedListAsync(filter: "Alph", sorting: "Name desc")).Select(w => w.Name));
        // Skip 1, take 1 over the default order alpha, beta, gamma returns beta.
        Assert.Equal(["beta"], (await repository.GetFilteredPagedListAsync(skipCount: 1, maxResultCount: 1)).Select(w => w.Name));
        Assert.Equal(2, await repository.GetFilteredCountAsync("alpha"));
        // A null filter counts every workspace.
        Assert.Equal(3, await repository.GetFilteredCountAsync(null!));
        Assert.Null(await repository.FindByNameAsync("delta"));
    }

    [Fact]
    public async Task Mcp_servers_are_filtered_by_text_activity_and_transport()
    {
        using var app = new TestApplication();
        var repository = app.Get<IMcpServerRepository>();
        var manager = app.Get<McpServerManager>();
        // The third argument fills the description, which the text filter searches.
        var local = await repository.InsertAsync(await manager.CreateAsync("local", McpServerTransportType.Stdio, "Files"));
        await repository.InsertAsync(await manager.CreateAsync("remote", McpServerTransportType.Sse, description: "remote FILES", isActive: false));
        await repository.InsertAsync(await manager.CreateAsync("web", McpServerTransportType.StreamableHttp));

        // "files" matches "Files" and "remote FILES" in the descriptions, ignoring case. Name desc
        // puts remote first.
        Assert.Equal(["remote", "local"], (await repository.GetFilteredPagedListAsync(filter: "files", sorting: "Name desc")).Select(s => s.Name));
        // The isActive filter drops the inactive remote server, and the remaining rows keep the
        // default order by name.
        Assert.Equal(["local", "web"], (await repository.GetFilteredPagedListAsync(isActive: true)).Select(s => s.Name));
        Assert.Equal(["web"], (await repository.GetFilteredPagedListAsync(transportType: McpServerTransportType.StreamableHttp)).Select(s => s.Name));
        Assert.Equal(1, await repository.GetFilteredCountAsync("files", isActive: false));
        // Ids with no matching server are skipped without error.
        Assert.Equal(["local"], (await repository.GetListByIdsAsync([local.Id, Guid.NewGuid()])).Select(s => s.Name));
    }

    [Fact]
    public async Task Data_sources_are_listed_per_workspace_and_unprocessed_ones_found()
    {
        using var app = new TestApplication();
        var repository = app.Get<IWorkspaceDataSourceRepository>();
        var manager = app.Get<WorkspaceDataSourceManager>();
        var workspaceId = Guid.NewGuid();
        // The repository finds these data sources without any InsertAsync call, so the data source
        // manager stores what it creates.
        var zebra = await manager.CreateAsync(workspaceId, "zebra.txt", "b1", "text/plain", 1);
        await manager.CreateAsync(workspaceId, "Apple.md", "b2", "text/markdown", 2);
        await manager.CreateAsync(Guid.NewGuid(), "other.txt", "b3", "text/plain", 3);
        zebra.IsProcessed = true;
        zebra.Description = "an apple a day";

        // The default order is by file name, and the file in the other workspace is left out.
        Assert.Equal(["Apple.md", "zebra.txt"], (await repository.GetListByWorkspaceIdAsync(workspaceId)).Select(d => d.FileName));
        // Sorting by FileSize ascending puts zebra.txt (size 1) before Apple.md (size 2), and
        // taking one returns only zebra.txt.
        Assert.Equal(["zebra.txt"], (await repository.GetListByWorkspaceIdAsync(workspaceId, 0, 1, "FileSize")).Select(d => d.FileName));
        // "APPLE" matches Apple.md by file name and zebra.txt through its description, giving 2.
        Assert.Equal(2, await repository.GetCountByWorkspaceIdAsync(workspaceId, "APPLE"));
        // Only data sources whose IsProcessed is still false are returned.
        Assert.Equal(["Apple.md"], (await repository.GetUnprocessedByWorkspaceIdAsync(workspaceId)).Select(d => d.FileName));
    }

    [Fact]
    public async Task Chunks_are_found_by_data_source_and_workspace_and_deleted_with_a_count()
    {
        using var app = new TestApplication();
        var processing = app.Get<DocumentProcessingManager>();
        var repository = app.Get<IDocumentChunkRepository>();
        var (workspaceId, dataSourceId) = (Guid.NewGuid(), Guid.NewGuid());
        // The text is 1802 characters, two 900-character runs around a blank line, and processing
        // splits it into two chunks.
        var text = new MemoryStream(Encoding.UTF8.GetBytes(new string('a', 900) + "\n\n" + new string('b', 900)));

        var chunks = await processing.ProcessDocumentAsync(text, "text/plain", dataSourceId, workspaceId);
        // A second, short document in the same workspace adds one chunk under another data source,
        // which is why the workspace holds three chunks.
        await processing.ProcessDocumentAsync(new MemoryStream("other"u8.ToArray()), "text/plain", Guid.NewGuid(), workspaceId);

        Assert.Equal(2, chunks.Count);
        Assert.Equal(2, (await repository.GetByDataSourceIdAsync(dataSourceId)).Count);
        Assert.Equal(3, (await repository.GetByWorkspaceIdAsync(workspaceId)).Count);
        Assert.Equal(2, await repository.DeleteByDataSourceIdAsync(dataSourceId));
        // The delete returns how many chunks it removed, so running it again on the emptied data
        // source returns 0.
        Assert.Equal(0, await repository.DeleteByDataSourceIdAsync(dataSourceId));
    }
}
