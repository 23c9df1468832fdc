/*
 * Credentials posted by the login form. Both fields are required, and the password is rendered as
 * a masked input.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace PersonalFinance.Models
{
    public class LoginViewModel
    {
        [Display(Name = "Uživatelské jméno")]
        [Required]
        public string UserName { get; set; }

        [Required]
        [Display(Name = "Heslo")]
        [DataType(DataType.Password)]
        public string Password { get; set; }
    }
}
