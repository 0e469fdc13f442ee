using System.Collections.Generic;
using Ixtetor.Vcp.DependencyInjection;

namespace Ixtetor.AIManagement.Rag;

/// <summary>
/// Scoped service that collects RAG source chunks during AI chat execution.
/// </summary>
[Dependency(ReplaceServices = true)]
[ExposeServices(typeof(IRagSourceCollector))]
public class RagSourceCollector : IRagSourceCollector, IScopedDependency
{
    /// <summary>
    /// There is one list per DI scope, so sources from every search in the same scope build up
    /// until Clear is called. Duplicates are kept.
    /// </summary>
    private readonly List<RagSourceChunk> _sources = [];

    public IReadOnlyList<RagSourceChunk> Sources => _sources;

    public virtual void AddSources(IEnumerable<RagSourceChunk> sources)
    {
        _sources.AddRange(sources);
    }

    public virtual void Clear()
    {
        _sources.Clear();
    }
}
