/*
 * Base Blazor component for order-form steps: it loads or creates the order model for the current
 * site and module key, sets its currency and deliveries, and binds it through
 * HandleAsync(OrderUpdateEvent), which builds an EditContext whose field changes store the model.
 * It subscribes to the scoped event bus, so other components on the same bus can swap the model in
 * or trigger validation. OrderContinue and FinishOrder validate before navigating or saving.
 * BuildRenderTree is empty, so derived components supply the markup, using RenderField for the
 * inputs.
 */
using System.Linq.Expressions;
using Blazored.FluentValidation;
using Elvavex.Helpers;
using Elvavex.Shop.Configs;
using Elvavex.Shop.EventBus;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Elvavex.Web.Components;
using Elvavex.Web.EventBus;
using Elvavex.Web.Models;
using Elvavex.WebModules.Components;
using EventAggregator.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Shop.Components;

public class OrderComponentBase<TModel> : FrontComponentConfigBase<OrderConfig>, IHandle<OrderUpdateEvent>, IHandle<OrderValidateEvent> where TModel : class, IOrderModel, IComponentModel
{
	[Inject] protected OrderService orderService { get; set; }
	[Inject] protected OrderDeliveryService orderDeliveryService { get; set; }
	[Inject] protected FrontCurrencyService frontCurrencyService { get; set; }
	[Inject] protected IScopedEventBus eventBus { get; set; }
	[Inject] protected DeliveryServiceManager deliveryServiceManager { get; set; }
	[Inject] public OrderModelValidator ModelValidator { get; set; }
	public FluentValidationValidator FluentValidationValidator;
	public TModel Model { get; set; }
	public FrontCurrency FrontCurrency { get; set; }
	public EditContext EditContext { get; set; }
	public MarkupString Error { get; set; }
	public bool Processing { get; set; } = false;
	public bool IsMemberForEmail = false;

