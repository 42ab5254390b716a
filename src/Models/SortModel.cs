/*
 * Sort settings made of a SortTypes value and a direction, which defaults to ascending. SortModel
 * adds a Key and writes Type and Direction to JSON as enum names, e.g. "Descending" rather than 1.
 */
using System;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using Elvavex.Web.Models;

namespace Elvavex.Shop.Models
{
    public class SortWithDirection
    {
        public SortWithDirection()
        { 
        }
        public SortWithDirection(SortTypes type, ListSortDirection direction = ListSortDirection.Ascending)
        {
            this.Type = type;
            this.Direction = direction;
        }

        public SortTypes Type { get; set; }
        public ListSortDirection Direction { get; set; } = ListSortDirection.Ascending;
    }


    public class SortModel : IKeyModel
    {
        public SortModel()
        { }
        public SortModel(SortTypes type, ListSortDirection dir = ListSortDirection.Ascending)
        { 
            this.Type = type;
            this.Direction = dir;
        }
        public string Key { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public virtual SortTypes Type { get; set; }

        /// <summary>
        /// Integer view of Type, kept out of JSON; the setter casts without a range check, so any
        /// int is accepted.
        /// </summary>
        [JsonIgnore]
        public virtual int TypeValue { get => (int)this.Type; set => Type = (SortTypes)value; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ListSortDirection Direction { get; set; } = ListSortDirection.Ascending;
    }
}
