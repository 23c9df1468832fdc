/*
 * Settings for rendering one date picker: element ID, textual value, today highlighting and
 * auto-close.
 */
using System.Web;
using System.Web.Mvc;

namespace PersonalFinance.Models
{
    public class DatePickerViewModel
    {
        public bool HighlightToday { get; set; }

        public string Value { get; set; }

        public string ID { get; set; }

        public bool AutoClose { get; set; }
    }
}
