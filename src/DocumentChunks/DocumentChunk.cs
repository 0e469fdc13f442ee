/*
 * Holds one piece of extracted document text as an audited aggregate with a Guid key, tagged with
 * its workspace, data source and position; code outside the assembly cannot create one, since the
 * only public-facing constructor is protected.
 */
using System;
using System.Reflection;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Domain.Entities.Auditing;

namespace Ixtetor.AIManagement.DocumentChunks;

[Obfuscation(Exclude = true, Feature = "renaming,controlflow,stringencryption")]
public class DocumentChunk : AuditedAggregateRoot<Guid>
{
    public Guid WorkspaceId { get; protected set; }

    public Guid DataSourceId { get; protected set; }

    public string Content { get; protected set; } = null!;

    /// <summary>
    /// Zero-based order of this piece among the pieces cut from one data source, counted up by
    /// DocumentProcessingManager.ChunkText.
    /// </summary>
    public int ChunkIndex { get; protected set; }

    protected DocumentChunk()
    {
        // Needed for ORM
    }

    internal DocumentChunk(
        Guid id,
        Guid workspaceId,
        Guid dataSourceId,
        string content,
        int chunkIndex
    ) : base(id)
    {
        WorkspaceId = workspaceId;
        DataSourceId = dataSourceId;
        Content = Check.NotNullOrWhiteSpace(content, nameof(content));
        ChunkIndex = chunkIndex;
    }
}
