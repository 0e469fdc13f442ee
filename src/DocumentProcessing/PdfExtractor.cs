/*
 * Accepts only application/pdf, opens the stream with PdfPig and returns each page's text in page
 * order, with a line break after every page.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UglyToad.PdfPig;
using Ixtetor.Vcp.DependencyInjection;

namespace Ixtetor.AIManagement.DocumentProcessing;

[ExposeServices(typeof(IDocumentTextExtractor))]
public class PdfExtractor : IDocumentTextExtractor, ITransientDependency
{
    public bool CanHandle(string contentType)
    {
        return contentType == "application/pdf";
    }

    /// <summary>
    /// Works synchronously and wraps the result in a completed task; the cancellation token is
    /// never consulted.
    /// </summary>
    public Task<string> ExtractTextAsync(Stream stream, string contentType, CancellationToken cancellationToken = default)
    {
        using var document = PdfDocument.Open(stream);
        
        var sb = new StringBuilder();
        foreach (var page in document.GetPages())
        {
            sb.AppendLine(page.Text);
        }
        
        return Task.FromResult(sb.ToString());
    }
}
