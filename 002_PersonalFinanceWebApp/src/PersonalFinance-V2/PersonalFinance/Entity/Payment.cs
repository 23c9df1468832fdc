/*
 * A single payment record built on BasePayment, adding a key, a date and a paid flag, with
 * defaults set in the constructor and a one-line console description.
 */
using System;
using PersonalFinance.Entity;

using System.ComponentModel.DataAnnotations; // kvuli atributum
using System.ComponentModel.DataAnnotations.Schema;

namespace PersonalFinance {
    public class Payment : BasePayment {

        /// <summary>
        /// The defaults go through the base setters, so they pass the same checks. Date is not set
        /// here and stays DateTime.MinValue until assigned.
        /// </summary>
        public Payment() {
            Paid = false;
            Group = PaymentGroup.Personal;
            Price = 0;
            Currency = PaymentCurrency.CZK;
        }

        [Key]
        public int PaymentId { get; set; }
        [Range(typeof(DateTime), "1.1.1950", "31.12.2100")]
        public DateTime Date { get; set; }
        public bool Paid { get; set; }

        /// <summary>
        /// For the first seeded payment this yields "Payment 1: 1700 CZK Family for Elektřina
        /// zaplaceno". The Note suffix is appended after the placeholders, so it does not shift
        /// them.
        /// </summary>
        public override string ToString() {
            string output = "Payment {0}: {1} {2} {3} for {4} {5}";
            if (this.Note != null) {
                output += " has Note";
            }

            return string.Format(output, PaymentId, this.Price, this.Currency, this.Group, this.Purpose, this.Paid ? "zaplaceno" : "nezaplaceno");
        }
    }
}
