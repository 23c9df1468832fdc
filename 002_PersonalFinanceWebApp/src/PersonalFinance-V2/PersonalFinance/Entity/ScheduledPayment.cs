/*
 * A recurring payment template: BasePayment's fields plus a frequency, an optional end date and
 * the time it last produced a payment. The Scheduler reads LastUse, Frequency and Until to decide
 * whether an item is due. It then turns the item into a Payment with ToPayment and moves LastUse
 * forward.
 */
using PersonalFinance.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PersonalFinance {
    public class ScheduledPayment : BasePayment {

        private Frequency freq;
        [Range(typeof(DateTime), "1.1.1950", "31.12.2100")]
        private DateTime? until;
        [Range(typeof(DateTime), "1.1.1950", "31.12.2100")]
        private DateTime lastUse;

        public ScheduledPayment() {
            // Starting LastUse a day back makes a Daily item built with these defaults due on the
            // next Scheduler run, because its date is before today.
            LastUse = DateTime.Now.AddDays(-1);
            Group = PaymentGroup.Personal;
            Price = 0;
            Currency = PaymentCurrency.CZK;
        }


        [Key]
        public int ScheduledItemId { get; set; }
        public Frequency Frequency {
            get {
                return freq;
            }
            set {
                if (Enum.IsDefined(typeof(Frequency), value)) {
                    freq = value;
                } else {
                    throw new ArgumentOutOfRangeException("Value is not defined enum from Frequency!");
                }
            }
        }

        public DateTime? Until {
            get {
                return until;
            }
            set {
                // The check reads the current Frequency, so Until must be assigned after
                // Frequency. It is not repeated if Frequency is later changed to Once.
                if ((this.Frequency == Frequency.Once) && value == null) {
                    throw new ArgumentNullException("Until null DateTime cannot be combinate with Frequency.Once.");
                }
                until = value;
            }
        }
        public DateTime LastUse {
            get {
                return lastUse;
            }
            set {
                lastUse = value;
            }
        }

        public Payment ToPayment() {
            // The new Payment is dated now, unpaid and owned by the same user. Its PaymentId is
            // left unset.
            return new Payment() {
                Currency = this.Currency,
                Date = DateTime.Now,
                Price = this.Price,
                Purpose = this.Purpose,
                Group = this.Group,
                Paid = false,
                Note = this.Note,
                User = this.User
            };
        }

        public override string ToString() {
            // In the dd/MM/yyyy pattern, '/' is replaced by the current culture's date separator.
            // Until is printed with the default DateTime format.
            return !this.Until.HasValue ?
                string.Format("ScheduledItem {0}: {1} last at {2}", ScheduledItemId, Frequency, LastUse.ToString("dd/MM/yyyy")) :
                string.Format("ScheduledItem {0}: {1} until {2} last at {3}", ScheduledItemId, Frequency, Until, LastUse.ToString("dd/MM/yyyy"));
        }
    }
}
