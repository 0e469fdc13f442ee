/*
 * Turns a document stream into stored text chunks. ProcessDocumentAsync picks the first injected
 * extractor that accepts the content type, reads the whole text and passes it to ChunkText. It
 * then inserts each resulting DocumentChunk through the repository and returns the list. ChunkText
 * packs paragraphs into pieces of about 1000 characters, carrying up to 200 characters over
 * between pieces. Any paragraph over 1000 characters goes to SplitLargeParagraph, which cuts it on
 * line breaks with a 50-character carry-over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Ixtetor.AIManagement.DocumentChunks;
using Ixtetor.Vcp.Domain.Services;
using Ixtetor.Vcp.Guids;

namespace Ixtetor.AIManagement.DocumentProcessing;

public class DocumentProcessingManager : DomainService
{
    private readonly IEnumerable<IDocumentTextExtractor> _extractors;
    private readonly IDocumentChunkRepository _chunkRepository;
    private readonly IGuidGenerator _guidGenerator;
    private readonly ILogger<DocumentProcessingManager> _logger;

    public DocumentProcessingManager(
        IEnumerable<IDocumentTextExtractor> extractors,
        IDocumentChunkRepository chunkRepository,
        IGuidGenerator guidGenerator,
        ILogger<DocumentProcessingManager> logger)
    {
        _extractors = extractors;
        _chunkRepository = chunkRepository;
        _guidGenerator = guidGenerator;
        _logger = logger;
    }

    public virtual async Task<List<DocumentChunk>> ProcessDocumentAsync(
        Stream stream,
        string contentType,
        Guid dataSourceId,
        Guid workspaceId,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Processing document with content type: {ContentType}. Available extractors: {ExtractorCount}", 
            contentType, _extractors.Count());
        
        foreach (var ext in _extractors)
        {
            _logger.LogInformation("Extractor {ExtractorType} can handle {ContentType}: {CanHandle}",
                ext.GetType().Name, contentType, ext.CanHandle(contentType));
        }
        
        // Selection is by order: when several extractors accept the same content type, the first
        // in the injected sequence wins. When none accepts it, UnsupportedContentTypeException is
        // thrown before the stream is read.
        var extractor = _extractors.FirstOrDefault(e => e.CanHandle(contentType));
        if (extractor == null)
        {
            throw new UnsupportedContentTypeException(contentType);
        }

        var text = await extractor.ExtractTextAsync(stream, contentType, cancellationToken);

        // Text that is empty or made only of separators yields no chunks, so nothing is inserted
        // and an empty list comes back.
        var chunks = ChunkText(text, dataSourceId, workspaceId);
        
        // All chunking finishes before the first insert, and chunks are inserted one at a time in
        // index order; the cancellation token reaches the extractor and each insert but not the
        // in-memory chunking.
        foreach (var chunk in chunks)
        {
            await _chunkRepository.InsertAsync(chunk, cancellationToken: cancellationToken);
        }

        _logger.LogInformation("Processed document {DataSourceId} into {ChunkCount} chunks", 
            dataSourceId, chunks.Count);

        return chunks;
    }

    /// <summary>
    /// Packs paragraphs greedily into a buffer and emits it once the next paragraph would push it
    /// past 1000 characters. Example: paragraphs of 600, 300 and 400 characters give buffer lengths
    /// 602 and then 904. Since 904 + 400 exceeds 1000, chunk 0 is emitted and the buffer restarts
    /// with its last 200 characters. It then grows to 602, and that remainder becomes chunk 1.
    /// </summary>
    protected virtual List<DocumentChunk> ChunkText(string text, Guid dataSourceId, Guid workspaceId)
    {
        var chunks = new List<DocumentChunk>();
        
        // Split by paragraphs (both \n\n and \r\n\r\n)
        // Also split by literal \n\n that might appear in JSON serialized strings
        var paragraphs = text.Split(
            new[] { "\n\n", "\r\n\r\n", "\\n\\n", "\\r\\n\\r\\n" }, 
            StringSplitOptions.RemoveEmptyEntries);

        _logger.LogDebug("Split text into {ParagraphCount} paragraphs", paragraphs.Length);

        var currentChunk = new System.Text.StringBuilder();
        // One counter serves both branches, so indexes stay consecutive from 0 whatever mix of
        // small and large paragraphs arrives.
        var chunkIndex = 0;

        foreach (var paragraph in paragraphs)
        {
            // If paragraph is larger than chunk size, split it further
            if (paragraph.Length > 1000)
            {
                // Save current chunk if it has content
                if (currentChunk.Length > 0)
                {
                    chunks.Add(new DocumentChunk(
                        _guidGenerator.Create(),
                        workspaceId,
                        dataSourceId,
                        currentChunk.ToString().Trim(),
                        chunkIndex++));
                    
                    // Start new chunk with overlap from end of previous chunk
                    var overlap = GetLastNChars(currentChunk.ToString(), 200);
                    currentChunk.Clear();
                    currentChunk.Append(overlap);
                }

                // Split the large paragraph, after any overlap in the buffer, into chunks of ~1000
                // chars with overlap; the buffer is then empty for the next paragraph
                var largeParagraphChunks = SplitLargeParagraph(currentChunk + paragraph, 1000);
                // After this clear, the next paragraph starts from an empty buffer, with no
                // carry-over from the large paragraph's final piece.
                currentChunk.Clear();
                foreach (var subChunk in largeParagraphChunks)
                {
                    chunks.Add(new DocumentChunk(
                        _guidGenerator.Create(),
                        workspaceId,
                        dataSourceId,
                        subChunk.Trim(),
                        chunkIndex++));
                }
            }
            else
            {
                // If adding paragraph exceeds chunk size, save current chunk
                if (currentChunk.Length + paragraph.Length > 1000 && currentChunk.Length > 0)
                {
                    chunks.Add(new DocumentChunk(
                        _guidGenerator.Create(),
                        workspaceId,
                        dataSourceId,
                        currentChunk.ToString().Trim(),
                        chunkIndex++));
                    
                    // Start new chunk with overlap
                    var overlap = GetLastNChars(currentChunk.ToString(), 200);
                    currentChunk.Clear();
                    currentChunk.Append(overlap);
                }

                // The trailing blank line keeps paragraph breaks inside a chunk and counts toward
                // the 1000 limit on the next check.
                currentChunk.Append(paragraph).Append("\n\n");
            }
        }

        // Add remaining chunk
        var remainingText = currentChunk.ToString().Trim();
        // The last chunk takes the current index without incrementing it; a buffer holding only
        // whitespace adds no chunk.
        if (!remainingText.IsNullOrWhiteSpace())
        {
            chunks.Add(new DocumentChunk(
                _guidGenerator.Create(),
                workspaceId,
                dataSourceId,
                remainingText,
                chunkIndex));
        }

        _logger.LogInformation("Created {ChunkCount} chunks from text (total length: {TextLength} chars)", 
            chunks.Count, text.Length);

        return chunks;
    }

    /// <summary>
    /// Splits on real or escaped single line breaks and packs lines up to chunkSize. Each new piece
    /// starts with the last 50 characters of the previous trimmed piece, but only when that piece
    /// is longer than 50. A line longer than chunkSize is never cut, so a piece can exceed
    /// chunkSize. Example with 1000: lines of 700 and 500 characters give a 700-character piece,
    /// then about 550 characters of overlap plus the second line.
    /// </summary>
    protected virtual List<string> SplitLargeParagraph(string paragraph, int chunkSize)
    {
        var result = new List<string>();
        var lines = paragraph.Split(new[] { "\n", "\\n" }, StringSplitOptions.None);
        var current = new System.Text.StringBuilder();

        foreach (var line in lines)
        {
            // The current.Length > 0 guard stops an empty piece from being emitted when the very
            // first line already exceeds chunkSize.
            if (current.Length + line.Length > chunkSize && current.Length > 0)
            {
                result.Add(current.ToString().Trim());
                current.Clear();
                
                // Add overlap
                var previousPiece = result.Last();
                if (previousPiece.Length > 50)
                {
                    current.Append(previousPiece.Substring(previousPiece.Length - 50));
                }
            }

            current.Append(line).Append("\n");
        }

        if (current.Length > 0)
        {
            result.Add(current.ToString().Trim());
        }

        return result;
    }

    /// <summary>
    /// Returns at most the last n characters; shorter text comes back whole, so 150 characters with
    /// n = 200 returns all 150.
    /// </summary>
    protected virtual string GetLastNChars(string text, int n)
    {
        return text.Length > n ? text.Substring(text.Length - n) : text;
    }
}
