using System.Threading.Tasks;

namespace Ixtetor.AIManagement.Factory;

public interface IWorkspaceConfigurationStore
{
    /// <summary>
    /// The configuration of the workspace with this name, or null when there is none.
    /// </summary>
    Task<ChatClientCreationConfiguration?> GetOrNullAsync(string name);

    /// <summary>
    /// The configuration of the workspace that the WorkspaceName attribute on T names.
    /// </summary>
    Task<ChatClientCreationConfiguration?> GetOrNullAsync<T>();
}
