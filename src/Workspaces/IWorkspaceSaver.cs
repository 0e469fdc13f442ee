/*
 * Saves the system workspaces an application declares, together with the chat, embedder and vector
 * store provider names it supports. The workspace list and both of the latter provider lists may
 * be null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.Workspaces;

public interface IWorkspaceSaver
{
    Task SaveAsync(
        string applicationName,
        IEnumerable<string> supportedProviders,
        IEnumerable<WorkspaceItemInfo>? workspaces,
        IEnumerable<string>? supportedEmbedderProviders = null,
        IEnumerable<string>? supportedVectorStoreProviders = null);
}
