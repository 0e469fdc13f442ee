using System.Text;
using Ixtetor.AIManagement.BackgroundJobs;
using Ixtetor.AIManagement.DocumentChunks;
using Ixtetor.AIManagement.Rag;
using Ixtetor.AIManagement.VectorStores;
using Ixtetor.AIManagement.WorkspaceDataSources;
using Ixtetor.AIManagement.Workspaces;
using Ixtetor.Vcp;
using Ixtetor.Vcp.BackgroundJobs;
using Ixtetor.Vcp.BlobStoring;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Ixtetor.AIManagement.Domain.Tests;

public class IndexingTests(OllamaStandIn ollama) : IClassFixture<OllamaStandIn>, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of this class per test, so each test gets its own application
    /// and stores, while the OllamaStandIn fixture is shared by the class.
    /// </summary>
    private readonly TestApplication _app = new();

    public void Dispose() => _app.Dispose();

    private async Task<Workspace> CreateWorkspaceAsync(string name, string? embedder = "Ollama", string? vectorStore = "InMemory")
    {
        var workspace = await _app.Get<ApplicationWorkspaceManager>().CreateAsync(name, "Ollama", "chat");
        workspace.EmbedderProvider = embedder;
        workspace.EmbedderModelName = "embed";
        workspace.EmbedderApiBaseUrl = ollama.BaseUrl;
        workspace.VectorStoreProvider = vectorStore;
        return await _app.Get<IWorkspaceRepository>().InsertAsync(workspace);
    }

    private async Task<WorkspaceDataSource> IndexAsync(Workspace workspace, string fileName, string contentType, byte[] content)
    {
        await _app.Get<IBlobContainer<WorkspaceDataSourceBlobContainer>>().SaveAsync(fileName, new MemoryStream(content));
        var dataSource = await _app.Get<WorkspaceDataSourceManager>().CreateAsync(workspace.Id, fileName, fileName, contentType, content.Length);
        await _app.Get<IBackgroundJobManager>().EnqueueAsync(new IndexDocumentJobArgs { DataSourceId = dataSource.Id });
        // The source is read again rather than returned as created, so IsProcessed and LastError
        // are the values the job saved.
        return await _app.Get<IWorkspaceDataSourceRepository>().GetAsync(dataSource.Id);
    }

    private async Task<List<string>> VectorContentsAsync(Workspace workspace)
    {
        var store = await _app.Get<VectorStoreResolver>().ResolveAsync(workspace);
        var results = await store.SearchAsync(workspace.Id, new float[OllamaServer.EmbeddingServer.Dimensions], 1000);
        return results.Select(r => (string)r.Metadata["content"]).ToList();
    }

    [Fact]
    public async Task Text_and_markdown_are_chunked_and_embedded_and_reindexing_replaces_them()
    {
        var workspace = await CreateWorkspaceAsync("docs");
        var text = await IndexAsync(workspace, "a.txt", "text/plain", Encoding.UTF8.GetBytes(new string('x', 900) + "\n\n" + new string('y', 900)));
        var markdown = await IndexAsync(workspace, "b.md", "text/markdown", "# Notes\n\nR&D said \"1 < 2\"."u8.ToArray());

        Assert.True(text.IsProcessed && markdown.IsProcessed);
        // 900 x's, a blank line and 900 y's make 1802 characters, expected as two chunks, one per
        // paragraph.
        Assert.Equal(2, (await _app.Get<IDocumentChunkRepository>().GetByDataSourceIdAsync(text.Id)).Count);
        var chunk = Assert.Single(await _app.Get<IDocumentChunkRepository>().GetByDataSourceIdAsync(markdown.Id));
        // The "# " heading mark is gone and the blank line has become one newline, while &, < and
        // the quotes stay as written.
        Assert.Equal("Notes\nR&D said \"1 < 2\".", chunk.Content);
        Assert.Equal(3, (await VectorContentsAsync(workspace)).Count);

        await _app.Get<IBackgroundJobManager>().EnqueueAsync(new IndexDocumentJobArgs { DataSourceId = text.Id });

        // Indexing the text source again still leaves two chunks and three vectors, so its old
        // chunks and vectors are replaced, not added to.
        Assert.Equal(2, (await _app.Get<IDocumentChunkRepository>().GetByDataSourceIdAsync(text.Id)).Count);
        Assert.Equal(3, (await VectorContentsAsync(workspace)).Count);

        // A paragraph over 1000 characters after a shorter one: no chunk repeats the shorter one at the end.
        var lines = string.Join("\n", Enumerable.Repeat(new string('b', 99), 12));
        var mixed = await IndexAsync(workspace, "c.txt", "text/plain", Encoding.UTF8.GetBytes($"{new string('a', 300)}\n\n{lines}\n\n{new string('c', 100)}"));
        var contents = (await _app.Get<IDocumentChunkRepository>().GetByDataSourceIdAsync(mixed.Id)).OrderBy(c => c.ChunkIndex).Select(c => c.Content).ToList();
        // The b paragraph is 12 lines of 99 characters plus 11 newlines, 1199 characters, so it
        // fills the two middle chunks, leaving the 300 a's alone first and the 100 c's alone last.
        Assert.Equal((4, new string('a', 300), new string('c', 100)), (contents.Count, contents[0], contents[^1]));
    }

    [Fact]
    public async Task A_pdf_is_indexed()
    {
        var builder = new PdfDocumentBuilder();
        builder.AddPage(PageSize.A4).AddText("Quarterly revenue grew", 12, new PdfPoint(25, 700), builder.AddStandard14Font(Standard14Font.Helvetica));

        var pdf = await IndexAsync(await CreateWorkspaceAsync("pdfs"), "report.pdf", "application/pdf", builder.Build());

        Assert.True(pdf.IsProcessed);
        Assert.Contains("Quarterly revenue grew", Assert.Single(await _app.Get<IDocumentChunkRepository>().GetByDataSourceIdAsync(pdf.Id)).Content);
    }

    [Fact]
    public async Task A_failed_index_leaves_the_source_unprocessed_with_a_readable_error()
    {
        var zip = await IndexAsync(await CreateWorkspaceAsync("zips"), "a.zip", "application/zip", [1, 2]);
        var noEmbedder = await IndexAsync(await CreateWorkspaceAsync("plain", embedder: null), "a.txt", "text/plain", "text"u8.ToArray());
        var noStore = await IndexAsync(await CreateWorkspaceAsync("nostore", vectorStore: "Unknown"), "b.txt", "text/plain", "text"u8.ToArray());

        // IndexAsync returns for all three, so a failing job is recorded on its source instead of
        // escaping EnqueueAsync.
        Assert.False(zip.IsProcessed || noEmbedder.IsProcessed || noStore.IsProcessed);
        Assert.Equal("Documents of the content type 'application/zip' cannot be indexed. Use plain text, Markdown or PDF.", zip.LastError);
        Assert.Equal("No embedding provider is configured for the workspace 'plain'.", noEmbedder.LastError);
        Assert.Equal("The vector store provider 'Unknown' is not available.", noStore.LastError);
        Assert.NotNull(zip.LastErrorTime);
    }

    [Fact]
    public async Task Search_finds_the_chunk_sharing_the_query_words_and_collects_its_source()
    {
        var workspace = await CreateWorkspaceAsync("kb");
        await IndexAsync(workspace, "pets.md", "text/markdown", "Cats sleep all day.\n\nThe invoice total is due in March."u8.ToArray());
        var search = _app.Get<IDocumentSearchService>();
        search.WorkspaceName = "kb";
        search.TopK = 1;

        var answer = await search.SearchAsync("when is the invoice due");

        Assert.StartsWith("Found 1 relevant document chunks:", answer);
        Assert.Contains("The invoice total is due in March.", answer);
        var source = Assert.Single(_app.Get<IRagSourceCollector>().Sources);
        // The collected source carries both paragraphs joined by one newline, the same joining the
        // Markdown chunk shows in the first test.
        Assert.Equal(("pets.md", "Cats sleep all day.\nThe invoice total is due in March."), (source.FileName, source.Content));
        // A token that is already cancelled yields the "no relevant documents" answer rather than
        // an exception.
        Assert.StartsWith("No relevant documents found", await search.SearchAsync("invoice", new CancellationToken(canceled: true)));
    }

    [Fact]
    public async Task Search_explains_what_is_missing()
    {
        await CreateWorkspaceAsync("noembedder", embedder: " ");
        await CreateWorkspaceAsync("nostore", vectorStore: null);
        var empty = await CreateWorkspaceAsync("empty");
        var search = _app.Get<IDocumentSearchService>();

        // The blank query is rejected even though no workspace name is set yet, while a real query
        // without a name gets only the generic error.
        Assert.StartsWith("No query provided.", await search.SearchAsync(" "));
        Assert.StartsWith("An unexpected error occurred", await search.SearchAsync("query"));
        search.WorkspaceName = "unknown";
        Assert.StartsWith("Workspace 'unknown' not found.", await search.SearchAsync("query"));
        search.WorkspaceName = "noembedder";
        Assert.StartsWith("The embedding provider is not configured for workspace 'noembedder'.", await search.SearchAsync("query"));
        search.WorkspaceName = "nostore";
        Assert.StartsWith("The vector store is not configured for workspace 'nostore'.", await search.SearchAsync("query"));
        // A workspace with working settings but no indexed sources gives a context with HasContext
        // false, not an error.
        Assert.False((await _app.Get<IRagService>().GetContextAsync(empty.Id, "query")).HasContext);
    }

    [Fact]
    public async Task Vector_store_initialization_skips_no_provider_and_rejects_an_unknown_one()
    {
        var initializer = _app.Get<VectorStoreInitializer>();

        await initializer.InitializeForWorkspaceAsync(await CreateWorkspaceAsync("memory"));
        await initializer.InitializeForWorkspaceAsync(await CreateWorkspaceAsync("none", vectorStore: null));
        var unknown = await Assert.ThrowsAsync<BusinessException>(async () => await initializer.InitializeForWorkspaceAsync(await CreateWorkspaceAsync("mongo", vectorStore: "Mongo")));

        // The part of the code before the colon, "AIManagement", is the code namespace
        // DefaultExceptionToErrorInfoConverter looks localized texts up under.
        Assert.Equal("AIManagement:VectorStoreProviderNotFound", unknown.Code);
    }

    [Fact]
    public async Task Deleting_a_processed_source_removes_its_vectors()
    {
        var workspace = await CreateWorkspaceAsync("cleanup");
        var kept = await IndexAsync(workspace, "kept.txt", "text/plain", "kept words"u8.ToArray());
        var removed = await IndexAsync(workspace, "removed.txt", "text/plain", "removed words"u8.ToArray());

        await _app.Get<WorkspaceDataSourceManager>().DeleteAsync(removed);

        Assert.True(kept.IsProcessed);
        // Only the deleted source's vector goes; "removed" was reread after indexing, so
        // DeleteAsync gets it already marked processed.
        Assert.Equal(["kept words"], await VectorContentsAsync(workspace));
    }
}
