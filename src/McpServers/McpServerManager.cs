/*
 * Guards McpServer creation and changes that need a repository lookup or validation. Names must be
 * unused among stored servers, which is checked through FindByNameAsync before a create or rename.
 * Each transport setup is followed at once by the entity's own validation. CreateAsync only builds
 * the entity with a fresh Guid, so callers must insert it themselves.
 */
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;

using System;
using System.Threading.Tasks;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Domain.Services;
using Ixtetor.Vcp.Guids;

namespace Ixtetor.AIManagement.McpServers;

public class McpServerManager : DomainService
{
    protected IMcpServerRepository McpServerRepository { get; } 
    protected IGuidGenerator GuidGenerator { get; }

    public McpServerManager(
        IMcpServerRepository mcpServerRepository,
        IGuidGenerator guidGenerator)
    {
        McpServerRepository = mcpServerRepository;
        GuidGenerator = guidGenerator;
    }

    public virtual async Task<McpServer> CreateAsync(
        [NotNull] string name,
        McpServerTransportType transportType,
        string? displayName = null,
        string? description = null,
        bool isActive = true)
    {
        await ValidateNameAsync(name);

        return new McpServer(
            GuidGenerator.Create(),
            name,
            transportType,
            displayName,
            description,
            isActive);
    }

    /// <summary>
    /// Returns early when the name is unchanged; otherwise the uniqueness check excludes this
    /// server's own Id.
    /// </summary>
    public virtual async Task SetNameAsync(
        [NotNull] McpServer mcpServer,
        [NotNull] string newName)
    {
        Check.NotNull(mcpServer, nameof(mcpServer));
        Check.NotNullOrWhiteSpace(newName, nameof(newName));

        if (mcpServer.Name == newName)
        {
            return;
        }

        await ValidateNameAsync(newName, mcpServer.Id);
        mcpServer.SetName(newName);
    }

    public virtual void ConfigureStdioTransport(
        [NotNull] McpServer mcpServer,
        [NotNull] string command,
        string? arguments = null,
        string? workingDirectory = null,
        string? environmentVariables = null)
    {
        Check.NotNull(mcpServer, nameof(mcpServer));

        mcpServer.ConfigureStdioTransport(command, arguments, workingDirectory, environmentVariables);
        // Validation runs straight after every configure call, so invalid settings surface when
        // they are applied.
        mcpServer.ValidateTransportConfiguration();
    }

    public virtual void ConfigureHttpTransport(
        [NotNull] McpServer mcpServer,
        McpServerTransportType transportType,
        [NotNull] string endpoint,
        string? headers = null)
    {
        Check.NotNull(mcpServer, nameof(mcpServer));

        mcpServer.ConfigureHttpTransport(transportType, endpoint, headers);
        mcpServer.ValidateTransportConfiguration();
    }

    protected virtual async Task ValidateNameAsync([NotNull] string name, Guid? excludeId = null)
    {
        var existingServer = await McpServerRepository.FindByNameAsync(name);
        // excludeId is null on create, so any stored server with the name causes a failure; on
        // rename, a match carrying the same Id is allowed.
        if (existingServer != null && existingServer.Id != excludeId)
        {
            throw new BusinessException("AIManagement:McpServerNameAlreadyExists")
                .WithData("Name", name);
        }
    }
}
