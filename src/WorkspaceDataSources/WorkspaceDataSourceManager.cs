/*
 * Creates and deletes workspace data source records together with the data stored for them.
 * Creation validates the strings, assigns a generated id and inserts the entity; it does not touch
 * the blob or extract any text. Deletion runs in a fixed order. It first removes vector embeddings
 * through the workspace's resolved vector store when the source was processed. Then it removes the
 * document chunks, then the blob, and finally the entity.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Ixtetor.AIManagement.DocumentChunks;
using Ixtetor.AIManagement.VectorStores;
using Ixtetor.Vcp;
using Ixtetor.Vcp.BlobStoring;
using Ixtetor.Vcp.Domain.Services;

namespace Ixtetor.AIManagement.WorkspaceDataSources;

/// <summary>
/// Manages workspace data sources (uploaded files for RAG).
/// Handles vector embedding cleanup via <see cref="VectorStoreResolver"/> when deleting data sources.
/// </summary>
public class WorkspaceDataSourceManager : DomainService
{
    protected IWorkspaceDataSourceRepository WorkspaceDataSourceRepository { get; }
    protected IDocumentChunkRepository DocumentChunkRepository { get; }
    protected IBlobContainer<WorkspaceDataSourceBlobContainer> BlobContainer { get; }
    protected VectorStoreResolver VectorStoreResolver { get; }

    public WorkspaceDataSourceManager(
        IWorkspaceDataSourceRepository workspaceDataSourceRepository,
        IDocumentChunkRepository documentChunkRepository,
        IBlobContainer<WorkspaceDataSourceBlobContainer> blobContainer,
        VectorStoreResolver vectorStoreResolver)
    {
        WorkspaceDataSourceRepository = workspaceDataSourceRepository;
        DocumentChunkRepository = documentChunkRepository;
        BlobContainer = blobContainer;
        VectorStoreResolver = vectorStoreResolver;
    }

    /// <summary>
    /// Creates a new workspace data source without extracting text.
    /// </summary>
    public virtual async Task<WorkspaceDataSource> CreateAsync(
        Guid workspaceId,
        string fileName,
        string blobName,
        string contentType,
        long fileSize)
    {
        // These checks repeat the ones in the entity constructor, but they fail before a Guid is
        // generated.
        Check.NotNullOrWhiteSpace(fileName, nameof(fileName));
        Check.NotNullOrWhiteSpace(blobName, nameof(blobName));
        Check.NotNullOrWhiteSpace(contentType, nameof(contentType));

        var dataSource = new WorkspaceDataSource(
            GuidGenerator.Create(),
            workspaceId,
            fileName,
            blobName,
            contentType,
            fileSize);

        return await WorkspaceDataSourceRepository.InsertAsync(dataSource);
    }

    public virtual async Task DeleteAsync(WorkspaceDataSource dataSource)
    {
        // The IsProcessed flag alone decides whether vector cleanup is attempted; an unprocessed
        // source goes straight to chunk, blob and entity deletion.
        Check.NotNull(dataSource, nameof(dataSource));

        // Delete vector embeddings for this data source via the workspace's vector store provider
        if (dataSource.IsProcessed)
        {
            // Only the two business errors about the provider configuration are caught, so a
            // workspace without a usable vector store can still delete its files. Any other
            // failure propagates, and the chunk, blob and entity deletions below then do not run.
            try
            {
                var vectorStore = await VectorStoreResolver.ResolveAsync(dataSource.WorkspaceId);
                var deletedVectorCount = await vectorStore.DeleteAllByDataSourceAsync(
                    dataSource.WorkspaceId, dataSource.Id);

                // The count is whatever the store's delete call reports; it is only logged.
                Logger.LogInformation(
                    "Deleted {Count} vector embeddings for DataSource {DataSourceId}",
                    deletedVectorCount, dataSource.Id);
            }
            catch (BusinessException ex) when (ex.Code == "AIManagement:VectorStoreProviderNotConfigured"
                                               || ex.Code == "AIManagement:VectorStoreProviderNotFound")
            {
                // A warning is logged instead of an error, and deletion goes on with chunks, blob
                // and entity.
                Logger.LogWarning(
                    "Skipping vector embedding cleanup for DataSource {DataSourceId}: {Message}",
                    dataSource.Id, ex.Message);
            }
        }

        // Delete document chunks for this data source
        await DocumentChunkRepository.DeleteByDataSourceIdAsync(dataSource.Id);

        // Delete blob
        await BlobContainer.DeleteAsync(dataSource.BlobName);

        // Delete entity
        await WorkspaceDataSourceRepository.DeleteAsync(dataSource);
    }

}
