/*
 * Keeps each workspace's vectors in a dictionary of collections keyed by workspace id, which the
 * factory shares, so every store made for the same id sees the same data. Storing writes by
 * external id, searching scores every vector in the collection by cosine similarity and keeps the
 * best topK, and deleting removes the entries whose data_source_id metadata text matches. Every
 * method except InitializeAsync uses the workspaceId it is passed, which shadows the one given at
 * construction. Each call gets or creates its collection, so a workspace that was never
 * initialized works with an empty one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtetor.AIManagement.VectorStores;

/// <summary>
/// Searches by cosine similarity over the vectors of a workspace's collection.
/// </summary>
public class InMemoryVectorStore(
    ConcurrentDictionary<Guid, InMemoryVectorStore.Collection> collections,
    Guid workspaceId) : IVectorStore
{
    /// <summary>
    /// A workspace's vectors and their metadata, by external id.
    /// </summary>
    public class Collection : ConcurrentDictionary<string, (float[] Vector, IDictionary<string, object> Metadata)>;

    /// <summary>
    /// GetOrAdd creates an empty collection the first time an id is seen.
    /// </summary>
    private Collection GetCollection(Guid id) => collections.GetOrAdd(id, _ => new Collection());

    public Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        GetCollection(workspaceId);
        return Task.CompletedTask;
    }

    public Task StoreAsync(
        Guid workspaceId,
        string externalId,
        float[] embedding,
        IDictionary<string, object> metadata,
        CancellationToken cancellationToken = default)
    {
        // The indexer overwrites any entry with the same external id. The array and the metadata
        // dictionary are kept by reference, so later changes to them by the caller show up in the
        // store.
        GetCollection(workspaceId)[externalId] = (embedding, metadata);
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<VectorSearchResult>> SearchAsync(
        Guid workspaceId,
        float[] vector,
        int topK,
        CancellationToken cancellationToken = default)
    {
        // Every entry is scored, so the cost grows with the size of the collection. A topK larger
        // than the count returns every entry. A topK of zero or less, or an empty collection,
        // returns an empty list.
        IReadOnlyList<VectorSearchResult> results = GetCollection(workspaceId).Values
            .Select(entry => new VectorSearchResult { Score = CosineSimilarity(vector, entry.Vector), Metadata = entry.Metadata })
            .OrderByDescending(result => result.Score)
            .Take(topK)
            .ToList();
        return Task.FromResult(results);
    }

    public Task<int> DeleteAllByDataSourceAsync(
        Guid workspaceId,
        Guid dataSourceId,
        CancellationToken cancellationToken = default)
    {
        var collection = GetCollection(workspaceId);
        // Ids are compared as text, so metadata holding either the Guid or its string form
        // matches. Count calls TryRemove on each match while enumerating the concurrent
        // dictionary, which is allowed. An entry already removed by another caller is not counted.
        var deleted = collection
            .Where(entry => entry.Value.Metadata.TryGetValue("data_source_id", out var id) && id?.ToString() == dataSourceId.ToString())
            .Count(entry => collection.TryRemove(entry.Key, out _));
        return Task.FromResult(deleted);
    }

    private static float CosineSimilarity(float[] a, float[] b)
    {
        double dot = 0, normA = 0, normB = 0;
        // When the lengths differ, only the shared prefix is compared. For a=[1,0] and b=[1,1]:
        // dot is 1, normA is 1 and normB is 2, so the score is 1/√2 ≈ 0.707.
        for (var i = 0; i < Math.Min(a.Length, b.Length); i++)
        {
            dot += a[i] * b[i];
            normA += a[i] * a[i];
            normB += b[i] * b[i];
        }

        // A zero vector on either side scores 0 rather than the NaN that dividing by zero would
        // give.
        return normA == 0 || normB == 0 ? 0 : (float)(dot / Math.Sqrt(normA * normB));
    }
}
