/*
 * Picks and builds the vector store implementation for a workspace. The workspace's
 * VectorStoreProvider string is matched against the Provider of each registered
 * IVectorStoreFactory, and the first match creates a store from the workspace ID and its
 * VectorStoreSettings. The Guid overload loads the workspace first, then follows the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtetor.AIManagement.Workspaces;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Domain.Services;
using Microsoft.Extensions.Logging;

namespace Ixtetor.AIManagement.VectorStores
{
    public class VectorStoreResolver : DomainService
    {
        private readonly IEnumerable<IVectorStoreFactory> _factories;
        private readonly IWorkspaceRepository _workspaceRepository;

        public VectorStoreResolver(
            IEnumerable<IVectorStoreFactory> factories,
            IWorkspaceRepository workspaceRepository)
        {
            _factories = factories;
            _workspaceRepository = workspaceRepository;
        }

        public virtual async Task<IVectorStore> ResolveAsync(Guid workspaceId)
        {
            // No null check follows; the repository's GetAsync decides the outcome for an unknown
            // ID.
            var workspace = await _workspaceRepository.GetAsync(workspaceId).ConfigureAwait(false);
            return await ResolveAsync(workspace).ConfigureAwait(false);
        }

        public virtual async Task<IVectorStore> ResolveAsync(Workspace workspace)
        {
            // A null, empty or whitespace provider gets its own error code before any factory
            // lookup.
            if (workspace.VectorStoreProvider.IsNullOrWhiteSpace())
            {
                throw new BusinessException("AIManagement:VectorStoreProviderNotConfigured")
                    .WithData("WorkspaceId", workspace.Id)
                    .WithData("WorkspaceName", workspace.Name);
            }

            // String == is ordinal and case-sensitive, so "Pgvector" does not match "pgvector".
            // When several factories report the same provider, the first one enumerated wins.
            var factory = _factories.FirstOrDefault(f => f.Provider == workspace.VectorStoreProvider);
            if (factory == null)
            {
                throw new BusinessException("AIManagement:VectorStoreProviderNotFound")
                    .WithData("Provider", workspace.VectorStoreProvider)
                    .WithData("WorkspaceId", workspace.Id);
            }
            // A new store is requested from the factory on every call; nothing is cached here.
            return await factory.CreateAsync(workspace.Id, workspace.VectorStoreSettings).ConfigureAwait(false);
        }
    }
}
