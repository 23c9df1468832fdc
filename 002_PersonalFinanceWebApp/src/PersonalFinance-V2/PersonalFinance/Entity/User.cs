/*
 * An account that owns payments and scheduled payments. The login is validated and stored with
 * diacritics removed, and the password is kept only as the value PasswordHash produces and is
 * checked through the same class. The name fields reject null. Both constructors create the two
 * collections, and AddPayment and AddScheduledPayment append to whichever collection is currently
 * set, which Entity Framework maps to each item's owner key.
 */
using PersonalFinance.Utils;
using PersonalFinance.Entity;
using System.Collections.ObjectModel;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PersonalFinance {
    public class User {

        private string login;
        [Required]
        private string password;
        private string name;
        private string lastname;
        private ObservableCollection<Payment> payments;
        private ObservableCollection<ScheduledPayment> scheduledPayments;

        /// <summary>
        /// This constructor leaves the password unset. Entity Framework uses it when loading users
        /// and fills Password through the private setter.
        /// </summary>
        public User() {
            payments = new ObservableCollection<Payment>();
            scheduledPayments = new ObservableCollection<ScheduledPayment>();
        }

        /// <summary>
        /// The password is hashed before the object initializer runs, so a null password or one
        /// shorter than six characters throws before any other property is set.
        /// </summary>
        public User(String password) {
            this.SetPassword(password);
            payments = new ObservableCollection<Payment>();
            scheduledPayments = new ObservableCollection<ScheduledPayment>();
        }

        [Key]
        public int UserId { get; set; }

        [Required]
        public string Login {
            get {
                return login;
            }
            set {
                if (value == null) {
                    throw new ArgumentNullException("Login cannot be null.");
                } else if (value.Length < 3) {
                    throw new ArgumentOutOfRangeException("Login must be at least 3 character length!");
                } else {
                    login = RemoveDiacritics(value);
                }
            }
        }

        private string RemoveDiacritics(string text) {
            // FormD splits an accented letter such as é into its base letter and a combining
            // accent. The accent is a NonSpacingMark and is dropped, and FormC then recombines
            // whatever is left. Letters with no canonical decomposition pass through unchanged.
            string normalizedString = text.Normalize(System.Text.NormalizationForm.FormD);
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (char c in normalizedString) {
                System.Globalization.UnicodeCategory unicodeCategory =
                    System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != System.Globalization.UnicodeCategory.NonSpacingMark) {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString().Normalize(System.Text.NormalizationForm.FormC);
        }

        public string Password {
            get {
                return password;
            }
            // Because the setter is private, code outside the class can change the stored hash
            // only through SetPassword.
            private set {
                password = value;
            }
        }

        public string Name {
            get {
                return name;
            }
            set {
                // Empty strings are accepted; only null throws. Lastname follows the same rule.
                if (value == null) {
                    throw new ArgumentNullException("Name cannot be null.");
                } else
                    name = value;
            }
        }
        public string Lastname {
            get {
                return lastname;
            }
            set {
                if (value == null) {
                    throw new ArgumentNullException("Lastname cannot be null.");
                } else {
                    lastname = value;
                }
            }
        }
        public Sex Sex {
            get;
            set;
        }

        public void SetPassword(string passwordToHash) {
            if (passwordToHash == null)
                throw new ArgumentNullException();
            // Length counts UTF-16 characters of the plain text. The field then receives whatever
            // PasswordHash.CreateHash returns.
            if (passwordToHash.Length < 6)
                throw new ArgumentOutOfRangeException("Password must be at least 6 character length!");
            password = PasswordHash.CreateHash(passwordToHash);
        }

        public bool ComparePassword(string passwordToCompare) {
            // This passes the candidate and the stored hash to PasswordHash and returns its
            // answer.
            return PasswordHash.ValidatePassword(passwordToCompare, this.Password);
        }

        public virtual ObservableCollection<Payment> Payments {
            get {
                return payments;
            }
            set {
                // The setter replaces the whole collection, and AddPayment then appends to the new
                // one. The property is virtual so that Entity Framework can override it for lazy
                // loading.
                this.payments = value;
            }
        }

        public void AddPayment(Payment p) {
            this.payments.Add(p);
        }

        public virtual ObservableCollection<ScheduledPayment> ScheduledPayments {
            get {
                return scheduledPayments;
            }
            set {
                this.scheduledPayments = value;
            }
        }

        public void AddScheduledPayment(ScheduledPayment p) {
            this.scheduledPayments.Add(p);
        }

        public override string ToString() {
            // The counts read the backing fields directly, so they reflect whichever collections
            // are currently set.
            return string.Format("User {0}: {1} ({2} {3}), Payments: {4}, Scheduled: {5}", this.UserId, this.Login, this.Name, this.Lastname, this.payments.Count, this.scheduledPayments.Count);
        }
    }
}
