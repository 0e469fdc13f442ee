/*
 * Rebuilds the search index for one workspace data source. It loads the record, removes the old
 * vectors and chunks for it, reads the stored file from blob storage, and turns it into text
 * chunks through the processing manager. It then embeds the chunk texts in batches and stores one
 * vector per chunk, with metadata, in the workspace's vector store. On success the record is
 * marked processed with a time. On any failure a shortened error message and time are written to
 * the record and the exception is rethrown, so the job still counts as failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Ixtetor.AIManagement.DocumentChunks;
using Ixtetor.AIManagement.DocumentProcessing;
using Ixtetor.AIManagement.Embeddings;
using Ixtetor.AIManagement.VectorStores;
using Ixtetor.AIManagement.WorkspaceDataSources;
using Ixtetor.Vcp.AspNetCore.ExceptionHandling;
using Ixtetor.Vcp.BackgroundJobs;
using Ixtetor.Vcp.BlobStoring;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Timing;

namespace Ixtetor.AIManagement.BackgroundJobs;

public class IndexDocumentJob(
    IWorkspaceDataSourceRepository dataSourceRepository,
    IDocumentChunkRepository chunkRepository,
    IBlobContainer<WorkspaceDataSourceBlobContainer> blobContainer,
    DocumentProcessingManager processingManager,
    EmbeddingClientResolver embeddingClientResolver,
    VectorStoreResolver vectorStoreResolver,
    IClock clock,
    IExceptionToErrorInfoConverter exceptionToErrorInfoConverter)
    : AsyncBackgroundJob<IndexDocumentJobArgs>, ITransientDependency
{
    private readonly IWorkspaceDataSourceRepository _dataSourceRepository = dataSourceRepository;
    private readonly IDocumentChunkRepository _chunkRepository = chunkRepository;
    private readonly IBlobContainer<WorkspaceDataSourceBlobContainer> _blobContainer = blobContainer;
    private readonly DocumentProcessingManager _processingManager = processingManager;
    private readonly EmbeddingClientResolver _embeddingClientResolver = embeddingClientResolver;
    private readonly VectorStoreResolver _vectorStoreResolver = vectorStoreResolver;
    private readonly IClock _clock = clock;
    private readonly IExceptionToErrorInfoConverter _exceptionToErrorInfoConverter = exceptionToErrorInfoConverter;

    public override async Task ExecuteAsync(IndexDocumentJobArgs args)
    {
        // This load is outside the try, so an exception here escapes without writing LastError;
        // the catch below needs dataSource to be loaded.
        var dataSource = await _dataSourceRepository.GetAsync(args.DataSourceId);

        try
        {
            Logger.LogInformation(
                "Starting document indexing for DataSource {DataSourceId} in Workspace {WorkspaceId}",
                args.DataSourceId, dataSource.WorkspaceId);

            // Get vector store for this workspace
            var vectorStore = await _vectorStoreResolver
                .ResolveAsync(dataSource.WorkspaceId);

            // Delete existing vectors for this data source (if any)
            var deletedEmbeddings = await vectorStore.DeleteAllByDataSourceAsync(
                dataSource.WorkspaceId,
                dataSource.Id);

            if (deletedEmbeddings > 0)
            {
                Logger.LogInformation(
                    "Deleted {Count} old embeddings for DataSource {DataSourceId}",
                    deletedEmbeddings, args.DataSourceId);
            }

            // Delete existing chunks for this data source (if re-indexing)
            var deletedChunks = await _chunkRepository.DeleteByDataSourceIdAsync(dataSource.Id);

            if (deletedChunks > 0)
            {
                Logger.LogInformation(
                    "Deleted {Count} old document chunks for DataSource {DataSourceId}",
                    deletedChunks, args.DataSourceId);
            }

            // Get file stream from blob storage
            await using var stream = await _blobContainer.GetAsync(dataSource.BlobName);

            // Extract text, chunk it, and save to DocumentChunks table
            var chunks = await _processingManager.ProcessDocumentAsync(
                stream,
                dataSource.ContentType,
                dataSource.Id,
                dataSource.WorkspaceId);

            // Generate embeddings and store in vector store
            var embeddingGenerator = await _embeddingClientResolver
                .ResolveAsync(dataSource.WorkspaceId);

            // Texts keep the chunk order, so text i, embedding i and chunk i all refer to the same
            // chunk in the store loop below.
            var texts = chunks.Select(c => c.Content).ToList();

            // Generate embeddings in batches of 50
            var embeddings = new List<Microsoft.Extensions.AI.Embedding<float>>();
            // Example: 120 chunks give batches starting at 0, 50 and 100 of sizes 50, 50 and 20,
            // and the last log reads batch 3, 100-119 of 120; with zero chunks no batch runs and
            // nothing is stored.
            const int batchSize = 50;

            for (int i = 0; i < texts.Count; i += batchSize)
            {
                var batch = texts.Skip(i).Take(batchSize).ToList();
                var batchEmbeddings = await embeddingGenerator.GenerateAsync(batch);
                embeddings.AddRange(batchEmbeddings);

                Logger.LogInformation(
                    "Generated embeddings for batch {BatchNumber} ({StartIndex}-{EndIndex} of {TotalChunks} chunks)",
                    (i / batchSize) + 1, i, Math.Min(i + batchSize, texts.Count) - 1, texts.Count);
            }


            // Store each chunk's embedding in vector store
            for (int i = 0; i < chunks.Count; i++)
            {
                // The id joins the data source id and chunk index with an underscore, so chunk 3
                // gets "<dataSourceId>_3" and re-indexing produces the same ids after the earlier
                // delete.
                var externalId = $"{chunks[i].DataSourceId}_{chunks[i].ChunkIndex}";
                // Relies on the generator returning one embedding per input text, in input order,
                // so that embeddings[i] belongs to chunks[i].
                var embeddingVector = embeddings[i].Vector.ToArray();

                await vectorStore.StoreAsync(
                    workspaceId: dataSource.WorkspaceId,
                    externalId: externalId,
                    embedding: embeddingVector,
                    metadata: new Dictionary<string, object>
                    {
                        ["chunk_id"] = chunks[i].Id.ToString(),
                        ["content"] = chunks[i].Content,
                        ["data_source_id"] = chunks[i].DataSourceId.ToString(),
                        ["chunk_index"] = chunks[i].ChunkIndex,
                        ["file_name"] = dataSource.FileName,
                    });
            }

            // Mark as processed
            dataSource.IsProcessed = true;
            // Set only after every chunk has been stored, so a failure partway leaves IsProcessed
            // unchanged.
            dataSource.ProcessedTime = _clock.Now;
            await _dataSourceRepository.UpdateAsync(dataSource);

            Logger.LogInformation(
                "Successfully indexed document {DataSourceId}: {ChunkCount} chunks created and embedded",
                args.DataSourceId, chunks.Count);
        }
        catch (Exception ex)
        {
            // Log error with full context
            Logger.LogError(ex,
                "Failed to index document {DataSourceId} in workspace {WorkspaceId}",
                args.DataSourceId, dataSource.WorkspaceId);

            // Convert exception to ErrorInfo for user-friendly message
            var errorInfo = _exceptionToErrorInfoConverter.Convert(ex, options =>
            {
                options.SendExceptionsDetailsToClients = true; // Include exception details
                options.SendStackTraceToClients = false; // Don't include stack trace for user-friendly error
            });

            // Store the converted error in the entity
            dataSource.LastError = TruncateErrorMessage(GetBestErrorMessage(ex, errorInfo.Message));
            dataSource.LastErrorTime = _clock.Now;
            // The record is updated before the rethrow; the bare throw keeps the original
            // exception and stack trace for the job runner.
            await _dataSourceRepository.UpdateAsync(dataSource);

            // Re-throw to mark the job as failed
            throw;
        }
    }

    /// <summary>
    /// Gets the most useful error description for persistence.
    /// Prefers the root cause message over generic aggregate wrapper text.
    /// </summary>
    protected virtual string GetBestErrorMessage(Exception exception, string convertedMessage)
    {
        // The converted message is used unless it is blank or equal to the default
        // AggregateException text, which says nothing about the cause.
        if (!string.IsNullOrWhiteSpace(convertedMessage) 
            && !string.Equals(convertedMessage, "One or more errors occurred.", StringComparison.Ordinal))
        {
            return convertedMessage;
        }

        var current = exception;
        // Unwraps only aggregates holding exactly one inner exception. For example,
        // AggregateException(AggregateException(IOException("disk full"))) ends at the
        // IOException, while an aggregate with two inner exceptions stops here.
        while (current is AggregateException { InnerExceptions.Count: 1 } aggregateException)
        {
            current = aggregateException.InnerExceptions[0];
        }

        // Then follows the InnerException chain while the message is blank or generic, stopping at
        // the first useful message or at the innermost exception.
        while (current.InnerException is not null
            && (string.IsNullOrWhiteSpace(current.Message)
                || string.Equals(current.Message, "One or more errors occurred.", StringComparison.Ordinal)))
        {
            current = current.InnerException;
        }

        // May still be blank or generic if no exception in the chain had a better message.
        return current.Message;
    }

    /// <summary>
    /// Truncates an error message to a maximum length suitable for database storage.
    /// </summary>
    protected virtual string TruncateErrorMessage(string errorMessage)
    {
        // Null, empty and whitespace-only messages are returned unchanged.
        if (string.IsNullOrWhiteSpace(errorMessage))
        {
            return errorMessage;
        }

        // Limit to 2000 characters to prevent oversized database values
        const int maxLength = 2000;
        // A 2500-character message keeps its first 2000 characters, and one of 2000 or fewer is
        // returned as is.
        return errorMessage.Length <= maxLength 
            ? errorMessage 
            : errorMessage[..maxLength];
    }
}

/// <summary>
/// Carries only the data source id; the workspace, blob name and content type are read from the
/// stored record when the job runs.
/// </summary>
public class IndexDocumentJobArgs
{
    public Guid DataSourceId { get; set; }
}
