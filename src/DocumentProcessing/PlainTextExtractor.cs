/*
 * Accepts only text/plain and returns the stream's whole contents as one string, unchanged.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;

namespace Ixtetor.AIManagement.DocumentProcessing;

[ExposeServices(typeof(IDocumentTextExtractor))]
public class PlainTextExtractor : IDocumentTextExtractor, ITransientDependency
{
    public bool CanHandle(string contentType)
    {
        return contentType == "text/plain";
    }

    public async Task<string> ExtractTextAsync(Stream stream, string contentType, CancellationToken cancellationToken = default)
    {
        // leaveOpen keeps the caller's stream usable after the reader is disposed.
        using var reader = new StreamReader(stream, leaveOpen: true);
        return await reader.ReadToEndAsync(cancellationToken);
    }
}
