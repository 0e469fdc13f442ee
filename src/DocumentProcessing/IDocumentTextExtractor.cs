using System.Threading;
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.DocumentProcessing;

/// <summary>
/// Contract for extracting plain text from a document stream.
/// </summary>
public interface IDocumentTextExtractor
{
    /// <summary>
    /// Determines whether this extractor can handle the given MIME content type.
    /// </summary>
    bool CanHandle(string contentType);

    /// <summary>
    /// Reads the given stream and returns the plain text content.
    /// </summary>
    Task<string> ExtractTextAsync(System.IO.Stream stream, string contentType, CancellationToken cancellationToken = default);
}
