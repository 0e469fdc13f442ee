// Stand-in for the Ixtetor.Vcp framework: blob containers, kept in memory, one per container name.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Vcp.DependencyInjection;

namespace Ixtetor.Vcp.BlobStoring;

[AttributeUsage(AttributeTargets.Class)]
public class BlobContainerNameAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public interface IBlobContainer<TContainer> where TContainer : class
{
    Task SaveAsync(string name, Stream stream, CancellationToken cancellationToken = default);

    Task<Stream> GetAsync(string name, CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(string name, CancellationToken cancellationToken = default);
}

public class InMemoryBlobStore : ISingletonDependency
{
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte[]>> _containers = new();

    public ConcurrentDictionary<string, byte[]> GetContainer(string containerName) => _containers.GetOrAdd(containerName, _ => new());
}

public class InMemoryBlobContainer<TContainer>(InMemoryBlobStore store) : IBlobContainer<TContainer>
    where TContainer : class
{
    private static readonly string ContainerName =
        typeof(TContainer).GetCustomAttribute<BlobContainerNameAttribute>()?.Name ?? typeof(TContainer).FullName!;

    private readonly ConcurrentDictionary<string, byte[]> _blobs = store.GetContainer(ContainerName);

    public async Task SaveAsync(string name, Stream stream, CancellationToken cancellationToken = default)
    {
        using var content = new MemoryStream();
        await stream.CopyToAsync(content, cancellationToken);
        _blobs[name] = content.ToArray();
    }

    public Task<Stream> GetAsync(string name, CancellationToken cancellationToken = default)
    {
        if (!_blobs.TryGetValue(name, out var content))
        {
            throw new FileNotFoundException($"There is no blob '{name}' in the container '{ContainerName}'.");
        }

        return Task.FromResult<Stream>(new MemoryStream(content, writable: false));
    }

    public Task<bool> DeleteAsync(string name, CancellationToken cancellationToken = default)
        => Task.FromResult(_blobs.TryRemove(name, out _));
}
