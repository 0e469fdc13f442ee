using System;
using System.Reflection;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Domain.Entities;

namespace Ixtetor.AIManagement.ApplicationWorkspaceProviders;


/// <summary>
/// Stores AI providers supported by specific applications
/// </summary>
[Obfuscation(
    Exclude = true,
    Feature = "renaming,controlflow,stringencryption")]
public class ApplicationAIProvider : BasicAggregateRoot<Guid>
{
    /// <summary>
    /// Full name of the application
    /// </summary>
    public string ApplicationName { get; set; }

    /// <summary>
    /// A list of supported AI providers for this application
    /// </summary>
    public string[] SupportedProviders { get; set; }

    /// <summary>
    /// A list of supported embedder providers for this application
    /// </summary>
    public string[] SupportedEmbedderProviders { get; set; }

    /// <summary>
    /// A list of supported VectorStore providers for this application
    /// </summary>
    public string[] SupportedVectorStoreProviders { get; set; }

    /// <summary>
    /// The application name is required and must not be blank. Each null provider list becomes an
    /// empty array, so none of the arrays is ever null after construction.
    /// </summary>
    public ApplicationAIProvider(
        string applicationName,
        string[] supportedProviders = null,
        string[] supportedEmbedderProviders = null,
        string[] supportedVectorStoreProviders = null
    )
    {
        ApplicationName = Check.NotNullOrWhiteSpace(applicationName, nameof(applicationName));
        SetProviders(supportedProviders);
        SetEmbedderProviders(supportedEmbedderProviders);
        SetVectorStoreProviders(supportedVectorStoreProviders);
    }

    /// <summary>
    /// This constructor leaves every property unset.
    /// </summary>
    protected ApplicationAIProvider() { /* for EF */ }

    public void SetProviders(string[] supportedProviders = null)
    {
        SupportedProviders = supportedProviders ?? Array.Empty<string>();
    }

    public void SetEmbedderProviders(string[] supportedEmbedderProviders = null)
    {
        SupportedEmbedderProviders = supportedEmbedderProviders ?? Array.Empty<string>();
    }

    public void SetVectorStoreProviders(string[] supportedVectorStoreProviders = null)
    {
        SupportedVectorStoreProviders = supportedVectorStoreProviders ?? Array.Empty<string>();
    }
}
