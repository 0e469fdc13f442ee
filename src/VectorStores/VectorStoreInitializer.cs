using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Ixtetor.AIManagement.Workspaces;
using Ixtetor.Vcp.Domain.Services;

namespace Ixtetor.AIManagement.VectorStores;

/// <summary>
/// Initializes vector store infrastructure for a workspace based on its configured provider.
/// </summary>
public class VectorStoreInitializer : DomainService
{
    private readonly VectorStoreResolver _vectorStoreResolver;
    private readonly ILogger<VectorStoreInitializer> _logger;

    public VectorStoreInitializer(
        VectorStoreResolver vectorStoreResolver,
        ILogger<VectorStoreInitializer> logger)
    {
        _vectorStoreResolver = vectorStoreResolver;
        _logger = logger;
    }

    /// <summary>
    /// Ensures that the vector store infrastructure for the given workspace exists.
    /// </summary>
    /// <param name="workspace">The workspace entity to initialize the vector store for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public virtual async Task InitializeForWorkspaceAsync(
        Workspace workspace,
        CancellationToken cancellationToken = default)
    {
        // Null, empty or whitespace provider means the workspace has no vector store; this is a
        // normal skip, not an error.
        if (string.IsNullOrWhiteSpace(workspace.VectorStoreProvider))
        {
            _logger.LogDebug(
                "Workspace {WorkspaceId} does not have a vector store provider configured, skipping initialization",
                workspace.Id);
            return;
        }

        _logger.LogInformation(
            "Initializing vector store for workspace {WorkspaceId} with provider {Provider}",
            workspace.Id, workspace.VectorStoreProvider);

        try
        {
            var vectorStore = await _vectorStoreResolver.ResolveAsync(workspace);
            await vectorStore.InitializeAsync(cancellationToken);

            _logger.LogInformation(
                "Successfully initialized vector store for workspace {WorkspaceId}",
                workspace.Id);
        }
        catch (Exception ex)
        {
            // Logged with the workspace id, then rethrown with its original stack, so callers
            // still see the failure.
            _logger.LogError(ex,
                "Failed to initialize vector store for workspace {WorkspaceId}",
                workspace.Id);
            throw;
        }
    }
}
