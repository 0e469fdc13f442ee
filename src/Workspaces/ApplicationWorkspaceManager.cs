using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Ixtetor.AIManagement.Factory;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Caching;
using Ixtetor.Vcp.Domain.Services;

namespace Ixtetor.AIManagement.Workspaces;

/// <summary>
/// Creates and renames workspaces under a unique name and syncs the system workspaces that each
/// application declares.
/// </summary>
public class ApplicationWorkspaceManager : DomainService
{
    protected IWorkspaceRepository WorkspaceRepository { get; }
    protected IApplicationInfoAccessor ApplicationInfoAccessor { get; }

    public ApplicationWorkspaceManager(
        IWorkspaceRepository workspaceRepository, 
        IApplicationInfoAccessor applicationInfoAccessor)
    {
        WorkspaceRepository = workspaceRepository;
        ApplicationInfoAccessor = applicationInfoAccessor;
    }

    public virtual async Task<Workspace> CreateAsync(
        string name,
        string provider,
        string modelName)
    {
        // Provider and model are required here, although the entity allows null; system workspaces
        // are created without them.
        if (provider.IsNullOrEmpty())
        {
            throw new BusinessException("AIManagement:WorkspaceProviderIsRequired");
        }

        if (modelName.IsNullOrEmpty())
        {
            throw new BusinessException("AIManagement:WorkspaceModelNameIsRequired");
        }

        // Name uniqueness is checked before anything is built, so a taken name never yields a
        // workspace object.
        var existingWorkspace = await WorkspaceRepository.FindByNameAsync(name);
        if (existingWorkspace != null)
        {
            throw new BusinessException("AIManagement:WorkspaceNameAlreadyExists")
                .WithData("Name", name);
        }

        // The workspace is not inserted here; the caller persists it. A null application name is
        // stored as an empty string.
        return new Workspace(
            name: name,
            provider: provider,
            modelName: modelName)
        {
            ApplicationName = ApplicationInfoAccessor.ApplicationName ?? string.Empty
        };
    }

    public virtual async Task SetNameAsync(Workspace workspace, string newName)
    {
        // An unchanged name is a no-op, which also keeps the uniqueness check from finding this
        // workspace itself.
        if (workspace.Name == newName)
        {
            return;
        }

        var existingWorkspace = await WorkspaceRepository.FindByNameAsync(newName);
        if (existingWorkspace != null)
        {
            throw new BusinessException("AIManagement:WorkspaceNameAlreadyExists")
                .WithData("Name", newName);
        }

        // The change event carries only the new name, so the configuration cached under the old
        // one is evicted here.
        await LazyServiceProvider.GetRequiredService<IDistributedCache<ChatClientCreationConfiguration>>()
            .RemoveAsync(WorkspaceConfigurationCacheKeyGenerator.Create(ApplicationInfoAccessor.ApplicationName, workspace.Name));

        // SetName still rejects blank names and names containing spaces.
        workspace.SetName(newName);
    }


    /// <summary>
    /// Syncs one application's system workspaces with the given list. System workspaces missing
    /// from it are deleted, new names are inserted and matches are saved again. Non-system
    /// workspaces are never queried, so never deleted. The list is enumerated several times, so
    /// pass a materialized collection.
    /// </summary>
    public virtual async Task UpdateWorkspacesAsync(
        string applicationName,
        IEnumerable<WorkspaceItemInfo> workspaces)
    {
        var existingWorkspaces = await WorkspaceRepository.GetListAsync(x => x.ApplicationName == applicationName && x.IsSystem == true);
        var workspacesToDelete = existingWorkspaces
            .Where(x => workspaces.All(a => a.Name != x.Name))
            .ToList();

        if (workspacesToDelete.Count > 0)
        {
            await WorkspaceRepository.DeleteManyAsync(workspacesToDelete);
        }

        foreach (var workspace in workspaces)
        {
            // Matching is by exact, case-sensitive name.
            var existing = existingWorkspaces.FirstOrDefault(x => x.Name == workspace.Name);

            if (existing is null)
            {
                await InsertNewAsync(applicationName, workspace);
            }
            else
            {
                await UpdateExistingAsync(applicationName, existing);
            }
        }
    }

    protected virtual async Task InsertNewAsync(
        string applicationName,
        WorkspaceItemInfo workspace)
    {
        // System workspaces start with no provider or model. IsActive is forced true here,
        // overriding the constructor's inactive default for system workspaces.
        var systemWorkspace = new Workspace(
            name: workspace.Name,
            isSystem: true
        )
        {
            IsActive = true,
            ApplicationName = applicationName
        };

        await WorkspaceRepository.InsertAsync(systemWorkspace);
    }

    protected virtual async Task UpdateExistingAsync(
        string applicationName,
        Workspace existingWorkspace)
    {
        existingWorkspace.ApplicationName = applicationName;
        existingWorkspace.IsSystem = true;

        await WorkspaceRepository.UpdateAsync(existingWorkspace);
    }

    /// <summary>
    /// Adds an MCP server to a workspace.
    /// </summary>
    /// <param name="workspace">The workspace to add the MCP server to.</param>
    /// <param name="mcpServerId">The ID of the MCP server to add.</param>
    /// <param name="isEnabled">Whether the MCP server should be enabled.</param>
    /// <returns>The created workspace-MCP server relationship.</returns>
    /// <exception cref="BusinessException">Thrown when the MCP server is already connected to the workspace.</exception>
    public virtual WorkspaceMcpServer AddMcpServerConnection(Workspace workspace, Guid mcpServerId, bool isEnabled = true)
    {
        Check.NotNull(workspace, nameof(workspace));
        
        return workspace.AddMcpServerConnection(mcpServerId, isEnabled);
    }

    /// <summary>
    /// Removes an MCP server from a workspace.
    /// </summary>
    /// <param name="workspace">The workspace to remove the MCP server from.</param>
    /// <param name="mcpServerId">The ID of the MCP server to remove.</param>
    /// <exception cref="BusinessException">Thrown when the MCP server is not connected to the workspace.</exception>
    public virtual void RemoveMcpServerConnection(Workspace workspace, Guid mcpServerId)
    {
        Check.NotNull(workspace, nameof(workspace));
        
        workspace.RemoveMcpServerConnection(mcpServerId);
    }
}
