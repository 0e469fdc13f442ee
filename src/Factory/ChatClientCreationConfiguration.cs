/*
 * Carries a workspace's chat settings as plain settable properties: provider, model, key, base
 * URL, prompt and temperature, plus flags for active, system, override and embedder presence. Name
 * and Provider default to empty strings and the other strings to null. Nothing here checks any
 * value.
 */
using System;

namespace Ixtetor.AIManagement.Factory;

/// <summary>
/// What a chat client needs from its workspace.
/// </summary>
public class ChatClientCreationConfiguration
{
    public Guid WorkspaceId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Provider { get; set; } = string.Empty;

    public string? ApiKey { get; set; }

    public string? ModelName { get; set; }

    public string? SystemPrompt { get; set; }

    public float? Temperature { get; set; }

    public string? ApiBaseUrl { get; set; }

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsSystem { get; set; }

    public bool OverrideSystemConfiguration { get; set; }

    public string? RequiredPermissionName { get; set; }

    public bool HasEmbedderConfiguration { get; set; }
}
