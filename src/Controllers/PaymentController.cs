/*
 * Web endpoints over PaymentService. One reports the service's concrete type and its assembly's
 * runtime version, and the other passes a key and an action to the service.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Elvavex.Shop.Services;

namespace Elvavex.Shop.Controllers;

[Route("[controller]/[action]")]
public class PaymentController:ControllerBase
{
	private PaymentService service;
	public PaymentController(PaymentService service)
	{
		this.service = service;
	}

	[HttpGet]
	public IActionResult Info()
	{
		Type t = this.service.GetType();
		return this.Content($"Payment service: '{t.FullName}' version: '{t.Assembly.ImageRuntimeVersion}'");
	}

	/// <summary>
	/// The leading slash makes this route absolute, so the controller-level template does not
	/// apply.
	/// </summary>
	[HttpGet("/payment/{key}/{act}")]
	public Task<IActionResult> Action(string key,string act)=>this.service.PaymentAction(this.ControllerContext,key,act);
}
