// Stand-in for the CMS framework (Elvavex): persistence service of configs (JSON files in the data folder).
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;

namespace Elvavex.Persistency;

public interface IPersistableService<T> where T : class
{
    /// <summary>The stored object with the key values of <paramref name="key"/>, or null.</summary>
    T? Load(T key);
    void Save(T obj);
    /// <summary>Every stored object of the type for the site.</summary>
    IEnumerable<T> List(string siteName);
}

public class FilePersistableServiceBase<T> : IPersistableService<T> where T : ModuleConfigBase
{
    public virtual T? Load(T key) => key.AsActual();
    public virtual void Save(T obj) => obj.Save();
    public virtual IEnumerable<T> List(string siteName) => ModuleConfigBase.List(typeof(T), siteName).Cast<T>();
}
