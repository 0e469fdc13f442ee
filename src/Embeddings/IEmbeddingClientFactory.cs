using System.Threading.Tasks;
using Microsoft.Extensions.AI;

namespace Ixtetor.AIManagement.Embeddings;

/// <summary>
/// Builds embedding clients of one provider, the name a workspace's EmbedderProvider matches.
/// </summary>
public interface IEmbeddingClientFactory
{
    string Provider { get; }

    Task<IEmbeddingGenerator<string, Embedding<float>>> CreateAsync(EmbeddingClientCreationConfiguration configuration);
}
