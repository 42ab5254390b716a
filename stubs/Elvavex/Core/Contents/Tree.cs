// Stand-in for the CMS framework (Elvavex): category tree nodes and product parameters (content).
using Elvavex.Contents;

namespace Elvavex.WebModules.Models;

/// <summary>A node of a category tree; the nodes of one tree share the FolderName of its TreeConfig.</summary>
[UserKey(nameof(Title))]
public class Tree : ContentBase
{
    public Tree() : base("Tree") { }
    public virtual string? Title { get; set; }
    public virtual string? ParentUUID { get; set; }
}

public enum FiltrationTypes { Values, Priority }

public enum ParameterFiltrationType { None, JsonValuesCheckboxes, JsonValuesRadiobox }

public enum ParameterType { Text }

/// <summary>A product parameter with its allowed values, one per line.</summary>
[UserKey(nameof(Title))]
public class Parameter : ContentBase
{
    public Parameter() : base("Parameter") { }
    public virtual string? Title { get; set; }
    public virtual string? Values { get; set; }
    public virtual ParameterType TypeEnumValue { get; set; }
    public virtual FiltrationTypes FiltrationType { get; set; }
    public virtual ParameterFiltrationType FiltrationTypeEnumValue { get; set; } = ParameterFiltrationType.JsonValuesCheckboxes;
}

/// <summary>Value of a parameter for the content named by ParentUUID.</summary>
public class ParameterValue : ContentBase
{
    public ParameterValue() : base("ParameterValue") { }
    public virtual string? ParameterUUID { get; set; }
    public virtual string? ParentUUID { get; set; }
    public virtual string? Value { get; set; }

    [ForeignKey(nameof(ParameterUUID))]
    public Parameter? Parameter { get; set; }
}

/// <summary>A workflow state of content (e.g. of an order).</summary>
public class State
{
    public string Name { get; set; } = "";
    public string Title { get; set; } = "";
    /// <summary>UUIDs of the MailConfigs sent when content enters this state.</summary>
    public List<string>? MailConfigsUUIDs { get; set; }
}
