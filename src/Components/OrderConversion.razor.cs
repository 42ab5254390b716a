/*
 * Shows the confirmation page for the order whose UUID is OrderUUID, or a not-found message.
 * Initialization loads the order with its items, renders the "Order.Conversions" template into a
 * fragment, then prepares payment. For each allowed payment service it creates a payment when the
 * order has no PaySystemCode and keeps the last pay URL returned. A ready URL sets a flag that
 * makes the next OnAfterRenderAsync run a countdown that re-renders every second, then
 * force-navigates to the gateway. Dispose cancels the countdown. A preparation error replaces the
 * countdown with a message and a retry button that runs the preparation again.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Elvavex.Shop.Models;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Elvavex.Contents;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Elvavex.Helpers;
using System.Threading;
using System.Threading.Tasks;
using System;
using BlazorJavascriptIsolationExtensions;
using Elvavex.Shop.Services;
using Elvavex.Payments;


namespace Elvavex.Shop.Components
{
    /// <summary>
    /// Component of the order confirmation page shown after checkout.
    /// </summary>
    public class OrderConversion: FrontComponentBase
    {

        /// <summary>
        /// Compared with Order.UUID; when nothing matches, order stays null and the not-found
        /// branch renders.
        /// </summary>
        [Parameter]
        public string OrderUUID { get; set; } = null;

        [Parameter]
        public string ReturnUrl { get; set; } = "/";

        #region SERVICES


        [Inject]
        IViewRenderService viewRenderService { get; set; } = null;

        [Inject]
        FrontRequestInfoService frontInfoService { get; set; } = null;

        [Inject]
        NavigationManager navManager { get; set; } = null;

	    [Inject]
	    PaymentService paymentService { get; set; } = null;


        #endregion SERVICES


        protected Order order = null;

        protected TemplateView conversionsView = null;
        protected RenderFragment conversionFragment = null;
	    protected string payUrl = null;
	    protected string payError = null;

	    /// <summary>
	    /// Starting value of the countdown, reapplied on every payment preparation, including
	    /// retries.
	    /// </summary>
	    private const int RedirectSeconds = 5;
	    private int redirectSecondsLeft;
	    /// <summary>
	    /// Cancelled only in Dispose, which stops a running countdown before it navigates.
	    /// </summary>
	    private readonly CancellationTokenSource redirectCancel = new CancellationTokenSource();
	    private bool redirectPending; // flag: odkaz na bránu je připraven, čeká se na spuštění odpočtu

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "order-conversions");
            // The whole not-found branch is static markup with a fixed link back to the shop.
            if (order == null)
            {
                builder.AddMarkupContent(2, "<h1>Omlouváme se</h1>");
                builder.AddMarkupContent(3, "<div class=\"order-conversions-txt\"><p>Požadovaná objednávka nebyla nalezena.</p></div>");
                builder.AddMarkupContent(4, "<a href=\"/eshop\" class=\"back-web\">Zpět k nákupu...</a>");
            }
            else
            {
                builder.OpenElement(5, "h1");
                builder.AddContent(6, RawLabelString("Děkujeme za Vaši objednávku.", "front", true));
                builder.CloseElement();

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "order-conversions-txt");
                builder.OpenElement(9, "p");
                builder.AddContent(10, RawLabelString("Objednávka byla zaevidována pod číslem:", "front", true));
                builder.AddContent(11, " ");
                builder.AddContent(12, order.Number);
                builder.AddContent(13, ".");
                builder.CloseElement();
                builder.OpenElement(14, "p");
                builder.AddContent(15, RawLabelString("Informace o dalším postupu, platbě a doručení jsme Vám zaslali na e-mail.", "front", true));
                builder.CloseElement();
                builder.CloseElement();

                // The payment card appears once a gateway URL or an error exists; inside it a
                // non-empty payError replaces the countdown with the message and a retry button.
                if (!string.IsNullOrWhiteSpace(payUrl) || !string.IsNullOrEmpty(payError))
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "order-conversions-card");
                    if (!string.IsNullOrEmpty(payError))
                    {
                        builder.OpenComponent<DevLabel>(18);
                        builder.AddComponentParameter(19, "Name", "PaymentError");
                        builder.AddComponentParameter(20, "Category", "front");
                        // The placeholder name in Value matches the property name of the anonymous
                        // object passed as FormatingParameters.
                        builder.AddComponentParameter(21, "Value", "Došlo k chybě platební brány: '{msg}'");
                        builder.AddComponentParameter(22, "FormatingParameters", new { msg = payError });
                        builder.CloseComponent();

                        builder.OpenElement(23, "button");
                        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, retryPayment));
                        builder.OpenComponent<DevLabel>(25);
                        builder.AddComponentParameter(26, "Name", "PaymentRetry");
                        builder.AddComponentParameter(27, "Category", "front");
                        builder.AddComponentParameter(28, "Value", "Znovu zaplatit");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenComponent<DevLabel>(29);
                        builder.AddComponentParameter(30, "Name", "PaymentRedirectCountdown");
                        builder.AddComponentParameter(31, "Category", "front");
                        builder.AddComponentParameter(32, "Value", "Probíhá přesměrování na platební bránu za {seconds}s. Vyčkejte, případně klikněte <a href='{url}'>zde.</a>");
                        // redirectSecondsLeft is read on every render, so each re-render in the
                        // countdown shows the current number.
                        builder.AddComponentParameter(33, "FormatingParameters", new { url = payUrl, seconds = redirectSecondsLeft });
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }

                builder.OpenElement(34, "a");
                builder.AddAttribute(35, "href", ReturnUrl);
                builder.AddAttribute(36, "class", "back-web");
                builder.AddContent(37, RawLabelString("Zpět na hlavní stránku", "front", true));
                builder.CloseElement();
                // Template output is appended after the back link; it was rendered with the order
                // even when that order is null.
                builder.AddContent(38, conversionFragment);
            }
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            //find the Order
            using (var ctx = RepositoryDbContext.Create("base"))
            {
                // Items are loaded eagerly because the context is disposed right after the query;
                // FirstOrDefault yields null when no order matches.
                order = ctx.Set<Order>().Include(it => it.Items).Where(it => it.UUID == OrderUUID).FirstOrDefault();
            }

            //create conversion page
            conversionsView = new TemplateView(site, "Order.Conversions").AsActual<TemplateView>(false);

            //render
            conversionFragment = await viewRenderService.RenderAsFragmentAsync<Order>(conversionsView,order);

	        // Runs last, so the order and the fragment already exist when payment preparation
	        // renders.
	        await checkPayment();
        }

	    /// <summary>
	    /// Připraví odkaz na platební bránu pro objednávku (u nové platby ji nejprve
	    /// založí). Při chybě uloží chybovou zprávu pro zobrazení.
	    /// </summary>
	    private async Task checkPayment()
	    {
		    // Clearing the error first means a retry hides the old message; with a null order
		    // nothing else runs and no payment card appears.
		    payError = "";
		    if (order != null)
		    {
				try
				{
					// payUrl is overwritten on each pass, so with several allowed services the
					// last URL wins; with none, payUrl keeps its previous value.
					foreach (IPaymentService payment in paymentService.GetAllowedServices(order))
					{
						// PaySystemCode is checked again for each service, so a payment is created
						// only while the order has no code.
						if (String.IsNullOrEmpty(order.PaySystemCode)) await payment.NewOrder(order);
						payUrl = await payment.GetPayUrl(order);
					}
					// Without a URL no countdown starts, and the card stays hidden unless an error
					// is set.
					redirectPending = !string.IsNullOrWhiteSpace(payUrl);
					redirectSecondsLeft = RedirectSeconds;
					await InvokeAsync(StateHasChanged); // vykreslit místo odpočtu před spuštěním odpočtu
		        }
		        catch (Exception ex)
		        {
					// The error text starts with a fixed prefix and is shown inside the DevLabel
					// message as {msg}.
					payError = "Chyba platby: " + ex.Message;
					await InvokeAsync(StateHasChanged);
		        }
		    }
	    }

	    /// <summary>
	    /// Po vykreslení s připraveným odkazem spustí odpočet a následné přesměrování na bránu.
	    /// </summary>
	    protected override async Task OnAfterRenderAsync(bool firstRender)
	    {
		    await base.OnAfterRenderAsync(firstRender);
		    // The flag is set in checkPayment and read after the render that checkPayment
		    // requested.
		    if (redirectPending)
		    {
		        redirectPending = false; // odpočet se spustí jen jednou pro připravený odkaz
		        // Awaited, so this render callback completes only after the countdown navigates or
		        // is cancelled.
		        await redirectCountdownAsync();
		    }
	    }

	    /// <summary>
	    /// Každou sekundu překreslí odpočet a po jeho skončení přesměruje na bránu.
	    /// Při dispose se odpočet zruší přes redirectCancel a přesměrování se neprovede.
	    /// </summary>
	    private async Task redirectCountdownAsync()
	    {
		    try
		    {
		        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
		        // Starting at 5, the loop renders 5, waits one second, decrements, and so on;
		        // after 1 is shown and one more tick passes, the value reaches 0 and navigation
		        // follows, so 0 is never rendered by the loop.
		        while (redirectSecondsLeft > 0)
		        {
			        await InvokeAsync(StateHasChanged);
			        // Cancelling redirectCancel makes this wait throw OperationCanceledException,
			        // which skips the navigation below.
			        await timer.WaitForNextTickAsync(redirectCancel.Token);
			        redirectSecondsLeft--;
		        }
		        navManager.NavigateTo(payUrl, true); // force reload na bránu
		    }
		    catch (OperationCanceledException)
		    {
		        // komponenta opuštěna dřív -> není co dělat
		    }
	    }

	    public override void Dispose()
	    {
		    // Cancelling before base disposal stops the countdown from navigating after the
		    // component is gone.
		    redirectCancel.Cancel();
		    base.Dispose();
	    }

        private async Task retryPayment(MouseEventArgs e)
        {
            // A successful retry sets redirectPending again, so the countdown restarts after the
            // next render.
            await checkPayment();
        }
    }
}
