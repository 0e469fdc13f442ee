/*
 * Aggregate root holding one MCP server's name, transport settings and authentication settings as
 * stored. Transport and auth each act as a mode: the Configure methods switch the mode and null
 * out the fields of the other mode. A server moved from Stdio to HTTP therefore no longer carries
 * a command, and switching auth drops the previous credentials. Arguments, EnvironmentVariables
 * and Headers stay raw strings that McpServerConfigurationStore later parses.
 * ValidateTransportConfiguration checks that the field the current transport needs is present.
 */
using System;
using Ixtetor.Vcp;
using Ixtetor.Vcp.Domain.Entities.Auditing;
using Microsoft.Extensions.Logging;

namespace Ixtetor.AIManagement.McpServers
{
    [System.Reflection.Obfuscation(
        Exclude = true,
        Feature = "renaming,controlflow,stringencryption")]
    public class McpServer : AuditedAggregateRoot<Guid>
    {
        /// <summary>
        /// Assigned only through SetName, which enforces the naming rules; default! suppresses the
        /// nullable warning until the constructor or persistence assigns it.
        /// </summary>
        public virtual string Name { get; protected set; } = default!;

        public virtual string? DisplayName { get; set; }

        public virtual string? Description { get; set; }

        /// <summary>
        /// Protected setter: changed only by SetTransportType or the two Configure methods.
        /// </summary>
        public virtual McpServerTransportType TransportType { get; protected set; }

        public virtual bool IsActive { get; set; }

        public virtual string? Command { get; set; }

        /// <summary>
        /// Stored as a JSON string array or as space-separated text, matching the two forms
        /// ParseJsonArray accepts.
        /// </summary>
        public virtual string? Arguments { get; set; }

        public virtual string? WorkingDirectory { get; set; }

        /// <summary>
        /// Stored as a JSON object string whose values are strings, matching what
        /// ParseJsonDictionary accepts.
        /// </summary>
        public virtual string? EnvironmentVariables { get; set; }

        public virtual string? Endpoint { get; set; }

        public virtual string? Headers { get; set; }

        public virtual McpServerAuthType AuthType { get; set; } = McpServerAuthType.None;

        /// <summary>
        /// Holds the key under ApiKey auth and the token under Bearer auth; it is null after
        /// ConfigureCustomAuth or ClearAuth.
        /// </summary>
        public virtual string? ApiKey { get; set; }

        public virtual string? CustomAuthHeaderName { get; set; }

        public virtual string? CustomAuthHeaderValue { get; set; }

        /// <summary>
        /// Sets the name and transport type through their checking setters but no Command or
        /// Endpoint. A newly built server therefore fails ValidateTransportConfiguration until
        /// ConfigureStdioTransport or ConfigureHttpTransport is called. Servers start active unless
        /// isActive is false.
        /// </summary>
        internal McpServer(
            Guid id,
            string name,
            McpServerTransportType transportType,
            string? displayName = null,
            string? description = null,
            bool isActive = true)
            : base(id)
        {
            SetName(name);
            SetTransportType(transportType);
            DisplayName = displayName;
            Description = description;
            IsActive = isActive;
            AuthType = McpServerAuthType.None;
        }

        /// <summary>
        /// Runs no checks and leaves Name unassigned.
        /// </summary>
        protected McpServer()
        {
        }

        /// <summary>
        /// Sets the server name. Servers must have unique names within a tenant.
        /// </summary>
        public virtual McpServer SetName(string name)
        {
            Check.NotNullOrWhiteSpace(name, nameof(name), McpServerConsts.MaxNameLength);

            // Only the space character is tested: "file server" is rejected, while a name
            // containing a tab passes this check.
            if (name.Contains(" "))
            {
                throw new BusinessException(code: "AIManagement:McpServerInvalidTransportConfiguration")
                    .WithData("Name", name)
                    .WithData("TransportType", "Name cannot contain spaces");
            }

            Name = name;
            return this;
        }

        /// <summary>
        /// Sets the transport protocol for MCP communication.
        /// </summary>
        public virtual McpServer SetTransportType(McpServerTransportType transportType)
        {
            // Unlike the Configure methods, this changes only the type and leaves Command,
            // Endpoint and the other transport fields as they are. The field the new type needs
            // may still be empty, and ValidateTransportConfiguration is what detects that.
            TransportType = transportType;
            return this;
        }

