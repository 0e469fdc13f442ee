/*
 * Turns a query into document context for a workspace. It resolves the workspace's embedding
 * client, embeds the query, resolves the workspace's vector store and runs a similarity search for
 * up to topK hits. The hits are formatted into one text block plus a list of RagSourceChunk
 * records, with metadata values read whether they arrive as JsonElement, string or number. Any
 * exception, including resolver errors for unconfigured workspaces, is logged with a hint chosen
 * from its message. It then becomes a HasContext false result, so callers see failures and empty
 * searches alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.AIManagement.Embeddings;
using Ixtetor.Vcp.Domain.Services;
using Microsoft.Extensions.Logging;
using Ixtetor.AIManagement.VectorStores;

namespace Ixtetor.AIManagement.Rag
{
    public class RagService : DomainService, IRagService
    {
        private readonly EmbeddingClientResolver _embeddingClientResolver;
        private readonly VectorStoreResolver _vectorStoreResolver;

        public RagService(
            EmbeddingClientResolver embeddingClientResolver,
            VectorStoreResolver vectorStoreResolver)
        {
            _embeddingClientResolver = embeddingClientResolver;
            _vectorStoreResolver = vectorStoreResolver;
        }

        public virtual async Task<RagContextResult> GetContextAsync(
            Guid workspaceId,
            string query,
            int topK = 5,
            CancellationToken cancellationToken = default)
        {
            try
            {
                Logger.LogInformation("Retrieving RAG context for workspace {WorkspaceId} with query: {Query}", workspaceId, query);

                // Generate embedding for the query
                var embeddingClient = await _embeddingClientResolver.ResolveAsync(workspaceId)
                    .ConfigureAwait(false);

                var queryEmbedding = await embeddingClient.GenerateAsync([query], cancellationToken: cancellationToken)
                    .ConfigureAwait(false);

                // The query is sent as a one-element batch, so First takes its only embedding; if
                // none comes back, First throws and the catch below handles it.
                var embedding = queryEmbedding.First();
                // Perform semantic search
                var vectorStore = await _vectorStoreResolver.ResolveAsync(workspaceId).ConfigureAwait(false);
                var searchResults = await vectorStore.SearchAsync(
                        workspaceId,
                        embedding.Vector.ToArray(),
                        topK,
                        cancellationToken)
                    .ConfigureAwait(false);

                // An empty hit list returns HasContext false, with empty Context and no Sources.
                if (searchResults.Count == 0)
                {
                    Logger.LogInformation("No relevant context found for workspace {WorkspaceId}", workspaceId);
                    return new RagContextResult { HasContext = false };
                }

                // Build context from search results
                var contextBuilder = new StringBuilder();
                contextBuilder.AppendLine("Relevant context from uploaded documents:");
                contextBuilder.AppendLine();

                var sourceChunks = new List<RagSourceChunk>();

                foreach (var result in searchResults)
                {
                    // Metadata must really be a Dictionary<string, object>; any other type makes
                    // this cast throw, and the catch turns the whole call into an empty result.
                    var metadata = (Dictionary<string, object>)result.Metadata;
                    var content = GetMetadataString(metadata, "content");
                    var dataSourceId = GetMetadataString(metadata, "data_source_id");
                    var chunkIndex = GetMetadataInt32(metadata, "chunk_index");

                    // Scores print to three decimals, so 0.87349 becomes [Similarity: 0.873]; each
                    // chunk's text is followed by a blank line.
                    contextBuilder.AppendLine($"[Similarity: {result.Score:F3}]");
                    contextBuilder.AppendLine(content);
                    contextBuilder.AppendLine();

                    // SimilarityScore keeps the unrounded score; FileName falls back to an empty
                    // string when the key is missing.
                    sourceChunks.Add(new RagSourceChunk
                    {
                        Content = content,
                        SimilarityScore = result.Score,
                        DataSourceId = dataSourceId,
                        ChunkIndex = chunkIndex,
                        FileName = GetMetadataString(metadata, "file_name")
                    });
                }

                Logger.LogInformation("Retrieved {ChunkCount} relevant chunks for workspace {WorkspaceId}", searchResults.Count, workspaceId);

                return new RagContextResult
                {
                    HasContext = true,
                    Context = contextBuilder.ToString(),
                    Sources = sourceChunks
                };
            }
            catch (Exception ex)
            {
                // Log specific error types to help with troubleshooting
                if (ex.Message.Contains("$vectorSearch") && ex.Message.Contains("Atlas"))
                {
                    // Exception messages are matched as plain substrings only to choose which hint
                    // is logged; the returned result is the same in all three branches.
                    Logger.LogError(ex, "RAG context retrieval failed for workspace {WorkspaceId}. MongoDB Vector Search requires MongoDB Atlas or Atlas CLI deployment. Standard MongoDB Docker images do not support vector search. Consider using MongoDB Atlas, Atlas CLI for local development, or switching to Pgvector provider.", workspaceId);
                }
                else if (ex.Message.Contains("vector store") || ex.Message.Contains("embedder") || ex.Message.Contains("embedding"))
                {
                    Logger.LogError(ex, "RAG context retrieval failed for workspace {WorkspaceId}. Check that the workspace has valid embedder and vector store provider configurations.", workspaceId);
                }
                else
                {
                    Logger.LogError(ex, "Error retrieving RAG context for workspace {WorkspaceId}", workspaceId);
                }

                // Don't throw - allow app to continue without context
                return new RagContextResult { HasContext = false };
            }
        }
        /// <summary>
        /// A missing key or null dictionary gives an empty string. A JsonElement holding a JSON
        /// string yields its text and a JSON null yields empty, but GetString throws for numbers
        /// and other kinds, ending GetContextAsync in its catch. Other objects fall back to
        /// ToString, so a boxed 7 becomes "7".
        /// </summary>
        private static string GetMetadataString(Dictionary<string, object> metadata, string key)
        {
            if (metadata == null || !metadata.TryGetValue(key, out var value))
            {
                return string.Empty;
            }

            // Handle JsonElement (from JSON deserialization)
            if (value is JsonElement jsonElement)
            {
                return jsonElement.GetString() ?? string.Empty;
            }

            // Handle string
            if (value is string str)
            {
                return str;
            }

            // Fallback: convert to string
            return value?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Returns 0 for a missing key, a JSON non-number, an unparsable string or any other type,
        /// and a string such as "12" parses to 12. A JsonElement number that is fractional or
        /// outside the Int32 range makes GetInt32 throw.
        /// </summary>
        private static int GetMetadataInt32(Dictionary<string, object> metadata, string key)
        {
            if (metadata == null || !metadata.TryGetValue(key, out var value))
            {
                return 0;
            }

            // Handle JsonElement (from JSON deserialization)
            if (value is JsonElement jsonElement)
            {
                return jsonElement.ValueKind == JsonValueKind.Number ? jsonElement.GetInt32() : 0;
            }

            // Handle int
            if (value is int intValue)
            {
                return intValue;
            }

            // Handle long
            if (value is long longValue)
            {
                return (int)longValue;
            }

            // Handle string
            if (value is string str && int.TryParse(str, out var parsed))
            {
                return parsed;
            }

            return 0;
        }
    }
}
