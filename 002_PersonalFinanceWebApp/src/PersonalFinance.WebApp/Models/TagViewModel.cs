/*
 * Tag form and display model: a required name of at most 100 characters, plus the ID.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace PersonalFinance.Models
{
    public class TagViewModel
    {

        [Display(Name = "Název štítku")]
        [Required]
        [DataType(DataType.Text)]
        [StringLength(100)]
        public string Name { get; set; }

        public int ID { get; set; }
    }
}
