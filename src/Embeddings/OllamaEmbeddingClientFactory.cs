using System;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;
using Microsoft.Extensions.AI;
using OllamaSharp;

namespace Ixtetor.AIManagement.Embeddings;

/// <summary>
/// Embeddings from an Ollama server at the configuration's base URL, with its model.
/// </summary>
[ExposeServices(typeof(IEmbeddingClientFactory))]
public class OllamaEmbeddingClientFactory : IEmbeddingClientFactory, ITransientDependency
{
    public string Provider => "Ollama";

    public Task<IEmbeddingGenerator<string, Embedding<float>>> CreateAsync(EmbeddingClientCreationConfiguration configuration)
    {
        return Task.FromResult<IEmbeddingGenerator<string, Embedding<float>>>(
            new OllamaApiClient(new Uri(configuration.ApiBaseUrl!), configuration.ModelName!));
    }
}
