// Stand-in for the CMS framework (Elvavex): interfaces and enums of the front components.
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components;

/// <summary>Marks a component rendering a content model.</summary>
public interface IDevComponentContent { }

public interface IDevComponentContent<TModel> : IDevComponentContent { }

/// <summary>A component implementing it renders the items of its list itself.</summary>
public interface IDevComponentTemplateItem<T>
{
    RenderFragment TemplateItemRender(T item);
}

/// <summary>A component implementing it renders its detail itself.</summary>
public interface IDevComponentTemplateDetail<T>
{
    RenderFragment TemplateDetailRender(T model);
}

public enum FieldEditorType { Text, TextArea, Checkbox }

[Flags]
public enum ItemEditButtons { None = 0, Edit = 1, Delete = 2, Export = 4 }
