// Stand-in for the CMS framework (Elvavex): schema registration run at the host's start.
using System.Reflection;

namespace Elvavex.Contents;

/// <summary>Run by ElvavexHost.Start for each repository before its tables are created.</summary>
public interface ISchemaConfigureService
{
    void Configure(string repositoryName);
}

public class SchemaConfigureService(Action<SchemaConfigureService, string> configure) : ISchemaConfigureService
{
    public static ISchemaConfigureService Create(IServiceProvider provider, Action<SchemaConfigureService, string> configure) => new SchemaConfigureService(configure);

    public void Configure(string repositoryName) => configure(this, repositoryName);

    /// <summary>Puts T into the model of every repository (its table is created when missing).</summary>
    public void CheckSchema<T>(string repositoryName) where T : ContentBase => RepositoryDbContext.RegisterContentType(typeof(T));
}

/// <summary>Assemblies holding schema resources (not read: the stand-in maps schemas from the content classes).</summary>
public class SchemaResourceOptions
{
    public void Add(Assembly assembly, string resourcePrefix) { }
}
