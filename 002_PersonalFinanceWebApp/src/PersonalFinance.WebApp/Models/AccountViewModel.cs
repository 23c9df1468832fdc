/*
 * Account form and display models. AccountEditModel holds the validated editable fields, and
 * AccountViewModel adds the current balance for display.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace PersonalFinance.Models
{
    public class AccountEditModel
    {
        [Display(Name = "Název účtu")]
        [Required]
        [StringLength(50)]
        [DataType(DataType.Text)]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so an empty input binds to null and then fails Required.
        /// </summary>
        [Display(Name = "Počáteční stav")]
        [Required]
        [DisplayFormat(DataFormatString = "{0:### ##0}")]
        public int? InitialBalance { get; set; }

        public int ID { get; set; }
    }

    public class AccountViewModel : AccountEditModel
    {
        [Display(Name = "Aktuální zůstatek")]
        [DisplayFormat(DataFormatString = "{0:### ##0}")]
        public int CurrentBalance { get; set; }
    }
}
