using System.Net;
using System.Net.Sockets;
using OllamaServer;

namespace Ixtetor.AIManagement.Domain.Tests;

/// <summary>
/// The Ollama stand-in, started on a free loopback port for the tests that need embeddings.
/// </summary>
public sealed class OllamaStandIn : IDisposable
{
    private readonly HttpListener _listener;

    public string BaseUrl { get; }

    public OllamaStandIn()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener = EmbeddingServer.Start(BaseUrl);
    }

    public void Dispose() => _listener.Stop();
}