        /// <summary>
        /// Configures the server for Stdio transport (local processes).
        /// </summary>
        public virtual McpServer ConfigureStdioTransport(
            string command,
            string? arguments = null,
            string? workingDirectory = null,
            string? environmentVariables = null)
        {
            // A blank command is rejected before any field changes, so a failed call leaves the
            // entity as it was.
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new BusinessException(code: "AIManagement:McpServerCommandRequired");
            }

            TransportType = McpServerTransportType.Stdio;
            Command = command;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
            EnvironmentVariables = environmentVariables;

            // Clear HTTP transport configuration
            Endpoint = null;
            Headers = null;

            return this;
        }

        /// <summary>
        /// Configures the server for HTTP-based transport (SSE or StreamableHttp).
        /// </summary>
        public virtual McpServer ConfigureHttpTransport(
            McpServerTransportType transportType,
            string endpoint,
            string? headers = null)
        {
            // Only Stdio is refused; Sse, StreamableHttp or any other enum value is accepted as an
            // HTTP type. Authentication settings are not touched by this method.
            if (transportType == McpServerTransportType.Stdio)
            {
                throw new BusinessException(code: "AIManagement:McpServerInvalidTransportConfiguration")
                    .WithData("Name", Name)
                    .WithData("TransportType", transportType.ToString());
            }

            if (string.IsNullOrWhiteSpace(endpoint))
            {
                throw new BusinessException(code: "AIManagement:McpServerEndpointRequired");
            }

            TransportType = transportType;
            Endpoint = endpoint;
            // Headers is expected as a JSON object string, which the configuration store later
            // parses into a dictionary.
            Headers = headers;

            // Clear Stdio transport configuration
            Command = null;
            Arguments = null;
            WorkingDirectory = null;
            EnvironmentVariables = null;

            return this;
        }

        /// <summary>
        /// Configures API key authentication for HTTP transports.
        /// </summary>
        public virtual McpServer ConfigureApiKeyAuth(string apiKey)
        {
            Check.NotNullOrWhiteSpace(apiKey, nameof(apiKey), McpServerConsts.MaxApiKeyLength);

            // ApiKey and Bearer share the ApiKey property and the same MaxApiKeyLength limit; only
            // AuthType tells them apart.
            AuthType = McpServerAuthType.ApiKey;
            ApiKey = apiKey;

            // Clear custom auth header
            CustomAuthHeaderName = null;
            CustomAuthHeaderValue = null;

            return this;
        }

        /// <summary>
        /// Configures bearer token authentication for HTTP transports.
        /// </summary>
        public virtual McpServer ConfigureBearerAuth(string bearerToken)
        {
            Check.NotNullOrWhiteSpace(bearerToken, nameof(bearerToken), McpServerConsts.MaxApiKeyLength);

            AuthType = McpServerAuthType.Bearer;
            ApiKey = bearerToken;

            // Clear custom auth header
            CustomAuthHeaderName = null;
            CustomAuthHeaderValue = null;

            return this;
        }

        /// <summary>
        /// Configures custom authentication header for HTTP transports.
        /// </summary>
        public virtual McpServer ConfigureCustomAuth(string headerName, string headerValue)
        {
            Check.NotNullOrWhiteSpace(headerName, nameof(headerName), McpServerConsts.MaxCustomAuthHeaderNameLength);
            Check.NotNullOrWhiteSpace(headerValue, nameof(headerValue), McpServerConsts.MaxCustomAuthHeaderValueLength);

            AuthType = McpServerAuthType.Custom;
            // The key is cleared so a value from an earlier ApiKey or Bearer setup is not left
            // beside the custom header.
            ApiKey = null;
            CustomAuthHeaderName = headerName;
            CustomAuthHeaderValue = headerValue;

            return this;
        }

        /// <summary>
        /// Clears authentication configuration.
        /// </summary>
        public virtual McpServer ClearAuth()
        {
            // Returns the entity to the same auth state the constructor gives it.
            AuthType = McpServerAuthType.None;
            ApiKey = null;
            CustomAuthHeaderName = null;
            CustomAuthHeaderValue = null;
            return this;
        }

        /// <summary>
        /// Validates that the server configuration is complete and consistent.
        /// </summary>
        public virtual void ValidateTransportConfiguration()
        {
            // Any type other than Stdio is treated as HTTP and needs an Endpoint; authentication
            // fields are not checked here.
            if (TransportType == McpServerTransportType.Stdio)
            {
                if (string.IsNullOrWhiteSpace(Command))
                {
                    throw new BusinessException(code: "AIManagement:McpServerCommandRequired");
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Endpoint))
                {
                    throw new BusinessException(code: "AIManagement:McpServerEndpointRequired");
                }
            }
        }
    }
}
