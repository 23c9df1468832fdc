/*
 * Password-change form input, checked by data annotations.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace PersonalFinance.Models
{
    public class ManageUserViewModel
    {
        [Display(Name = "Aktuální heslo")]
        [Required]
        [DataType(DataType.Password)]
        public string OldPassword { get; set; }

        /// <summary>
        /// {0} becomes the display name and {2} the minimum length, so the message shows 8. Lengths
        /// over 100 also fail.
        /// </summary>
        [StringLength(100, ErrorMessage = "{0} musí být minimálně {2} znaků dlouhé.", MinimumLength = 8)]
        [Required]
        [Display(Name = "Nové heslo")]
        [DataType(DataType.Password)]
        public string NewPassword { get; set; }

        /// <summary>
        /// Compare only tests equality with NewPassword. With no Required, an empty confirmation
        /// still fails whenever NewPassword is non-empty.
        /// </summary>
        [Compare("NewPassword", ErrorMessage = "Nové heslo a potvrzení nového hesla nesouhlasí.")]
        [DataType(DataType.Password)]
        [Display(Name = "Potvrzení nového hesla")]
        public string ConfirmPassword { get; set; }
    }
}
