namespace Ixtetor.AIManagement.Rag;

/// <summary>
/// Represents a single retrieved source chunk from RAG document search.
/// </summary>
public class RagSourceChunk
{
    /// <summary>
    /// The text content of the chunk.
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// Cosine similarity score from vector search (0.0 to 1.0).
    /// </summary>
    public float SimilarityScore { get; set; }

    /// <summary>
    /// The data source ID (document) this chunk belongs to.
    /// </summary>
    public string DataSourceId { get; set; } = string.Empty;

    /// <summary>
    /// The original file name of the source document, if available.
    /// </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// The index of this chunk within the document.
    /// </summary>
    public int ChunkIndex { get; set; }
}
