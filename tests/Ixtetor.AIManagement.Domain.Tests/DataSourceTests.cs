/*
 * Runs one workspace data source through its life: it is registered unprocessed, processed from
 * its stored blob, then deleted, after which its record, its chunks and its blob must all be gone.
 */
using Ixtetor.AIManagement.DocumentChunks;
using Ixtetor.AIManagement.DocumentProcessing;
using Ixtetor.AIManagement.WorkspaceDataSources;
using Ixtetor.AIManagement.Workspaces;
using Ixtetor.Vcp.BlobStoring;

namespace Ixtetor.AIManagement.Domain.Tests;

public class DataSourceTests
{
    [Fact]
    public async Task A_data_source_is_created_unprocessed_and_deleted_with_its_chunks_and_blob()
    {
        using var app = new TestApplication();
        var blobs = app.Get<IBlobContainer<WorkspaceDataSourceBlobContainer>>();
        var manager = app.Get<WorkspaceDataSourceManager>();
        var workspace = await app.Get<IWorkspaceRepository>().InsertAsync(await app.Get<ApplicationWorkspaceManager>().CreateAsync("docs", "OpenAI", "gpt"));
        await blobs.SaveAsync("notes.txt", new MemoryStream("some notes"u8.ToArray()));

        // The size 10 is the byte count of "some notes", the blob saved just above.
        var dataSource = await manager.CreateAsync(workspace.Id, "notes.txt", "notes.txt", "text/plain", 10);
        Assert.False((await app.Get<IWorkspaceDataSourceRepository>().GetAsync(dataSource.Id)).IsProcessed);
        // Processing runs before the delete, so the empty-chunk check at the end covers chunks
        // stored for this source.
        await app.Get<DocumentProcessingManager>().ProcessDocumentAsync(await blobs.GetAsync("notes.txt"), "text/plain", dataSource.Id, workspace.Id);
        // The workspace has no vector store; a processed source is deleted all the same.
        dataSource.IsProcessed = true;

        await manager.DeleteAsync(dataSource);

        Assert.Equal(0, await app.Get<IWorkspaceDataSourceRepository>().GetCountAsync());
        Assert.Empty(await app.Get<IDocumentChunkRepository>().GetByDataSourceIdAsync(dataSource.Id));
        // A blob that is gone surfaces as FileNotFoundException from GetAsync, which is how the
        // test sees it was removed.
        await Assert.ThrowsAsync<FileNotFoundException>(() => blobs.GetAsync("notes.txt"));
    }
}
