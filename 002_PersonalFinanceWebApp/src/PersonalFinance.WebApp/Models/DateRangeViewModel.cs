/*
 * Settings for a date-range picker: element ID, the chosen start and end, the min and max dates,
 * and the selected preset.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace PersonalFinance.Models
{
    public class DateRangeViewModel
    {
        public bool HighlightToday { get; set; }

        /// <summary>
        /// Plain DateTime values, so neither end can be null.
        /// </summary>
        public DateTime ValueFrom { get; set; }

        public DateTime ValueTo { get; set; }

        public string ID { get; set; }

        public bool AutoClose { get; set; }

        public DateTime MinDate { get; set; }

        public DateTime MaxDate { get; set; }

        /// <summary>
        /// The selectable range kinds; Custom sits alongside the fixed presets.
        /// </summary>
        public enum RangeTypeEnum
        {
            Last30,
            Week,
            Month,
            Year,
            All,
            Custom
        }

        public RangeTypeEnum RangeType { get; set; }
    }
}
