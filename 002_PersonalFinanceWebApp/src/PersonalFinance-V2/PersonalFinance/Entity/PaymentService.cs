/*
 * Thin data-access layer over the payments set of a context supplied by the caller. Every write
 * method saves immediately, so each call is its own SaveChanges. The overloads that take separate
 * values build a Payment and funnel into the single-entity AddPayment. Lookups return null for an
 * unknown id, while deletion by id turns that case into an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using PersonalFinance.Entity;

namespace PersonalFinance {
    public class PaymentService {
        private EntityContext _context;
        public PaymentService(EntityContext context) {
            _context = context;
        }

        /// <summary>
        /// Přida platbu do DB
        /// </summary>
        /// <param name="p">Payment, co chci přidat</param>
        /// <returns></returns>
        public Payment AddPayment(Payment p) {
            // Returns the same instance it was given, after the save has run.
            _context.Payments.Add(p);
            _context.SaveChanges();
            return p;
        }


        public Payment AddPayment(int price, PaymentCurrency currency, DateTime date, string purpose, bool paid, PaymentGroup group) {
            // Delegates to the fuller overload with a null note.
            return AddPayment(price, currency, date, purpose, paid, group, null);
        }

        public Payment AddPayment(int price, PaymentCurrency currency, DateTime date, string purpose, bool paid, PaymentGroup group, string note) {
            return AddPayment(new Payment() {
                Price = price,
                Currency = currency,
                Date = date,
                Purpose = purpose,
                Paid = paid,
                Group = group,
                Note = note
            }
            );
        }

        /// <summary>
        /// Vrati list vsech payments
        /// </summary>
        /// <returns>List</returns>
        public List<Payment> GetAllPayments() {
            return _context.Payments.ToList();
        }

        public Payment GetPayment(int id) {
            // FirstOrDefault yields null for an unknown id rather than throwing.
            return _context.Payments.FirstOrDefault(i => i.PaymentId == id);
        }
        public Payment UpdatePayment(Payment p) {
            // Marking the entry Modified attaches p if the context is not tracking it, and makes
            // SaveChanges write all of its columns, not only the changed ones.
            _context.Entry(p).State = EntityState.Modified;
            _context.SaveChanges();
            return p;
        }
        /// <summary>
        /// Smaze platbu podle ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Vraci platbu ktere smazala.</returns>
        public Payment DeletePayment(int id) {
            // The payment is looked up through this context first, so Remove receives a tracked
            // entity. A missing id throws IndexOutOfRangeException instead of returning null.
            Payment p = GetPayment(id);
            if (p != null) {
                Payment retVal = _context.Payments.Remove(p);
                _context.SaveChanges();
                return retVal;
            } else {
                throw new System.IndexOutOfRangeException("Payment with ID " + id + " don't exist!");
            }
        }
        /// <summary>
        /// Smaze Payment
        /// </summary>
        /// <param name="p"></param>
        public Payment DeletePayment(Payment p) {
            // p must be tracked by this context, for example obtained through GetPayment or
            // GetAllPayments on it. Remove rejects an entity the context is not tracking.
            Payment retVal = _context.Payments.Remove(p);
            _context.SaveChanges();
            return retVal;
        }

    }
}
