/*
 * Holds the model, key and base URL that an embedding client factory reads.
 */
namespace Ixtetor.AIManagement.Embeddings;

public class EmbeddingClientCreationConfiguration
{
    public string? ModelName { get; set; }

    public string? ApiKey { get; set; }

    public string? ApiBaseUrl { get; set; }
}
