using System.Collections.Generic;

namespace Ixtetor.AIManagement.Rag;

/// <summary>
/// Collects RAG source references so they can be kept with the assistant message.
/// </summary>
public interface IRagSourceCollector
{
    /// <summary>
    /// A read-only view of the sources collected since the last Clear.
    /// </summary>
    IReadOnlyList<RagSourceChunk> Sources { get; }
    void AddSources(IEnumerable<RagSourceChunk> sources);
    void Clear();
}
