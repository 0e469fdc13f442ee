/*
 * Models an uploaded file that belongs to a workspace. It records the file name, blob name,
 * content type and size, an optional description, and processing state that can change: the
 * processed flag and time, and the last error and its time. File name, blob name and content type
 * must be non-blank when the entity is created. New instances start unprocessed.
 */
using System;
using System.Reflection;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Domain.Entities;
using Ixtetor.Vcp.Domain.Entities.Auditing;

namespace Ixtetor.AIManagement.WorkspaceDataSources;

[Obfuscation(Exclude = true, Feature = "renaming,controlflow,stringencryption")]
public class WorkspaceDataSource : AuditedAggregateRoot<Guid>
{
    public Guid WorkspaceId { get; protected set; }

    public string FileName { get; protected set; }

    public string BlobName { get; protected set; }

    public string ContentType { get; protected set; }

    public long FileSize { get; protected set; }

    public bool IsProcessed { get; set; }

    public DateTime? ProcessedTime { get; set; }

    public string? Description { get; set; }

    public string? LastError { get; set; }

    public DateTime? LastErrorTime { get; set; }

    internal WorkspaceDataSource(
        Guid id,
        Guid workspaceId,
        string fileName,
        string blobName,
        string contentType,
        long fileSize)
        : base(id)
    {
        WorkspaceId = workspaceId;
        // Going through SetFileName means construction and any later rename use the same non-blank
        // check.
        SetFileName(fileName);
        BlobName = Check.NotNullOrWhiteSpace(blobName, nameof(blobName));
        ContentType = Check.NotNullOrWhiteSpace(contentType, nameof(contentType));
        FileSize = fileSize;
        IsProcessed = false;
    }

    protected WorkspaceDataSource()
    {
    }

    internal void SetFileName(string fileName)
    {
        Check.NotNullOrWhiteSpace(fileName, nameof(fileName));
        FileName = fileName;
    }
}
