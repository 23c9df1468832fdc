/*
 * Shared display constants: the currency symbol, number and date format strings, CSS class strings
 * for grid and form buttons, and the label for items without a tag.
 */
using System.Web;

namespace PersonalFinance
{
    public static class Constants
    {
        public const string Currency = "Kč";

        /// <summary>
        /// Composite format for string.Format. The space is a literal character, so 12345 renders
        /// as "12 345".
        /// </summary>
        public const string CurrencyFormat = "{0:### ##0}";

        /// <summary>
        /// The same pattern without braces, for passing straight to ToString.
        /// </summary>
        public const string CurrencyFormatToString = "### ##0";

        public const string DateFormat = @"dd. MM. yyyy";

        public const string ClassGridDeleteButton = "btn btn-danger btn-xs";

        public const string ClassGridEditButton = "btn btn-primary btn-xs";

        public const string ClassGridNewButton = "btn btn-success";

        public const string ClassGridTipButton = "btn btn-primary btn-lg";

        public const string ClassGridDashboardButton = "btn btn-default btn-xs";

        public const string ClassFormSaveButton = "btn btn-success";

        public const string ClassFormBackButton = "btn btn-default";

        public const string TagNameNoTag = "Bez štítku";
    }
}
