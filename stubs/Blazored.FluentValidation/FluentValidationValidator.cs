// Stand-in for the package Blazored.FluentValidation (not served): FluentValidation inside an EditForm.
using System.Collections;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation;

public class FluentValidationValidator : ComponentBase, IDisposable
{
    [CascadingParameter] private EditContext? EditContext { get; set; }
    [Inject] private IServiceProvider services { get; set; } = null!;

    [Parameter] public IValidator? Validator { get; set; }
    /// <summary>Without a Validator the model's IValidator&lt;T&gt; is taken from DI either way.</summary>
    [Parameter] public bool DisableAssemblyScanning { get; set; }

    private EditContext? context;
    private ValidationMessageStore? store;

    protected override void OnParametersSet()
    {
        if (EditContext == null) throw new InvalidOperationException($"{nameof(FluentValidationValidator)} needs a cascading EditContext (place it in an EditForm).");
        if (EditContext == context) return;
        detach();
        context = EditContext;
        store = new ValidationMessageStore(context);
        context.OnValidationRequested += validationRequested;
        context.OnFieldChanged += fieldChanged;
    }

    /// <summary>Validates the whole model; true when valid.</summary>
    public bool Validate()
    {
        if (context == null) return true;
        validate(null);
        return !context.GetValidationMessages().Any();
    }

    private void validationRequested(object? sender, ValidationRequestedEventArgs e) => validate(null);

    // only the changed field's messages are renewed, so untouched fields show nothing yet
    private void fieldChanged(object? sender, FieldChangedEventArgs e) => validate(e.FieldIdentifier);

    /// <summary>Renews the messages of <paramref name="only"/>, or of the whole model when null.</summary>
    private void validate(FieldIdentifier? only)
    {
        var model = context!.Model;
        var validator = Validator ?? services.GetService(typeof(IValidator<>).MakeGenericType(model.GetType())) as IValidator;
        var errors = validator?.Validate(new ValidationContext<object>(model)).Errors ?? [];
        if (only is { } changed) store!.Clear(changed); else store!.Clear();
        foreach (var error in errors)
        {
            var field = fieldFor(model, error.PropertyName);
            if (only == null || field.Equals(only.Value)) store.Add(field, error.ErrorMessage);
        }
        context.NotifyValidationStateChanged();
    }

    /// <summary>The field a path like <c>Address.Name</c> or <c>Items[0].Count</c> names: the owning object and the last name.</summary>
    private static FieldIdentifier fieldFor(object model, string path)
    {
        object? owner = model;
        var parts = path.Split('.');
        for (var i = 0; i < parts.Length - 1 && owner != null; i++)
        {
            var part = parts[i];
            var bracket = part.IndexOf('[');
            var name = bracket < 0 ? part : part[..bracket];
            owner = owner.GetType().GetProperty(name)?.GetValue(owner);
            if (bracket >= 0 && owner is IList list && int.TryParse(part[(bracket + 1)..^1], out var index))
                owner = index < list.Count ? list[index] : null;
            else if (bracket >= 0) owner = null;
        }
        return owner != null ? new FieldIdentifier(owner, parts[^1]) : new FieldIdentifier(model, path);
    }

    private void detach()
    {
        if (context == null) return;
        context.OnValidationRequested -= validationRequested;
        context.OnFieldChanged -= fieldChanged;
        store?.Clear();
    }

    public void Dispose() => detach();
}
