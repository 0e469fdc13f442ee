/*
 * Records an application's supported AI, embedder and vector store providers, then synchronises
 * its system workspaces, all in one unit of work. The provider lists are updated first, even when
 * no workspaces are supplied. A null or empty workspace list only logs and returns, so existing
 * system workspaces are left untouched instead of being deleted as missing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Ixtetor.AIManagement.ApplicationWorkspaceProviders;
using Ixtetor.Vcp.DependencyInjection;
using Ixtetor.Vcp.Uow;

namespace Ixtetor.AIManagement.Workspaces;

public class WorkspaceSaver : IWorkspaceSaver, ITransientDependency
{
    public ApplicationWorkspaceManager ApplicationWorkspaceManager { get; }
    protected ApplicationAIProviderManager ApplicationAIProviderManager { get; }
    protected ILogger<WorkspaceSaver> Logger { get; }

    public WorkspaceSaver(
        ApplicationWorkspaceManager applicationWorkspaceManager, 
        ApplicationAIProviderManager applicationAIProviderManager, 
        ILogger<WorkspaceSaver> logger)
    {
        ApplicationWorkspaceManager = applicationWorkspaceManager;

        ApplicationAIProviderManager = applicationAIProviderManager;
        Logger = logger;
    }

    /// <summary>
    /// The true argument makes the unit of work transactional, so a failure while synchronising
    /// workspaces also rolls back the provider update.
    /// </summary>
    [UnitOfWork(true)]
    public virtual async Task SaveAsync(
        string applicationName, 
        IEnumerable<string> supportedProviders,
        IEnumerable<WorkspaceItemInfo>? workspaces,
        IEnumerable<string>? supportedEmbedderProviders = null,
        IEnumerable<string>? supportedVectorStoreProviders = null)
    {
        // The optional embedder and vector store lists stay null when not given; they are not
        // turned into empty arrays.
        await ApplicationAIProviderManager.UpdateProvidersAsync(
            applicationName, 
            supportedProviders.ToArray(),
            supportedEmbedderProviders?.ToArray(),
            supportedVectorStoreProviders?.ToArray());

        if (workspaces == null || !workspaces.Any())
        {
            Logger.LogInformation(
                "No workspaces to save for application {ApplicationName}",
                applicationName);
            
            return;
        }
        
        await ApplicationWorkspaceManager.UpdateWorkspacesAsync(applicationName, workspaces);
    }
}
