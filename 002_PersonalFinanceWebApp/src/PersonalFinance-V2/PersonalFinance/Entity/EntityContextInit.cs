/*
 * Seeds a newly created database with sample payments, scheduled payments and users. Because it
 * derives from DropCreateDatabaseIfModelChanges, Entity Framework drops and recreates the database
 * whenever the model no longer matches it, and Seed then runs on the new database. Seed builds the
 * payment and scheduled lists first and passes them to the user builder, which attaches items by
 * list index. All three lists are added to the context and stored by a single SaveChanges call.
 */
using PersonalFinance.Entity;
using PersonalFinance.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;

namespace PersonalFinance {
    public class EntityContextInit : DropCreateDatabaseIfModelChanges<EntityContext> {
        /// <summary>
        /// Items are added to the context before the users that own them. The owner foreign key
        /// comes from each user's collections, so it is resolved when the final SaveChanges writes
        /// everything together.
        /// </summary>
        protected override void Seed(EntityContext context) {
            List<Payment> payments = GetInitPaymentList();
            foreach (Payment p in payments) {
                context.Payments.Add(p);
            }
            List<ScheduledPayment> scPayment = GetInitScheduledItemList();
            foreach (ScheduledPayment i in scPayment) {
                context.ScheduledPayments.Add(i);
            }
            // The user builder indexes into these two lists, so it depends on their length and
            // order: eight payments at indexes 0 to 7 and three scheduled items at indexes 0 to 2.
            List<User> users = GetInitUserList(payments, scPayment);
            foreach (User u in users) {
                context.Users.Add(u);
            }
            // This single call persists every seeded row, and Entity Framework wraps it in one
            // transaction, so a validation or database failure here leaves none of the seed saved.
            context.SaveChanges();
        }

        // inicializace uživatelů s payments
        public List<User> GetInitUserList(List<Payment> paymentList, List<ScheduledPayment> scheduledPaymentList) {
            // Every seeded user gets the same password through the constructor, which hashes it
            // before the initializer runs. The initializer then assigns the other properties and
            // so runs their null and length checks.
            User u1 = new User("aarrgh") {
                UserId = 1,
                Login = "Kuba",
                Name = "Jakub",
                Lastname = "Svoboda",
                Sex = Sex.Male
            };
            // Each of the eight payments goes to exactly one user: indexes 0, 1 and 7 to the first
            // user, 2 and 3 to the second, and 4, 5 and 6 to the third, fourth and fifth.
            // Reordering or shortening the payment list changes ownership, and an index past the
            // end throws.
            u1.AddPayment(paymentList[0]);
            u1.AddPayment(paymentList[1]);
            u1.AddPayment(paymentList[7]);
            // The three scheduled items are split the same way: indexes 0 and 1 go to the first
            // user and index 2 to the second. The other users own none.
            u1.AddScheduledPayment(scheduledPaymentList[0]);
            u1.AddScheduledPayment(scheduledPaymentList[1]);
            User u2 = new User("aarrgh") {
                UserId = 2,
                Login = "Marketka",
                Name = "Markéta",
                Lastname = "Veselá",
                Sex = Sex.Female
            };
            u2.AddPayment(paymentList[2]);
            u2.AddPayment(paymentList[3]);
            u2.AddScheduledPayment(scheduledPaymentList[2]);
            // honzik
            User u3 = new User("aarrgh") {
                UserId = 3,
                Login = "Honzík",
                Name = "Jan",
                Lastname = "Novák",
                Sex = Sex.Male
            };
            u3.AddPayment(paymentList[4]);
            // andy
            User u4 = new User("aarrgh") {
                UserId = 4,
                Login = "Andy",
                Name = "Andrea",
                Lastname = "Nováková",
                Sex = Sex.Female
            };
            u4.AddPayment(paymentList[5]);

            // This login is made only of accented letters. The Login setter checks its length
            // first and then stores it with the accents stripped, so this seed exercises that
            // conversion.
            User u5 = new User("aarrgh") {
                UserId = 5,
                Login = "ĚŠČŘŽÝÁÍÉÚŮěščřžýáíéúů",
                Name = "John",
                Lastname = "Doe",
                Sex = Sex.Male
            };
            u5.AddPayment(paymentList[6]);

            return new List<User>() { u1, u2, u3, u4, u5 };
        }

