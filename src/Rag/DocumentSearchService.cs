/*
 * Offers workspace document search as one call that always returns a readable string. SearchAsync
 * checks the query and the WorkspaceName property, loads the workspace and confirms it has
 * embedder and vector store providers. It then asks IRagService for the TopK best matches and
 * records their source chunks in the scoped IRagSourceCollector. Missing settings, empty results
 * and caught exceptions are all turned into messages rather than propagated. WorkspaceName, and
 * TopK if not 5, must be set on the instance before searching.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.Threading;
using Ixtetor.Vcp.AspNetCore.ExceptionHandling;
using Ixtetor.Vcp.DependencyInjection;
using Microsoft.Extensions.Logging;
using Ixtetor.AIManagement.Workspaces;

namespace Ixtetor.AIManagement.Rag
{
    [Dependency(ReplaceServices = true)]
    [ExposeServices(typeof(IDocumentSearchService))]
    public class DocumentSearchService : IDocumentSearchService, ITransientDependency
    {
        /// <summary>
        /// Number of chunks requested per search, passed straight to GetContextAsync as topK.
        /// </summary>
        public int TopK { get; set; } = 5;
        protected IRagService RagService { get; }
        protected IWorkspaceRepository WorkspaceRepository { get; }
        protected ILogger<DocumentSearchService> Logger { get; }
        protected ICancellationTokenProvider CancellationTokenProvider { get; }
        protected IExceptionToErrorInfoConverter ExceptionToErrorInfoConverter { get; }
        protected IRagSourceCollector RagSourceCollector { get; }

        public DocumentSearchService(
            IRagService ragService,
            IWorkspaceRepository workspaceRepository,
            ILogger<DocumentSearchService> logger,
            ICancellationTokenProvider cancellationTokenProvider,
            IExceptionToErrorInfoConverter exceptionToErrorInfoConverter,
            IRagSourceCollector ragSourceCollector)
        {
            RagService = ragService;
            WorkspaceRepository = workspaceRepository;
            Logger = logger;
            CancellationTokenProvider = cancellationTokenProvider;
            ExceptionToErrorInfoConverter = exceptionToErrorInfoConverter;
            RagSourceCollector = ragSourceCollector;
        }

        /// <summary>
        /// Must be set before SearchAsync; a null or empty value ends in the generic error message
        /// below.
        /// </summary>
        public string WorkspaceName { get; set; }
        /// <summary>
        /// Searches for relevant documents in a workspace using RAG (Retrieval-Augmented Generation).
        /// </summary>
        /// <param name="query">The search query to find relevant document context. Must be a non-empty, specific terms related to the information you're trying to retrieve.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the search operation.</param>
        /// <returns>A task that retrieves relevant document context from the specified workspace. Returns a message indicating whether relevant context was found or if no relevant documents exist for the query. Also returns appropriate messages for invalid queries or errors.</returns>
        public virtual async Task<string> SearchAsync(string query, CancellationToken cancellationToken = default)
        {
            try
            {
                // Validate input
                if (string.IsNullOrWhiteSpace(query))
                {
                    // A blank query returns guidance at once, so no workspace lookup, embedding or
                    // vector search happens.
                    return "No query provided. Please provide a specific query to search the workspace.";
                }


                // The exception thrown here is not a BusinessException, so it reaches the general
                // catch and the caller sees only the generic error text, with the detail logged.
                if (WorkspaceName.IsNullOrEmpty())
                {
                    throw new Exception("Workspace name is required. Please set 'WithWorkspaceName' to identify the workspace.");
                }

                // Looked up by name here; VectorStoreResolver later loads the same workspace again
                // by its Id.
                var workspace = await WorkspaceRepository.FindByNameAsync(WorkspaceName)
                    .ConfigureAwait(false);

                if (workspace == null)
                {
                    Logger.LogWarning("Workspace {WorkspaceName} not found for RAG context retrieval", WorkspaceName);
                    return $"Workspace '{WorkspaceName}' not found. Please verify the workspace name and try again.";
                }

                // Check if workspace has required provider configurations
                if (workspace.EmbedderProvider.IsNullOrWhiteSpace())
                {
                    // These provider checks repeat what VectorStoreResolver enforces, but they
                    // return a message naming the missing setting instead of relying on an
                    // exception.
                    Logger.LogWarning("Embedder provider not configured for workspace {WorkspaceName} ({WorkspaceId})",
                        WorkspaceName, workspace.Id);
                    return $"The embedding provider is not configured for workspace '{WorkspaceName}'. Please configure an embedding provider (e.g., OpenAI or Ollama) in the workspace settings before using document search.";
                }

                if (workspace.VectorStoreProvider.IsNullOrWhiteSpace())
                {
                    Logger.LogWarning("Vector store provider not configured for workspace {WorkspaceName} ({WorkspaceId})",
                        WorkspaceName, workspace.Id);
                    return $"The vector store is not configured for workspace '{WorkspaceName}'. Please configure a vector store provider (e.g., MongoDB or Pgvector) in the workspace settings before using document search.";
                }

                // The caller's token is forwarded; without one, the provider's ambient token is used.
                var result = await RagService.GetContextAsync(workspace.Id, query, TopK, GetCancellationToken(cancellationToken))
                    .ConfigureAwait(false);

                // With the RagService shown here, embedding and vector search failures are caught
                // inside GetContextAsync and return HasContext false, so they also produce this
                // no-documents message.
                if (!result.HasContext)
                {
                    Logger.LogInformation("No relevant context found for workspace {WorkspaceName} with query: {Query}", WorkspaceName, query);
                    return $"No relevant documents found in workspace '{WorkspaceName}' for this query. " +
                           $"This could mean: 1) No documents have been uploaded yet, 2) The uploaded documents don't contain information related to your query, or 3) The documents haven't been indexed yet. Try rephrasing your query or upload relevant documents.";
                }

                // Collect source chunks for traceability
                RagSourceCollector.AddSources(result.Sources);

                // The collector is scoped, so sources from every search in the same scope
                // accumulate until Clear is called. With three chunks the text is "Found 3
                // relevant document chunks:", a blank line, then the context, which starts with
                // RagService's own heading.
                return $"Found {result.Sources.Count} relevant document chunks:\n\n{result.Context}";
            }
            catch (Ixtetor.Vcp.BusinessException businessException)
            {
                // The converter builds error info from the exception, and only its Message reaches
                // the returned string.
                var remoteServiceErrorInfo = ExceptionToErrorInfoConverter.Convert(businessException);
                Logger.LogError(businessException, "Business error in RAG tool function for workspace {WorkspaceName}: {Message}",
                    WorkspaceName, remoteServiceErrorInfo.Message);
                return $"Unable to search documents: {remoteServiceErrorInfo.Message}. Please contact your administrator if this issue persists.";
            }
            catch (Exception ex)
            {
                // Covers every other exception, including the missing-WorkspaceName check above;
                // the returned text includes no exception details.
                Logger.LogError(ex, "Unexpected error in RAG tool function for workspace {WorkspaceName}", WorkspaceName);
                return "An unexpected error occurred while searching for documents. The system administrators have been notified. Please try again later or continue without using document search.";
            }
        }

        /// <summary>
        /// default(CancellationToken) equals CancellationToken.None, so a caller passing nothing
        /// gets ICancellationTokenProvider's ambient token, while any other token is used
        /// unchanged.
        /// </summary>
        protected virtual CancellationToken GetCancellationToken(CancellationToken cancellationToken = default)
        {
            return cancellationToken == CancellationToken.None
                ? CancellationTokenProvider.Token
                : cancellationToken;
        }
    }
}
