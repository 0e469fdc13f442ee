namespace Ixtetor.AIManagement.Factory;

public static class WorkspaceConfigurationCacheKeyGenerator
{
    /// <summary>
    /// A null application name gives the same key as an empty one.
    /// </summary>
    public static string Create(string? applicationName, string workspaceName)
    {
        return $"{applicationName}:{workspaceName}";
    }
}
