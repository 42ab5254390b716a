// Stand-in for the CMS framework (Elvavex): model interfaces of the components.
namespace Elvavex.Web.Models;

/// <summary>Marks the model of a component.</summary>
public interface IComponentModel { }

/// <summary>A model stored under a key.</summary>
public interface IKeyModel
{
    string Key { get; set; }
}
