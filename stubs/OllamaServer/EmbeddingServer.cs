// Stand-in for an Ollama model server (no model behind it): POST /api/embed answers one embedding
// per input, computed from the text's words, so texts that share words come out close.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace OllamaServer;

public static class EmbeddingServer
{
    public const int Dimensions = 256;

    /// <summary>
    /// Starts answering on the given address (such as http://127.0.0.1:11434) until the returned
    /// listener is stopped.
    /// </summary>
    public static HttpListener Start(string url)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(url.TrimEnd('/') + "/");
        listener.Start();
        _ = Task.Run(() => ServeAsync(listener));
        return listener;
    }

    private static async Task ServeAsync(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }

            _ = Task.Run(() => AnswerAsync(context));
        }
    }

    private static async Task AnswerAsync(HttpListenerContext context)
    {
        using var response = context.Response;
        response.ContentType = "application/json";
        if (context.Request.HttpMethod != "POST" || context.Request.Url?.AbsolutePath != "/api/embed")
        {
            response.StatusCode = 404;
            await JsonSerializer.SerializeAsync(response.OutputStream, new { error = "not found" });
            return;
        }

        try
        {
            var request = await JsonNode.ParseAsync(context.Request.InputStream);
            var input = request?["input"];
            var texts = input is JsonArray array
                ? array.Select(text => text!.GetValue<string>()).ToList()
                : [input!.GetValue<string>()];
            await JsonSerializer.SerializeAsync(response.OutputStream, new
            {
                model = request!["model"]?.GetValue<string>(),
                embeddings = texts.Select(Embed).ToList(),
            });
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or NullReferenceException)
        {
            response.StatusCode = 400;
            await JsonSerializer.SerializeAsync(response.OutputStream, new { error = "the body needs a model and an input: " + ex.Message });
        }
    }

    /// <summary>
    /// Each lower-cased word adds one to the dimension its FNV-1a hash picks; the sum is
    /// L2-normalised.
    /// </summary>
    public static float[] Embed(string text)
    {
        var vector = new float[Dimensions];
        foreach (Match word in Regex.Matches(text.ToLowerInvariant(), @"\w+"))
        {
            var hash = 2166136261u;
            foreach (var b in Encoding.UTF8.GetBytes(word.Value))
            {
                hash = (hash ^ b) * 16777619u;
            }

            vector[hash % Dimensions] += 1;
        }

        var norm = MathF.Sqrt(vector.Sum(v => v * v));
        return norm == 0 ? vector : vector.Select(v => v / norm).ToArray();
    }
}
