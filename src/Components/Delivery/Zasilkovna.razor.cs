/*
 * Renders a box where the user picks a pickup branch through a JavaScript module, shows the chosen
 * place and flags the box when IsValid is false. After the first render the module's "init" gets
 * the service's library URL and a .NET reference, and a click calls "afterOpen" with the API key
 * and options. The script then calls SetBranch, which turns the branch JSON into a display string,
 * stores it in Model.DeliveryPlace, saves the model, re-validates and re-renders. The shared
 * dotNetRef is created by whichever call runs first and is disposed with the component.
 */
using BlazorJavascriptIsolationExtensions;
using Elvavex.Helpers;
using Elvavex.Shop.Models;
using Elvavex.Shop.Services;
using Elvavex.Shop.Services.DeliveryServices;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Shop.Components.Delivery
{
    public class Zasilkovna : ComponentBase, IDisposable
    {
        [Parameter]
        public ZasilkovnaDelivery Service { get; set; }
        [Parameter]
        public IOrderModel Model { get; set; }
        [Parameter]
        public bool IsValid { get; set; }

        [Inject]
        FrontHtmlService frontHtmlService { get; set; } = null;
        [Inject]
        OrderService orderService { get; set; } = null;
        [Inject]
        FrontRequestInfoService frontRequest { get; set; } = null;
        [Inject]
        IJSObjectReference<Zasilkovna> JSModule { get; set; } = null;
        [Inject]
        IJSRuntime JSRuntime {  get; set; } = null;

        protected bool popVisible = false;
        DotNetObjectReference<Zasilkovna> dotNetRef;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // When valid, the class value keeps a trailing space ("zasilkovna-box ").
            builder.AddAttribute(1, "class", "zasilkovna-box " + (IsValid ? "" : "not-valid"));

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "open-packeta-widget");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => openWidget()));
            // Model must be set before the first render, because DeliveryPlace is read here
            // without a null check.
            builder.AddContent(5, string.IsNullOrWhiteSpace(Model.DeliveryPlace) ? "Vyberte pobočku Zásilkovny" : "Změnit pobočku Zásilkovny");
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(Model.DeliveryPlace))
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "zasilkovna-selected-place delivery-place");
                builder.AddContent(8, Model.DeliveryPlace);
                builder.CloseElement();
            }

            if (!IsValid)
            {
                builder.AddMarkupContent(9, "<span class=\"error\">Není vybrána pobočka zásilkovny</span>");
            }

            builder.CloseElement();
        }

        #region INITIALIZATION

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
			{
		        // The ??= makes init and openWidget share one reference, and the script can reach
		        // SetBranch only through it.
		        await JSModule.InvokeVoidAsync("init", Service.ApiLibraryUrl, dotNetRef ??= DotNetObjectReference.Create(this));
		    }
		}
        #endregion INITIALIZATION

		private async Task openWidget()
		{
			popVisible = true;
			await JSModule.InvokeVoidAsync("afterOpen", Service.ApiKey, Service.Options, dotNetRef ??= DotNetObjectReference.Create(this));
		}

		[JSInvokable]
		public async Task SetBranch(JsonObject data)
		{
			try
			{
				popVisible = false;
				// With id "123", place "Praha", name "Main" and zip "11000" the result is "123 -
				// Praha - Main, 11000"; a missing key throws here, before DeliveryPlace is
				// assigned, so the model keeps its old value.
				string branchName = data["id"].GetValue<string>() + " - " + data["place"].GetValue<string>() + " - " + data["name"].GetValue<string>() + ", " + data["zip"].GetValue<string>();
				Model.DeliveryPlace = branchName;
				// The model is saved before validation, so the new place is stored even when
				// validation then reports it invalid.
				await orderService.StoreOrderModel(Model);

				IsValid = await Service.ValidateAsync(Model); // odráží aktuální stav modelu (nevynucuje validitu)
				// The method is entered from JavaScript, so the re-render is sent through
				// InvokeAsync to run on the component's dispatcher.
				await InvokeAsync(StateHasChanged);
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so the JavaScript call still completes
				// normally.
				LogHelper.LogException<Zasilkovna>(ex, "Chyba nastavení zásilkovny: " + ex.Message);
				Console.Error.WriteLine("Chyba nastavení zásilkovny: " + ex.Message);
			}
		}

		public void Dispose() => dotNetRef?.Dispose();
    }
}
