// Stand-in for the CMS framework (Elvavex): editables (edit form and grid definitions of a type).
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json.Serialization;
using Elvavex.Contents;

namespace Elvavex.Web.Models;

public enum EditFieldType { Text, Number, Date, Memo, TextArea, Html, Display, None, Select, Boolean, Image }

public enum LookupType { Select, CheckBox, Content, LookupEditor }

public enum EditableEventType { Post, AfterRecordUpdated }

public interface IEditableAction
{
    string Title { get; }
    Task Execute(EditableContext context);
}

public class FieldSelectItem
{
    public object? Value { get; set; }
    public string? Title { get; set; }
}

/// <summary>Value handed to a custom editor.</summary>
public class ControlParam<T>(T value)
{
    public T Value { get; } = value;
}

public class EditableEventArgs(EditableContext context, EditableEventType eventType)
{
    public EditableContext Context { get; } = context;
    public EditableEventType EventType { get; } = eventType;
}

public class EditableOptions
{
    public string? GridTitle { get; set; }
    public bool AllowPopupCreate { get; set; } = true;
    public bool AllowPopupEdit { get; set; } = true;
    public bool AllowDelete { get; set; } = true;
    public string? EditTitle { get; set; }
    public string? EditDescription { get; set; }
    public string? DeleteConfirm { get; set; }
    public Func<EditableContext, string>? OnGetDeleteConfirm { get; set; }
}

/// <summary>What an edit form or grid works on: the target and where it comes from.</summary>
public class EditableContext
{
    public object? Target { get; set; }
    public bool ForCreate { get; set; }
    public string? ModuleKey { get; set; }
    public string SiteName { get; set; } = "base";
    public string RepositoryName { get; set; } = "base";
    /// <summary>Folder new content is created in.</summary>
    public string? FolderName { get; set; }
    public EditableContext? ParentContext { get; set; }
    public object? AdminContext { get; set; }
    /// <summary>Set by the form showing this context: reloads the target and redraws.</summary>
    public Func<Task>? OnRefresh { get; set; }

    public T GetTarget<T>() => Target is T t ? t : default!;
    public object? GetAdminContext() => AdminContext ?? ParentContext?.GetAdminContext();
    public Task RefreshDataAsync() => OnRefresh?.Invoke() ?? Task.CompletedTask;

    public EditableContext With(object? target, bool forCreate) => new()
    {
        Target = target, ForCreate = forCreate, ModuleKey = ModuleKey, SiteName = SiteName, RepositoryName = RepositoryName,
        FolderName = FolderName, ParentContext = ParentContext, AdminContext = AdminContext,
    };
}

public interface IEditable
{
    Type TargetType { get; }
    IEnumerable<EditableFieldInfo> GetFields(EditableContext context);
    /// <summary>Grid columns: the fields marked for the grid, or every plain field when none is.</summary>
    IEnumerable<EditableFieldInfo> ListFields(EditableContext context);
    EditableOptions? GetOptions(EditableContext context);
    Task OnEvent(EditableEventArgs e);
    IEnumerable<IEditableAction> GetCustomActions(EditableContext context);
    void RefreshTarget(EditableContext context);
    object CreateNew(EditableContext context);
    /// <summary>Stores the context's target.</summary>
    Task Save(EditableContext context);
}

public interface IEditable<T> : IEditable { }

public class EditableBase<T> : IEditable<T> where T : class
{
    public Type TargetType => typeof(T);

    protected EditableFieldInfo<T> Field(Expression<Func<T, object>> property) => new(property);

    /// <summary>Default form: every plain public property (system fields of content left out).</summary>
    public virtual IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        var system = new[] { nameof(ContentBase.UUID), nameof(ContentBase.Repository), nameof(ContentBase.UserKey), nameof(ContentBase.UtcCreationDate), nameof(ContentBase.IsDummy), nameof(ContentBase.FolderName) };
        foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!p.CanWrite || !p.CanRead || system.Contains(p.Name) || p.GetCustomAttribute<NotMappedAttribute>() != null
                || p.GetCustomAttribute<JsonIgnoreAttribute>() != null || !EditableFieldInfo.IsPlain(p.PropertyType)) continue;
            var par = Expression.Parameter(typeof(T), "it");
            yield return new EditableFieldInfo<T>(Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(par, p), typeof(object)), par));
        }
    }

    public virtual IEnumerable<EditableFieldInfo> ListFields(EditableContext context)
    {
        var ctx = context.Target != null ? context : context.With(CreateNew(context), true);
        return EditableFieldInfo.GridFields(GetFields(ctx));
    }

    public virtual EditableOptions? GetOptions(EditableContext context) => new();
    public virtual Task OnEvent(EditableEventArgs e) => Task.CompletedTask;
    public virtual IEnumerable<IEditableAction> GetCustomActions(EditableContext context) => [];
    public virtual void RefreshTarget(EditableContext context) { }

    public virtual object CreateNew(EditableContext context)
    {
        var item = Activator.CreateInstance(typeof(T))!;
        if (item is ContentBase c)
        {
            c.Repository = context.RepositoryName;
            c.FolderName = context.FolderName;
            c.Published = true;
        }
        return item;
    }

    public virtual Task Save(EditableContext context)
    {
        if (context.Target is ContentBase c)
        {
            using var ctx = RepositoryDbContext.Create(string.IsNullOrEmpty(c.Repository) ? context.RepositoryName : c.Repository);
            ctx.Save(c);
        }
        return Task.CompletedTask;
    }
}

public class ContentEditable<T> : EditableBase<T> where T : ContentBase { }

public static class EditableExtensions
{
    /// <summary>A field of a content property (title from [Display] or the property name).</summary>
    public static EditableFieldInfo<T> ContentField<T>(this IEditable<T> editable, Expression<Func<T, object>> property) => new(property);
}
