/*
 * Models for list filtering, in which FilterModel maps keys to FilterGroup entries. Each group
 * holds the values selected for one parameter and optional counts per value. FilterGroup.GetValues
 * expands the parameter's line-separated values into FilterItemValue entries with selection and
 * count. GetSelectedValues flattens every group's selections into SelectedGroupValue pairs. Clone
 * copies the groups, so selections can change without touching the source.
 */
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.WebModules.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Elvavex.Shop.Models
{
    public class FilterModel : IKeyModel, ICloneable<FilterModel>
    {
        [JsonIgnore]
        public bool Refreshed { get; set; } = false;

        public string CategoryKey { get; set; }

        public Dictionary<string, FilterGroup> Filters { get; set; }

        [JsonIgnore]
        public int TotalCount { get; set;}

        public string Key { get; set; }

        public bool Expanded { get; set; }

        public virtual FilterModel Clone()
        {
            // Refreshed and TotalCount are copied even though they are not serialized; a null
            // Filters stays null.
            return new FilterModel()
            {
                CategoryKey = this.CategoryKey,
                Key = this.Key,
                Filters = this.Filters?.ToDictionary(it => it.Key, it => it.Value.Clone()),
                Refreshed = this.Refreshed,
                Expanded = this.Expanded,
                TotalCount = this.TotalCount
            };
        }

        public IEnumerable<SelectedGroupValue> GetSelectedValues()
        {
            // Filters must not be null here, and a group with no selected values adds nothing.
            return this.Filters.SelectMany(g => 
            g.Value.SelectedValues.Select(v => new SelectedGroupValue(g.Value, v)));
        }
    }

   

    public class SelectedGroupValue
    {
        public FilterGroup Group { get; set; }
        public string Value { get; set; }

        public SelectedGroupValue(FilterGroup group, string value)
        {
            this.Group = group;
            this.Value = value;
        }
    }

    public class FilterGroup : ICloneable<FilterGroup>
    {
        public List<String> SelectedValues { get; set; } = new List<string>();
        public string UserKey { get; set; }
        /// <summary>
        /// Not serialized, so after deserialization Parameter is null and must be set again before
        /// GetValues is called.
        /// </summary>
        [JsonIgnore]
        public Parameter Parameter { get; set; }

        public Dictionary<string, int> Counts { get; set; }

        public IEnumerable<FilterItemValue> GetValues()
        {
            // For example, Values "Red\r\nBlue\r\n\r\n" gives Blue then Red, and the blank line is
            // dropped. A value is selected only on an exact, case-sensitive match, and its Count
            // is null when Counts lacks that value.
            List<FilterItemValue> values = (Parameter.Values ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(it => !string.IsNullOrWhiteSpace(it)).Select(it => new FilterItemValue()
                {
                    UserKey = StringHelper.FormatAsClassname(it.ToLower()),
                    Value = it,
                    Selected = this.SelectedValues.Any(v => v == it),
                    Count = Counts?.ContainsKey(it) == true ? this.Counts[it] : null
                }).OrderBy(it => it.Value).ToList();
            return values;
        }

        public FilterGroup Clone()
        {
            // Parameter is shared with the source, while SelectedValues and Counts are new
            // collections.
            return new FilterGroup()
            {
                UserKey = this.UserKey,
                Parameter = this.Parameter,
                SelectedValues = new List<string>(this.SelectedValues),
                Counts = this.Counts?.ToDictionary(it => it.Key, it => it.Value)
            };
        }
    }
   
    public class FilterItemValue
    {
        public string UserKey { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Počet položek s touto hodnotou.
        /// </summary>
        public int? Count { get; set; }

        /// <summary>
        /// A null Count counts as zero, so when a group has no Counts every value is disabled.
        /// </summary>
        [JsonIgnore]
        public bool Disabled { get => this.Count.GetValueOrDefault() == 0; }
    }
}