	protected override async Task OnInitializedAsync()
	{
		// Registers this instance for both event types it implements.
		eventBus.Subscribe(this);
		FrontCurrency = await frontCurrencyService.GetFrontCurrency(site?.FullName);
		await base.OnInitializedAsync();
		// checkModel returns true only when it has just loaded a model, so a re-render is
		// requested only then.
		if ( await checkModel()) StateHasChanged();
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);
		// Runs after every render, but once Model is set checkModel returns false at once without
		// calling any service.
		await checkModel();
	}

	protected virtual async Task<bool> checkModel()
	{
		if (Model == null)
		{
			var model =  await orderService.GetOrderModel<TModel>(site?.FullName, ModuleKey, createNewIfNotExist: true);
			if (model != null)
			{
				// Reuses the currency fetched during initialization, and fetches and caches it
				// here if it is still null.
				model.FrontCurrency = FrontCurrency ?? (FrontCurrency = await frontCurrencyService.GetFrontCurrency(site?.FullName));
				await orderDeliveryService.UpdateModelDeliveries<TModel>(model, false);
				// As for a published model: sets Model, builds its EditContext and renders.
				await HandleAsync(new OrderUpdateEvent(model));
				return true;
			}
		}
		return false;
	}

	public MarkupString TranslateTitle(string value) => TranslateTitlesUsingLabel ? RawLabelString(value, "front", true) : (MarkupString)value;

	public async Task HandleAsync(OrderValidateEvent message)
	{
		// Matches by reference or by ModuleKey, so a different instance of the same module's model
		// also triggers validation here.
		if (message.OrderModel == Model || message.OrderModel.ModuleKey == Model?.ModuleKey)
		{
			// With no validator bound, nothing is validated and only a re-render happens.
			FluentValidationValidator?.Validate();
			await InvokeAsync(StateHasChanged);
		}
	}

	public virtual async Task HandleAsync(OrderUpdateEvent e)
	{
		var m = (TModel)e.OrderModel;
		// A new EditContext and handlers are created only for a different instance; republishing
		// the same instance just re-renders and adds no second subscription.
		if (Model != m)
		{
			Model = m;
			EditContext = new EditContext(Model);
			// Every field edit stores the whole model through orderService.
			EditContext.OnFieldChanged += async (s, args) => await EditContext_OnFieldChanged(s, args);
			EditContext.OnValidationStateChanged += EditContext_OnValidationStateChanged;
		}
		await InvokeAsync(StateHasChanged);
	}

	public async Task RefreshModel(TModel model, Action<TModel> action = null, bool publishEvent = true)
	{
		action?.Invoke(model);
		Model = model;
		// When publishing, the orderService publish call comes in place of a local re-render.
		if (publishEvent) await orderService.PublishModel<TModel>(model);
		else await InvokeAsync(StateHasChanged);
	}

	public async Task StoreModel(TModel model, Action<TModel> action = null)
	{
		action?.Invoke(model);
		Model = model;
		await orderService.StoreOrderModel<TModel>(model, true);
	}

	public async Task OrderContinue(string url, bool reload = true)
	{
		if (EditContext != null)
		{
			// On failure, the validate event lets every component sharing this model show its
			// errors, and navigation does not happen.
			if (!EditContext.Validate())
			{
				await eventBus.PublishAsync(new OrderValidateEvent(Model));
				return;
			}
		}
		navigationManager.NavigateTo(url, reload);
	}

	protected async Task<bool> deliveryValidate()
	{
		bool valid = true;
		foreach (var ds in deliveryServiceManager.GetDeliveryServices(Model.CurrentDeliveryId))
		{
			if (!await ds.ValidateAsync<TModel>(Model)) valid = false;
		}
		return valid;
	}

	public async Task FinishOrder()
	{
        var model = Model;
        // The email check runs first so its result takes part in the validation below.
        if (!model.EmailValidated) await SetEmail(model);

        // The non-short-circuit & makes delivery, form and email checks all run, so each shows its
        // messages even when an earlier one fails. With no EditContext, all checks are skipped and
        // the order is saved.
        if (EditContext != null && !(await deliveryValidate() & EditContext.Validate() & model.EmailValidated))
		{
			await eventBus.PublishAsync(new OrderValidateEvent(model));
            await InvokeAsync(StateHasChanged);

        }
		else
		{
			Processing = true;
			Error = default(MarkupString);

			// order saving
			try
			{
				await orderService.SaveNewOrder(model);
				// With a message, navigation to RedirectUrl waits for the modal's callback.
				if (!string.IsNullOrWhiteSpace(model.MessageAfterSave))
				{ 
					await modalService.ShowMessageAsync("Uložení objednávky", model.MessageAfterSave, () => { navigationManager.NavigateTo(model.RedirectUrl, true); return Task.FromResult(true); });
				}
				else navigationManager.NavigateTo(model.RedirectUrl, true);
				await InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				// A failed save is logged and reported in a modal; Processing is reset below in
				// both cases.
				LogHelper.LogException<OrderComponentBase<TModel>>(ex);
				await modalService.ShowMessageAsync("Chyba objednávky", "Nebylo možné uložit objednávku: " + ex.Message, () => Task.FromResult(true));
			}
			Processing = false;
			await InvokeAsync(StateHasChanged);
		}
	}

	public async Task SetEmail(TModel model)
	{
		var error = await orderService.ValidateEmail(model);
        // An empty error marks the email validated and clears Error; otherwise the error is shown
        // as markup. The model is stored either way.
        if (error.IsNullOrEmpty(true))
        {
	        model.EmailValidated = true;
	        Error = default(MarkupString);
        }
        else Error = new MarkupString(error);
        await orderService.StoreOrderModel<TModel>(model, true);
	}

	/// <summary>
	/// Clears the flag and republishes the model through RefreshModel.
	/// </summary>
	public Task ResetEmail(TModel model) => RefreshModel(model, m => m.EmailValidated = false);

    private void EditContext_OnValidationStateChanged(object sender, ValidationStateChangedEventArgs e)
    {
    }

    private async Task EditContext_OnFieldChanged(object sender, FieldChangedEventArgs e)
    {
	    await orderService.StoreOrderModel<TModel>(Model, true);
	}

    public virtual Task SetModelValue(Expression<Func<TModel, object>> property, object val)
    {
	    // Passed as the setter to base.RenderField, so edits made through rendered fields write
	    // into Model via reflection.
	    ReflectionHelper.SetPropertyValue(property, Model, val);
	    return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }

    /// <summary>
    /// The field is rendered when ModelValidator is null or its RenderField returns true; otherwise
    /// an empty fragment is returned.
    /// </summary>
    public virtual RenderFragment RenderField(Expression<Func<TModel, object>> property, string title, string name = "", string prefix = "", FieldEditorType editorType = FieldEditorType.Text,
        bool usePlaceholder = false) =>
	    ModelValidator?.RenderField(property) ?? true ? base.RenderField(Model, property, title, name, prefix, editorType, usePlaceholder, SetModelValue, true) : __builder => { };

}
