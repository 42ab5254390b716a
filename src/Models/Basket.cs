using Elvavex.Contents;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text.Json.Serialization;

namespace Elvavex.Shop.Models;
public class Basket : ContentBase {
	/// <summary>
	/// Seznam položek vložených do košíku
	/// </summary>
	[Elvavex.Contents.ForeignKey("BasketUUID", IsSingle = false)]
	public List<BasketItem> Items { get; set; }

	/// <summary>
	/// Pro práci po načtení košíku - cena za položky košíku
	/// </summary>
	[NotMapped] public decimal Price => Items.Sum(it => it.Price);

	/// <summary>
	/// Cena za košík s DPH
	/// </summary>
	[NotMapped] public decimal PriceWithVat => Items.Sum(it => it.PriceWithVat) - NominalDiscount;

	/// <summary>
	/// Pro práci po načtení košíku - počet položek v košíku
	/// </summary>
	[NotMapped] public decimal Count => Items.Sum(it => it.Count);

	[NotMapped] public string FormatedPrice { get; set; }
	[NotMapped] public string FormatedPriceWithVat { get; set; }
	[NotMapped][JsonIgnore] public FrontCurrency Currency { get; set; }

	public string DiscountCodes { get; set; }

	private decimal nominalDiscount = 0;

	/// <summary>
	/// Subtracted only from PriceWithVat, not from Price; items totalling 500 with VAT and a
	/// discount of 100 give 400.
	/// </summary>
	public decimal NominalDiscount {
		get {
			return nominalDiscount;
		}
		set {
			nominalDiscount = value;
		}
	}
	[NotMapped] public string FormatedNominalDiscount { get; set; }

	/// <summary>
	/// An empty basket counts as fully in stock, and an item whose Count equals StoreAmount is
	/// still in stock.
	/// </summary>
	public bool AllInStore() {
		return !Items.Any(it => it.Count > it.StoreAmount);//not any of items have count > amount in store
	}

	/// <summary>
	/// An empty basket returns false here, while AllInStore returns true.
	/// </summary>
	public bool AnyInStore() {
		return Items.Any(it => it.Count <= it.StoreAmount);//any items is available
	}

	/// <summary>
	/// Not stored; starts as an empty list rather than null.
	/// </summary>
	[NotMapped]
	public List<DiscountCode> DiscountCodeList { get; set; } = new List<DiscountCode>();

	protected override void init() {
		base.init();
	}

	public override int Priority => 2;

	public Basket() : base("Basket") {
		base.Repository = "base";
	}
	public virtual DateTime Created { get; set; }
	public virtual DateTime? ValidTo { get; set; }

	public virtual string SiteName { get; set; }

	public virtual string MemberUUID { get; set; }

	public virtual string BasketKey { get; set; }
}