        // inicializace předplateb
        public List<ScheduledPayment> GetInitScheduledItemList() {
            // Frequency is assigned before Until in each initializer because the Until setter
            // reads the current Frequency. Items without Until keep it null, which the Scheduler's
            // filters treat as having no end.
            return new List<ScheduledPayment>() {
                new ScheduledPayment() {
                    // A LastUse of now counts as already used in the current period, so the first
                    // Scheduler run generates nothing from these monthly and quarterly items.
                    ScheduledItemId = 1,
                    Frequency = Frequency.Monthly,
                    LastUse = DateTime.Now,
                    Currency = PaymentCurrency.CZK,
                    Price = 1700,
                    Purpose = "Elektřina",
                    Group = PaymentGroup.Family

                },
                new ScheduledPayment() {
                    ScheduledItemId = 2,
                    Frequency = Frequency.Monthly,
                    LastUse = DateTime.Now,
                    Currency = PaymentCurrency.CZK,
                    Price = 349,
                    Purpose = "Telefon",
                    Group = PaymentGroup.Personal,
                    Until = DateTime.Now.AddDays(10),
                    Note = "Poznamka"
                },
                new ScheduledPayment() {
                    ScheduledItemId = 3,
                    Frequency = Frequency.Quarterly,
                    LastUse = DateTime.Now,
                    Currency = PaymentCurrency.CZK,
                    Price = 599,
                    Purpose = "Telefon",
                    Group = PaymentGroup.Personal
                }
            };
        }

        // inicializace listu s payments
        public List<Payment> GetInitPaymentList() {
            return new List<Payment>(){
                new Payment() {
                    // All payments get explicit ids and are dated now. Only the second is unpaid,
                    // and only the third has a Note, which its ToString marks.
                    PaymentId = 1,
                    Currency = PaymentCurrency.CZK,
                    Date = DateTime.Now,
                    Price = 1700,
                    Purpose = "Elektřina",
                    Group = PaymentGroup.Family,
                    Paid = true
                },
                new Payment() {
                    PaymentId = 2,
                    Currency = PaymentCurrency.EUR,
                    Date = DateTime.Now,
                    Price = 85,
                    Purpose = "Telefon (vodafone)",
                    Group = PaymentGroup.Personal,
                    Paid = false
                },
                new Payment() {
                    PaymentId = 3,
                    Currency = PaymentCurrency.USD,
                    Date = DateTime.Now,
                    Price = 150,
                    Purpose = "Dárek",
                    Note = "Dárek by měl dorazit XX.YY.", // poznamka, jinak null
                    Group = PaymentGroup.Private,
                    Paid = true
                },
                new Payment() {
                    PaymentId = 4,
                    Currency = PaymentCurrency.CZK,
                    Date = DateTime.Now,
                    Price = 2200,
                    Purpose = "Elektřina",
                    Group = PaymentGroup.Family,
                    Paid = true
                },
                new Payment() {
                    PaymentId = 5,
                    Currency = PaymentCurrency.CZK,
                    Date = DateTime.Now,
                    Price = 1200,
                    Purpose = "Povinné ručení",
                    Group = PaymentGroup.Personal,
                    Paid = true
                },
                new Payment() {
                    PaymentId = 6,
                    Currency = PaymentCurrency.CZK,
                    Date = DateTime.Now,
                    Price = 1200,
                    Purpose = "Povinné ručení",
                    Group = PaymentGroup.Personal,
                    Paid = true
                },
                new Payment() {
                    PaymentId = 7,
                    Currency = PaymentCurrency.CZK,
                    Date = DateTime.Now,
                    Price = 1200,
                    Purpose = "Povinné ručení",
                    Group = PaymentGroup.Personal,
                    Paid = true
                },
                new Payment() {
                    PaymentId = 8,
                    Currency = PaymentCurrency.EUR,
                    Date = DateTime.Now,
                    Price = 87000,
                    Purpose = "Sportovní auto",
                    Group = PaymentGroup.Private,
                    Paid = true
                }
            };
        }
    }
}
