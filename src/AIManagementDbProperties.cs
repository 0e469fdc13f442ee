/*
 * Holds the module's connection string name and its configurable database table prefix and schema.
 */
namespace Ixtetor.AIManagement;

public static class AIManagementDbProperties
{
    public const string ConnectionStringName = "AIManagement";

    public static string DbTablePrefix { get; set; } = "AIManagement";

    public static string DbSchema { get; set; } = null;
}
