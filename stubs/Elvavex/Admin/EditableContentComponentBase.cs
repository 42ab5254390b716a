// Stand-in for the CMS framework (Elvavex): base of custom field editors of the admin form, and the editable service.
using System.Linq.Expressions;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components
{
    /// <summary>A custom editor (WithCustomEditor): gets the form's context, its field and the field's ControlParam.</summary>
    public class EditableContentComponentBase : ComponentBase
    {
        [Parameter] public EditableContext EditableContext { get; set; } = null!;
        [Parameter] public EditableFieldInfo Field { get; set; } = null!;
        /// <summary>The ControlParam given to WithCustomEditor.</summary>
        [Parameter] public object? Param { get; set; }
        [Parameter] public Func<Task>? OnChanged { get; set; }

        [Inject] protected ModalService modalService { get; set; } = null!;
        [Inject] protected Elvavex.Web.Services.EditableService editableService { get; set; } = null!;

        /// <summary>Value of the edited field on the target.</summary>
        protected T getValue<T>() => Field.GetValue(EditableContext.Target) is T v ? v : default!;

        protected async Task setValue(object? value)
        {
            Field.SetValue(EditableContext.Target, value);
            if (OnChanged != null) await OnChanged();
        }

        /// <summary>The value of the ControlParam&lt;T&gt; given to WithCustomEditor.</summary>
        protected T? controlParam<T>() => Param is ControlParam<T> p ? p.Value : default;
    }
}

namespace Elvavex.Web.Services
{
    public class EditableService
    {
        /// <summary>The editor of one property of <paramref name="model"/>, set up as the editable's field of that property.</summary>
        public RenderFragment RenderFieldEditorForModel<T>(T model, Expression<Func<T, object>> property, IEditable<T> editable, EditableContext? parentContext = null, Func<Task>? onChanged = null) => b =>
        {
            var ctx = new EditableContext { Target = model, ParentContext = parentContext };
            var field = new EditableFieldInfo<T>(property);
            b.OpenComponent<EditableFieldEditor>(0);
            b.AddComponentParameter(1, "Field", editable.GetFields(ctx).FirstOrDefault(f => f.Name == field.Name) ?? field);
            b.AddComponentParameter(2, "Context", ctx);
            b.AddComponentParameter(3, "OnChanged", onChanged);
            b.CloseComponent();
        };
    }
}
