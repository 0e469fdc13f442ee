using System.Threading;
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.Rag;

/// <summary>
/// A document-search tool for chats: set WorkspaceName (and TopK) before calling SearchAsync.
/// </summary>
public interface IDocumentSearchService
{
    string WorkspaceName { get; set; }

    int TopK { get; set; }

    Task<string> SearchAsync(string query, CancellationToken cancellationToken = default);
}
