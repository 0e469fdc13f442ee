using System.Collections.Generic;

namespace Ixtetor.AIManagement.Rag;

/// <summary>
/// Represents the result of a RAG context retrieval operation.
/// </summary>
public class RagContextResult
{
    /// <summary>
    /// Whether relevant context was found.
    /// </summary>
    public bool HasContext { get; set; }

    /// <summary>
    /// The textual context to provide to the LLM.
    /// </summary>
    public string Context { get; set; } = string.Empty;

    /// <summary>
    /// Individual source chunks that contributed to the context.
    /// </summary>
    public List<RagSourceChunk> Sources { get; set; } = [];
}
