// Stand-in for an Ollama model server: starts EmbeddingServer on the address given on the command line.
using OllamaServer;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: OllamaServer http://127.0.0.1:PORT");
    return 2;
}

EmbeddingServer.Start(args[0]);
Console.WriteLine($"Ollama stand-in listening on {args[0]} (POST /api/embed)");
await Task.Delay(Timeout.Infinite);
return 0;
