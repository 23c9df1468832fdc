using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace PersonalFinance.Models
{
    /// <summary>
    /// Adds a tooltip text per option; everything else comes from SelectListItem.
    /// </summary>
    public class ExtendedSelectListItem : SelectListItem
    {
        public string Tooltip { get; set; }
    }

    public class MultiSelectorViewModel
    {
        // Gets or sets a value that determines if the selection should allow multiple items or not, (makes this a dropdown or normal multi-select)
        public bool AllowMultiSelection { get; set; }

        public IEnumerable<ExtendedSelectListItem> Items { get; set; }

        /// <summary>
        /// Defaults to ";". Pick a separator that cannot occur in item values, or the joined string
        /// cannot be split back.
        /// </summary>
        private string mSeparator = ";";

        // Gets or sets a string separator that will be put between items when they are returned
        public string Separator
        {
            get
            {
                return mSeparator;
            }
            set
            {
                mSeparator = value;
            }
        }

        public bool EnableButtons { get; set; }

        public string ID { get; set; }

        /// <summary>
        /// Set per render; nothing here ties it to Items or to the selection.
        /// </summary>
        public bool Disabled { get; set; }
    }
}
