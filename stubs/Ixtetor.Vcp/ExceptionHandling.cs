// Stand-in for the Ixtetor.Vcp framework: turns exceptions into error infos whose message a user can
// read, from the localization texts mapped to an error code's namespace.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using Ixtetor.Vcp.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Ixtetor.Vcp.AspNetCore.ExceptionHandling;

public class VcpExceptionHandlingOptions
{
    public bool SendExceptionsDetailsToClients { get; set; }

    public bool SendStackTraceToClients { get; set; }
}

public class VcpExceptionLocalizationOptions
{
    /// <summary>
    /// The texts of each code namespace ("AIManagement" for "AIManagement:..."), by code.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> TextsByCodeNamespace { get; } = new();

    /// <summary>
    /// Maps a code namespace to a JSON object of texts by code, embedded in an assembly.
    /// </summary>
    public void MapCodeNamespace(string codeNamespace, Assembly assembly, string resourceName)
    {
        using var stream = assembly.GetManifestResourceStream(resourceName)
                           ?? throw new ArgumentException($"The resource '{resourceName}' is not in {assembly.GetName().Name}.");
        TextsByCodeNamespace[codeNamespace] = JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
    }
}

public class RemoteServiceErrorInfo
{
    public string Message { get; set; } = string.Empty;
}

public interface IExceptionToErrorInfoConverter
{
    RemoteServiceErrorInfo Convert(Exception exception);

    RemoteServiceErrorInfo Convert(Exception exception, Action<VcpExceptionHandlingOptions> configureOptions);
}

public class DefaultExceptionToErrorInfoConverter(IOptions<VcpExceptionLocalizationOptions> localizationOptions)
    : IExceptionToErrorInfoConverter, ITransientDependency
{
    public const string InternalErrorMessage = "An internal error occurred during your request.";

    public RemoteServiceErrorInfo Convert(Exception exception) => Convert(exception, _ => { });

    public RemoteServiceErrorInfo Convert(Exception exception, Action<VcpExceptionHandlingOptions> configureOptions)
    {
        var options = new VcpExceptionHandlingOptions();
        configureOptions(options);

        var message = GetLocalizedMessageOrNull(exception)
                      ?? (exception is BusinessException || options.SendExceptionsDetailsToClients
                          ? exception.Message
                          : InternalErrorMessage);
        return new RemoteServiceErrorInfo { Message = message };
    }

    private string? GetLocalizedMessageOrNull(Exception exception)
    {
        if (exception is not BusinessException { Code: { } code } || !code.Contains(':')
            || !localizationOptions.Value.TextsByCodeNamespace.TryGetValue(code[..code.IndexOf(':')], out var texts)
            || !texts.TryGetValue(code, out var text))
        {
            return null;
        }

        foreach (DictionaryEntry data in exception.Data)
        {
            text = text.Replace("{" + data.Key + "}", data.Value?.ToString());
        }

        return text;
    }
}
