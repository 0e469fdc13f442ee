/*
 * Builds an embedding generator for a workspace. The Guid overload loads the workspace and defers
 * to the Workspace overload. That overload requires a configured provider name and picks the first
 * injected factory whose Provider equals it. It then passes the workspace's model name, API key
 * and base URL to that factory's CreateAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using Ixtetor.AIManagement.Workspaces;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Domain.Services;

namespace Ixtetor.AIManagement.Embeddings;

public class EmbeddingClientResolver : DomainService
{
    private readonly IEnumerable<IEmbeddingClientFactory> _factories;
    private readonly IWorkspaceRepository _workspaceRepository;

    public EmbeddingClientResolver(IEnumerable<IEmbeddingClientFactory> factories, IWorkspaceRepository workspaceRepository)
    {
        _factories = factories;
        _workspaceRepository = workspaceRepository;
    }

    public virtual async Task<IEmbeddingGenerator<string, Embedding<float>>> ResolveAsync(Guid workspaceId)
    {
        var workspace = await _workspaceRepository.GetAsync(workspaceId);
        return await ResolveAsync(workspace);
    }

    public virtual async Task<IEmbeddingGenerator<string, Embedding<float>>> ResolveAsync(Workspace workspace)
    {
        // A null, empty or whitespace provider is rejected before any factory is searched, under
        // an error code distinct from the no-match case below.
        if (workspace.EmbedderProvider.IsNullOrWhiteSpace())
        {
            throw new BusinessException("AIManagement:EmbedderProviderNotConfigured")
                .WithData("WorkspaceId", workspace.Id)
                .WithData("WorkspaceName", workspace.Name);
        }

        // The == comparison is ordinal and case-sensitive, so a provider stored with different
        // casing finds no factory.
        var factory = _factories.FirstOrDefault(f => f.Provider == workspace.EmbedderProvider);
        if (factory == null)
        {
            throw new BusinessException("AIManagement:EmbedderProviderNotFound")
                .WithData("Provider", workspace.EmbedderProvider)
                .WithData("WorkspaceId", workspace.Id);
        }

        var config = new EmbeddingClientCreationConfiguration
        {
            ModelName = workspace.EmbedderModelName,
            ApiKey = workspace.EmbedderApiKey,
            ApiBaseUrl = workspace.EmbedderApiBaseUrl,
        };

        return await factory.CreateAsync(config);
    }
}
