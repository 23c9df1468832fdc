/*
 * Shared base for one-off and scheduled payments. It holds the owner, amount, currency, purpose,
 * note and group, and its setters reject negative prices and enum values outside the declared
 * members. Payment and ScheduledPayment inherit these properties, so the same checks apply to
 * both, including when their constructors assign defaults.
 */
using PersonalFinance.Utils;
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace PersonalFinance.Entity {
    public class BasePayment {

        /// <summary>
        /// The three fields are written only through the validated setters, so once assigned they
        /// hold a non-negative price and declared enum members.
        /// </summary>
        private int price;
        private PaymentCurrency curr;
        private PaymentGroup group;

        public BasePayment() {
        }

        /// <summary>
        /// FK: Majitel platby, v DB pak: User_UserId
        /// </summary>
        public virtual User User { get; set; }
        /// <summary>
        /// Cena platby/předplatby
        /// </summary>
        public int Price {
            get {
                return price;
            }
            set {
                // Zero is accepted. Only a negative amount throws, and the previous value then
                // stays in place.
                if (value >= 0) {
                    price = value;
                } else {
                    throw new ArgumentOutOfRangeException("Price cannot be negative.");
                }
            }
        }

        /// <summary>
        /// Menove cislo
        /// </summary>
        public PaymentCurrency Currency {
            get {
                return curr;
            }
            set {
                // Enum.IsDefined rejects any value cast from an integer that matches no declared
                // member, so the field never holds such a value.
                if (Enum.IsDefined(typeof(PaymentCurrency), value)) {
                    curr = value;
                } else {
                    throw new ArgumentOutOfRangeException("Value is not defined enum from PaymentCurrency!");
                }
            }
        }
        /// <summary>
        /// Ucel platby/predplatby
        /// </summary>
        public string Purpose { get; set; }
        /// <summary>
        /// Poznamka k platbe/predplatbe
        /// </summary>
        public string Note { get; set; }

        public PaymentGroup Group {
            get {
                return group;
            }
            set {
                // This is the same membership check as Currency, made against PaymentGroup.
                if (Enum.IsDefined(typeof(PaymentGroup), value)) {
                    group = value;
                } else {
                    throw new ArgumentOutOfRangeException("Value is not defined enum from PaymentGroup!");
                }
            }
        }
    }
}
