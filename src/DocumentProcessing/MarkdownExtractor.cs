using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Markdig;
using Ixtetor.Vcp.DependencyInjection;

namespace Ixtetor.AIManagement.DocumentProcessing;

[ExposeServices(typeof(IDocumentTextExtractor))]
public class MarkdownExtractor : IDocumentTextExtractor, ITransientDependency
{
    /// <summary>
    /// Matching is exact and case-sensitive, so a value with parameters such as "text/markdown;
    /// charset=utf-8" is not accepted.
    /// </summary>
    public bool CanHandle(string contentType)
    {
        return contentType == "text/markdown" || contentType == "text/x-markdown";
    }

    public async Task<string> ExtractTextAsync(Stream stream, string contentType, CancellationToken cancellationToken = default)
    {
        // leaveOpen keeps the caller's stream usable after the reader is disposed.
        using var reader = new StreamReader(stream, leaveOpen: true);
        var markdown = await reader.ReadToEndAsync(cancellationToken);

        // Convert Markdown to HTML then strip HTML tags
        var pipeline = new MarkdownPipelineBuilder().Build();
        var html = Markdown.ToHtml(markdown, pipeline);

        // A non-greedy tag strip; HTML entities such as &amp; are then decoded back to text.
        return System.Net.WebUtility.HtmlDecode(
            System.Text.RegularExpressions.Regex.Replace(html, "<.*?>", String.Empty));
    }
}
