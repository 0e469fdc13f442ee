using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.Rag;

/// <summary>
/// Retrieves relevant context from a workspace's knowledge base (vector + data sources)
/// for use by prompts — e.g. Retrieval-Augmented Generation.
/// </summary>
public interface IRagService
{
    /// <summary>
    /// Searches the workspace knowledge base for content relevant to <paramref name="query"/>
    /// and returns the result with the assembled context.
    /// </summary>
    Task<RagContextResult> GetContextAsync(
        Guid workspaceId,
        string query,
        int topK = 5,
        CancellationToken cancellationToken = default);
}
