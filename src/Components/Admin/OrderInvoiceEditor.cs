/*
 * Admin editor for the invoice of the order taken from the component's editable context. On
 * initialisation it loads the order's existing invoice, if there is one. The render then shows
 * either a create button or the invoice number, a report link, send, print and delete buttons, and
 * editors for three date fields. Each date edit saves the invoice through a repository context.
 * Actions run their confirmations, progress and errors through modalService, and finish by asking
 * for a re-render so the view shows the new invoice state.
 */
using System;
using System.Threading.Tasks;
using Elvavex.Web.Components;
using Elvavex.Contents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Elvavex.Shop.Models;
using Elvavex.Web.Services;
using Elvavex.Shop.Services;
namespace Elvavex.Shop.Components.Admin;

public class OrderInvoiceEditor : EditableContentComponentBase {

	#region Components

	[Inject] ReportService reportManager { get; set; } = null!;
	/// <summary>
	/// Passed to every field editor as the editable description of the Invoice model.
	/// </summary>
	[Inject] Elvavex.Web.Models.IEditable<Invoice> invoiceEditable { get; set; } = null!;
	[Inject] InvoiceService invoiceService { get; set; } = null!;
	[Inject] OrderService orderService { get; set; } = null!;
	#endregion

	#region Components Methods

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		// All markup comes from RenderComponent, so a subclass that overrides it replaces the
		// whole output.
		__builder.AddContent(0, RenderComponent());
	}

	#endregion

	#region Endpoints

	protected override void OnInitialized()
	{
		base.OnInitialized();
		// The editable target is assumed to be an Order; createInvoice and deleteInvoice later
		// reuse this order.
		this.order = base.EditableContext.GetTarget<Models.Order>()!;
		// Null when the order has no invoice of type Invoice, and the render then offers only the
		// create button.
		invoice = invoiceService.GetInvoiceForOrder(order, InvoiceType.Invoice);
	}

	protected Order order = null!;
	protected Invoice? invoice;

	protected virtual async Task createInvoice()
	{
		try
		{
			// If creation throws, invoice keeps its old value and the error is shown in a modal;
			// the re-render below runs in both cases.
			invoice = invoiceService.CreateInvoiceFromOrder(order);
		}
		catch (Exception ex)
		{
			await modalService.ShowExceptionAsync(ex);
		}
		await InvokeAsync(StateHasChanged);
	}

	protected virtual async Task invoiceChange()
	{
		// Only the date editors call this, and they are rendered only while invoice is non-null.
		// The using block disposes the context right after the save.
		using (var rep = RepositoryDbContext.Create(invoice!.Repository!))
		{
			rep.Save(invoice, true);
		}
		await InvokeAsync(StateHasChanged);
	}

	protected virtual async Task printInvoice()
	{
		// An existing report is overwritten only after a Yes answer; the callback returns true
		// whatever the answer.
		if (!string.IsNullOrEmpty(invoice!.ReportFile))
		{
			await modalService.ShowConfirmAsync("Přegenerovat doklad", "Opravdu chcete přegenerovat doklad?", async b =>
			{
				if (b == ModalButtonType.Yes)
					await generateInvoice();
				return true;
			});
		}
		else
		{
			await generateInvoice();
		}
	}
	protected virtual async Task generateInvoice()
	{
		IProgressControl prg = await modalService.ShowProgressAsync("Generuji doklad...");
		await prg.Init(-1, 0);
		// The exception is kept and handled after the try block, so the progress modal is closed
		// before the error is shown.
		Exception exception = null!;
		try
		{
			await invoiceService.PrintInvoice(invoice!, "base");
			await prg.Finish();
			await modalService.CloseAsync(ModalButtonType.Close);
		}
		catch (Exception ex)
		{
			exception = ex;
		}
		if (exception != null)
		{
			// This close is needed because a throw inside PrintInvoice skips the Finish and Close
			// calls above.
			await modalService.CloseAsync(ModalButtonType.Close);
			await modalService.ShowExceptionAsync(exception);
		}
		await InvokeAsync(StateHasChanged);
	}
	protected virtual async Task deleteInvoice()
	{
		// Whatever the answer, the invoice is read again afterwards: after Yes it becomes the
		// order's remaining invoice of type Invoice, or null, and after No it reloads unchanged.
		await modalService.ShowConfirmAsync("Smazat fakturu", "Opravdu chcete smazat fakturu? Může dojít k porušení fakturační řady.", async (b) =>
		{
			if (b == ModalButtonType.Yes)
				invoice!.Delete(true);
			invoice = invoiceService.GetInvoiceForOrder(order, InvoiceType.Invoice);
			await InvokeAsync(StateHasChanged);
			return true;
		});
	}
	protected virtual async Task sendInvoice()
	{
		// There is no catch here, so the success message appears only if SendInvoiceMail returns
		// without throwing.
		await invoiceService.SendInvoiceMail(invoice!, InvoiceService.InvoiceMail, true);
		await modalService.ShowMessageAsync(MessageLevel.Success, "E-mail byl odeslán", null, false, 10000);
	}
	#endregion

	#region Render


	/// <summary>
	/// The two branches use separate sequence ranges, 5–9 for the empty state and 10–31 for an
	/// existing invoice, so the diff never matches elements across states.
	/// </summary>
	public virtual RenderFragment RenderComponent() => (b) =>
	{
		b.OpenElement(1, "div");
		b.AddAttribute(2, "class", "form-group order-invoice");

		b.OpenElement(3, "div");
		b.AddAttribute(4, "class", "invoice-head");

		if (invoice == null)
		{
			b.AddMarkupContent(5, """
                    <div class="invoice-empty">Faktura není vytvořena</div>
                    """);
			b.OpenElement(6, "button");
			b.AddAttribute(7, "class", "btn invoice-create");
			b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => this.createInvoice()));
			b.AddMarkupContent(9, "Vytvořit fakturu");
			b.CloseElement();

		}
		else
		{
			b.OpenElement(10, "div");
			b.AddAttribute(11, "class", "invoice-info");

			b.AddMarkupContent(12, """

                        Faktura č. 
                        """);
			b.OpenElement(13, "span");
			b.AddContent(14, this.invoice.Number);
			b.CloseElement();
			if (!string.IsNullOrEmpty(invoice.ReportFile))
			{
				b.OpenElement(15, "a");
				b.AddAttribute(16, "href", invoice.ReportFile);
				b.AddAttribute(17, "target", "invoice");
				b.AddContent(18, "Zobrazit doklad");
				b.CloseElement();
			}
			b.CloseElement();
			// Sending needs both a configured InvoiceMail and a generated report file.
			if (!string.IsNullOrEmpty(InvoiceService.InvoiceMail) && !string.IsNullOrEmpty(invoice.ReportFile))
			{
				b.OpenElement(19, "button");
				b.AddAttribute(20, "class", "btn invoice-delete");
				b.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => this.sendInvoice()));
				b.AddContent(22, "Zaslat klientovi mailem");
				b.CloseElement();
			}
			b.OpenElement(23, "button");
			b.AddAttribute(24, "class", "btn invoice-print");
			b.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => this.printInvoice()));
			// The label follows the same ReportFile test that decides whether printInvoice asks
			// for confirmation.
			b.AddContent(26, string.IsNullOrEmpty(invoice.ReportFile) ? "Vytvořit doklad" : "Přegenerovat doklad");
			b.CloseElement();
			b.AddMarkupContent(27, "\r\n                    ");
			b.OpenElement(28, "button");
			b.AddAttribute(29, "class", "btn invoice-delete");
			b.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => this.deleteInvoice()));
			b.AddContent(31, "Smazat faktury");
			b.CloseElement();

		}

		b.AddMarkupContent(32, """
            <div class="cl"></div>
            """);
		b.CloseElement();

		// Each date editor saves as soon as its value changes, through invoiceChange.
		if (invoice != null)
		{

			b.OpenElement(33, "div");
			b.AddContent(34, editableService.RenderFieldEditorForModel(invoice,
					(it) => it.Date!,
					invoiceEditable,
					null,
					() => invoiceChange()));
			b.AddMarkupContent(35, "\r\n                    ");
			b.AddContent(36, editableService.RenderFieldEditorForModel(invoice,
					(it) => it.PurgeDate!,
					invoiceEditable,
					null,
					() => invoiceChange()));
			b.AddMarkupContent(37, "\r\n                    ");
			b.AddContent(38, editableService.RenderFieldEditorForModel(invoice,
					(it) => it.VatDate!,
					invoiceEditable,
					null,
					() => invoiceChange()));
			b.CloseElement();
		}
		b.CloseElement();
	};
	#endregion
}
