/*
 * View and edit models for one transaction. Direction is held in Type rather than in the sign of
 * the amount, and Range keeps the amount non-negative.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace PersonalFinance.Models
{
    public enum TransactionTypeViewEnum
    {
        Income,
        Outcome
    }

    public class TransactionViewModel
    {
        [Display(Name = "Popis")]
        [DataType(DataType.Text)]
        [StringLength(250)]
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so an unselected account fails Required. Range also rejects a negative ID with
        /// the same message.
        /// </summary>
        [Display(Name = "Účet")]
        [Range(0, Int64.MaxValue, ErrorMessage = "Vyberte účet.")]
        [Required(ErrorMessage = "Vyberte účet.")]
        public Nullable<int> AccountID { get; set; }

        public string AccountName { get; set;}

        /// <summary>
        /// Kept as text. The pattern needs two digits, a dot, optional spaces, two digits, a dot,
        /// optional spaces and four digits. It checks only the shape, not whether the date exists.
        /// </summary>
        [DataType(DataType.Text)]
        [Display(Name = "Datum")]
        [Required]
        [RegularExpression(@"[0-9]{2}\.\s*[0-9]{2}\.\s*[0-9]{4}", ErrorMessage = "Špatný formát data.")]
        public string Date{ get; set;}

        /// <summary>
        /// Accepts 0 through 100000000 inclusive, so zero passes.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:### ##0}")]
        [Required]
        [Range(0, 100000000, ErrorMessage = "Částka musí být kladná.")]
        [Display(Name = "Částka")]
        public Nullable<int> Amount { get; set; }

        [Display(Name= "Štítky")]
        public IEnumerable<string> Tags { get; set; }
        

        public TransactionTypeViewEnum Type { get; set; }

        public int ID { get; set; }
    }

    /// <summary>
    /// Adds the user's tags and accounts as form choices, plus TagNames as a single string.
    /// </summary>
    public class TransactionEditModel : TransactionViewModel
    {
        public IEnumerable<TagViewModel> UsersTags { get; set; }

        public IEnumerable<AccountViewModel> UserAccounts { get; set; }

        [Display(Name = "Štítky")]
        public string TagNames { get; set; }
    }
}
