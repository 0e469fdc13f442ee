namespace Ixtetor.AIManagement.Workspaces;

/// <summary>
/// A system workspace that an application declares.
/// </summary>
public class WorkspaceItemInfo
{
    public string Name { get; set; } = string.Empty;
}
