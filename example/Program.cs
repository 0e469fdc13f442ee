// A host's part: starts the module, indexes one file into a workspace whose embeddings come from
// Ollama and whose vectors stay in memory, then searches it.
// Usage: dotnet run --project example -- FILE QUERY [OLLAMA_BASE_URL]  (or set OLLAMA_BASE_URL)
using Ixtetor.AIManagement;
using Ixtetor.AIManagement.BackgroundJobs;
using Ixtetor.AIManagement.Rag;
using Ixtetor.AIManagement.VectorStores;
using Ixtetor.AIManagement.WorkspaceDataSources;
using Ixtetor.AIManagement.Workspaces;
using Ixtetor.Vcp;
using Ixtetor.Vcp.BackgroundJobs;
using Ixtetor.Vcp.BlobStoring;
using Ixtetor.Vcp.Data;
using Microsoft.Extensions.DependencyInjection;

// The base URL comes from the third argument when one is given, and otherwise from the
// OLLAMA_BASE_URL environment variable.
var baseUrl = args.Length > 2 ? args[2] : Environment.GetEnvironmentVariable("OLLAMA_BASE_URL");
// The base URL must not be blank, because it becomes the embedder's base URL and the Ollama
// factory builds a Uri from it.
if (args.Length < 2 || string.IsNullOrWhiteSpace(baseUrl))
{
    Console.Error.WriteLine("usage: Ixtetor.AIManagement.Example FILE QUERY [OLLAMA_BASE_URL] (or set OLLAMA_BASE_URL)");
    // Exit code 2 marks a usage error.
    return 2;
}

var (path, query) = (args[0], args[1]);
using var application = VcpApplication.Create<AIManagementDomainModule>("AIManagementExample");
using var scope = application.ServiceProvider.CreateScope();
var services = scope.ServiceProvider;
await services.GetRequiredService<IDataSeeder>().SeedAsync();

// The embedder and vector store settings are set on the returned workspace before InsertAsync, so
// the stored workspace carries them. "Ollama" and "InMemory" match the Provider names of the
// Ollama embedding factory and the in-memory vector store factory.
var workspace = await services.GetRequiredService<ApplicationWorkspaceManager>().CreateAsync("documents", "Ollama", "llama3");
workspace.EmbedderProvider = "Ollama";
workspace.EmbedderModelName = "nomic-embed-text";
workspace.EmbedderApiBaseUrl = baseUrl;
workspace.VectorStoreProvider = "InMemory";
await services.GetRequiredService<IWorkspaceRepository>().InsertAsync(workspace);
await services.GetRequiredService<VectorStoreInitializer>().InitializeForWorkspaceAsync(workspace);

var fileName = Path.GetFileName(path);
await using (var file = File.OpenRead(path))
{
    // The blob is named by the bare file name, the same name later passed to the data source.
    await services.GetRequiredService<IBlobContainer<WorkspaceDataSourceBlobContainer>>().SaveAsync(fileName, file);
}

// The extension is lowercased so that ".PDF" matches too. Any other extension becomes
// application/octet-stream.
var contentType = Path.GetExtension(path).ToLowerInvariant() switch
{
    ".txt" => "text/plain",
    ".md" => "text/markdown",
    ".pdf" => "application/pdf",
    _ => "application/octet-stream",
};
var dataSource = await services.GetRequiredService<WorkspaceDataSourceManager>()
    .CreateAsync(workspace.Id, fileName, fileName, contentType, new FileInfo(path).Length);
await services.GetRequiredService<IBackgroundJobManager>().EnqueueAsync(new IndexDocumentJobArgs { DataSourceId = dataSource.Id });
// This reads the same dataSource object right after the job is enqueued. It sees an error only if
// the job ran before EnqueueAsync returned and set LastError on this same instance.
if (dataSource.LastError != null)
{
    Console.WriteLine($"Indexing failed: {dataSource.LastError}");
}

var search = services.GetRequiredService<IDocumentSearchService>();
// TopK is left at its default value.
search.WorkspaceName = workspace.Name;
Console.WriteLine(await search.SearchAsync(query));
// The sources are read after the search and from the same scope's provider.
foreach (var source in services.GetRequiredService<IRagSourceCollector>().Sources)
{
    Console.WriteLine($"Source: {source.FileName}, chunk {source.ChunkIndex}, similarity {source.SimilarityScore:F3}");
}

return 0;
