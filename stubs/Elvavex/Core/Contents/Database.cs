// Stand-in for the CMS framework (Elvavex): database helper keeping schema upgrades and SQL scripts.
namespace Elvavex.Contents;

/// <summary>Keeps the upgrades and scripts it is given; SQL written for SQL Server is kept, not run on SQLite.</summary>
public interface IDatabaseHelper
{
    void AddSchemaUpgrade(string schemaName, SystemFieldsAddVersionUpgrade upgrade);
    void AddScriptItem(string schemaName, SqlScriptItem item);
}

internal sealed class DatabaseHelper : IDatabaseHelper
{
    private readonly List<(string, SystemFieldsAddVersionUpgrade)> upgrades = new();
    private readonly List<(string, SqlScriptItem)> scripts = new();

    public void AddSchemaUpgrade(string schemaName, SystemFieldsAddVersionUpgrade upgrade)
    {
        lock (upgrades) upgrades.Add((schemaName, upgrade));
    }

    /// <summary>A script of the same schema and name replaces the earlier one (builders run on every model build).</summary>
    public void AddScriptItem(string schemaName, SqlScriptItem item)
    {
        lock (scripts)
        {
            scripts.RemoveAll(s => s.Item1 == schemaName && s.Item2.Name == item.Name);
            scripts.Add((schemaName, item));
        }
    }
}

public class SqlScriptItem
{
    public string Name { get; set; } = "";
    public bool ForCreate { get; set; }
    public bool CheckIfObjectExits { get; set; }
    public string Sql { get; set; } = "";
}

/// <summary>Upgrade of a schema's system fields from one version to the next.</summary>
public class SystemFieldsAddVersionUpgrade(int fromVersion, int toVersion);

/// <summary>A repository: a set of tables "{Name}.{schema}" in the data file.</summary>
public class Repository(string name)
{
    public string Name { get; } = name;
}
