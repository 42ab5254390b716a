/*
 * Address content item holding name, company, phone and postal fields, stored in the "base"
 * repository set by the constructor. FullName is an unmapped view that joins and splits Name and
 * Surname. IsEmpty reads each field listed in NotEmptyFields by its property name.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Elvavex.Shop.Models
{
    public class Address : ContentBase
    {
        /// <summary>
        /// Entries are split on ';' and looked up by property name, so each must match a property
        /// name exactly. Country is not listed, so an address with only Country filled still counts
        /// as empty.
        /// </summary>
        public static string NotEmptyFields = "City;HouseNumber;Name;Phone;PostCode;Street;Surname;Company";
        public Address() : base(nameof(Address))
        {
            this.Repository = "base";
        }
        public virtual string Name { get; set; }
        public virtual string Surname { get; set; }

        [NotMapped]
        public string FullName
        {
            get
            {
                return this.Name + " " + this.Surname;
            }
            set
            {
                // Only the first two space-separated words are used: "First Last" sets Name
                // "First" and Surname "Last". A single word leaves Surname unchanged, and null or
                // "" sets Name to "".
                string[] parts = (value ?? "").Split(' ');
                if(parts.Length > 1) Surname = parts[1];
                if (parts.Length > 0) Name = parts[0];
            }
        }

        public virtual string Street { get; set; }
        public virtual string HouseNumber { get; set; }
        public virtual string City { get; set; }
        public virtual string PostCode { get; set; }
        public virtual string Country { get; set; }
        public virtual string Phone { get; set; }
        public virtual string Company { get; set; }

        public virtual bool IsEmpty
        {
            get
            {
                // Returns false at the first listed field with a non-empty value, and true only
                // when every listed field is null or empty.
                foreach(string notEmptyField in NotEmptyFields.Split(';'))
                {
                    if (!string.IsNullOrEmpty(this.GetPropertyValue<string>(notEmptyField))) return false;
                }
                return true;
            }
        }

        public override int Priority => 2;


    }
}
