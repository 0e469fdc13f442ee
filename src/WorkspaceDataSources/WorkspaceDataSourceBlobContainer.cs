/*
 * Marker type that binds typed blob access to the workspace-data-sources container.
 */
using Ixtetor.Vcp.BlobStoring;

namespace Ixtetor.AIManagement.WorkspaceDataSources;

[BlobContainerName("workspace-data-sources")]
public class WorkspaceDataSourceBlobContainer
{
}
