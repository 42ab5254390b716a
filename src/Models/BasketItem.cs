using Elvavex.Contents;
using Elvavex.Helpers;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Elvavex.Shop.Models
{
    /// <summary>
    /// A basket line stored as "BasketItem" content. Its price totals and stock are computed from
    /// the unit prices, Count and the loaded product or variant, and are not stored.
    /// </summary>
    public class BasketItem : ContentBase
    {
        /// <summary>
        /// This caches Attributes after the first read. If AttributesData is assigned directly
        /// later, the cached dictionary does not pick up the change.
        /// </summary>
        private DictionaryWithChange<string, object> attributes;
        public string AttributesData { get; set; }
        /// <summary>
        /// Používá se pro generování přídatných atributů před vypisováním do UI a naopak.
        /// </summary>
        [NotMapped]
        public IDictionary<string, object> Attributes
        {
            get
            {
                if (attributes == null)
                {
                    Dictionary<string, object> rawAttributes;

                    // Null, empty or whitespace data starts an empty dictionary.
                    if (string.IsNullOrWhiteSpace(AttributesData))
                        rawAttributes = new Dictionary<string, object>();
                    else
                    {
                        // Deserializing into object values gives JsonElement entries. Each one is
                        // converted through JsonHelper.GetValue, so callers get plain values
                        // instead.
                        rawAttributes = JsonSerializer.Deserialize<Dictionary<string, object>>(AttributesData);

                        foreach (var item in rawAttributes)
                        {
                            if (item.Value is JsonElement jElement)
                            {
                                rawAttributes[item.Key] = JsonHelper.GetValue(jElement);
                            }
                        }
                    }

                    // Every change to the dictionary serializes the whole dictionary back into
                    // AttributesData, so the persisted text always follows the edits.
                    attributes = new DictionaryWithChange<string, object>(rawAttributes, (s, e) =>
                    {
                        AttributesData = JsonSerializer.Serialize(attributes.ToDictionary());
                    });
                }

                return attributes;
            }
        }

        [NotMapped]
        public Dictionary<string, object> Tags { get; set; }

        [Elvavex.Contents.ForeignKey("ProductUUID")]
        public Product Product { get; set; }

        [Elvavex.Contents.ForeignKey("VariantUUID")]
        public ProductVariant ProductVariant { get; set; }

        [NotMapped]
        public decimal Price
        {
            get
            {
                // Count is decimal, so fractional quantities work. For example, an ItemPrice of
                // 120 with a Count of 2.5 gives 300.
                return this.ItemPrice * this.Count;
            }
        }

        [NotMapped]
        public decimal PriceWithVat
        {
            get
            {
                return this.Count * this.ItemPriceWithVat;
            }

        }

        [NotMapped]
        public decimal StoreAmount
        {
            get
            {
                // A loaded variant takes precedence over the product for stock. A missing amount,
                // or no product at all, counts as 0 in stock.
                if (this.ProductVariant == null)
                    return this.Product?.Amount ?? 0;
                else
                    return this.ProductVariant.Amount ?? 0;
            }
        }

        /// <summary>
        /// Formatovaná cena za všechny kusy v košíku bez DPH.
        /// </summary>
        [NotMapped]
        public string FormatedPrice { get; set; }

        /// <summary>
        /// Formatovaná cena za všechny kusy v košíku včetně DPH.
        /// </summary>
        [NotMapped]
        public string FormatedPriceWithVat { get; set; }

        /// <summary>
        /// Formatovaná jednotková cena bez DPH.
        /// </summary>
        [NotMapped]
        public string FormatedItemPrice { get; set; }

        /// <summary>
        /// Formatovaná jednotková cena s DPH.
        /// </summary>
        [NotMapped]
        public string FormatedItemPriceWithVat { get; set; }

        /// <summary>
        /// Sazba DPH produktu pokud je plně definována produktem v košíku, v opačném případé se zobrazuje vysoká aktuální sazba. 
        /// </summary>
        [NotMapped]
        public decimal VatRate => this.Product?.VatRate ?? ElvavexShopHelpers.highVatCurrentRate;

        /// <summary>
        /// Objekt košíku do kterého je tato položka vložena.
        /// </summary>
        [NotMapped]
        [System.Text.Json.Serialization.JsonIgnore]
        public Basket Basket { get; internal set; }

        /// <summary>
        /// Cena za kus bez DPH před slevou.
        /// </summary>
        [NotMapped]
        public decimal? ItemPriceBeforeDiscount { get; set; }
        /// <summary>
        /// Cena za kus s DPH před slevou.
        /// </summary>
        [NotMapped]
        public decimal? ItemPriceWithVatBeforeDiscount { get; set; }
        /// <summary>
        /// Sleva položky.
        /// </summary>
        [NotMapped]
        public decimal? Discount { get; set; }
        /// <summary>
        /// Formátovaná cena za kus s DPH před slevou.
        /// </summary>
        [NotMapped]
        public string FormatedItemPriceWithVatBeforeDiscount { get; set; }

        /// <summary>
        /// Tags starts empty before the base initialisation runs.
        /// </summary>
        protected override void init()
        {
            Tags = new Dictionary<string, object>();
            base.init();
        }
        public override int Priority => 2;

        /// <summary>
        /// This content type name and the "base" repository must match the ones used for stored
        /// basket items.
        /// </summary>
        public BasketItem() : base("BasketItem")
        {
            Repository = "base";
        }
        public virtual string BasketUUID { get; set; }
        public virtual string Title { get; set; }
        public virtual string ProductUUID { get; set; }
        public virtual string VariantUUID { get; set; }
        public virtual string Variant { get; set; }
        public virtual string PriceCategoryUUID { get; set; }
        public virtual string ProductPriceUUID { get; set; }
        public virtual decimal? SpecialItemPrice { get; set; }
        public virtual decimal Count { get; set; }
        public virtual decimal ItemPrice { get; set; }
        public virtual decimal ItemPriceWithVat { get; set; }
    }
}
