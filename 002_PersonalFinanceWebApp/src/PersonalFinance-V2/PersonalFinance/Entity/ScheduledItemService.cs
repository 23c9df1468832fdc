using System.Collections.Generic;
using System;
using System.Linq;
using PersonalFinance.Entity;

namespace PersonalFinance {
    /// <summary>
    /// Thin layer over the shared EntityContext. Every write method calls SaveChanges at once, so
    /// each call is a separate save.
    /// </summary>
    public class ScheduledItemService {
        EntityContext _context;

        public ScheduledItemService(EntityContext context) {
            _context = context;
        }

        /// <summary>
        /// Přide naplánovanou platbu do DB
        /// </summary>
        /// <param name="p">ScheduledPayment, co chci přidat</param>
        /// <returns></returns>
        public ScheduledPayment AddScheduledItem(ScheduledPayment p) {
            // The same instance that was passed in is returned after the save.
            _context.ScheduledPayments.Add(p);
            _context.SaveChanges();
            return p;
        }

        /// <summary>
        /// Nastaví DateTime now, DateTime.Until na null
        /// </summary>
        /// <param name="price"></param>
        /// <param name="currency"></param>
        /// <param name="purpose"></param>
        /// <param name="group"></param>
        /// <param name="freq">Frequency</param>
        /// <returns></returns>
        public ScheduledPayment AddPayment(int price, PaymentCurrency currency, string purpose, PaymentGroup group, Frequency freq) {
            // The overloads chain together. An omitted lastUsed becomes DateTime.Now and an
            // omitted until becomes null.
            return AddPayment(price, currency, purpose, group, freq, DateTime.Now);
        }

        /// <summary>
        ///  Nastaví DateTime.Until na null
        /// </summary>
        /// <param name="price"></param>
        /// <param name="currency"></param>
        /// <param name="purpose"></param>
        /// <param name="group"></param>
        /// <param name="freq">Frequency</param>
        /// <param name="lastUsed">DateTime, kdy byla platba naposledy vygenerovana</param>
        /// <returns></returns>
        public ScheduledPayment AddPayment(int price, PaymentCurrency currency, string purpose, PaymentGroup group, Frequency freq, DateTime lastUsed) {
            return AddPayment(price, currency, purpose, group, freq, lastUsed, null);
        }

        /// <summary>
        /// Přide naplánovanou platbu do DB
        /// </summary>
        /// <param name="price"></param>
        /// <param name="currency"></param>
        /// <param name="purpose"></param>
        /// <param name="group"></param>
        /// <param name="freq">Frequency</param>
        /// <param name="lastUsed">DateTime, kdy byla platba naposledy vygenerovana</param>
        /// <param name="until">Nullable DateTime do kdy se má platba generovat</param>
        /// <returns></returns>
        public ScheduledPayment AddPayment(int price, PaymentCurrency currency, string purpose, PaymentGroup group, Frequency freq, DateTime lastUsed, DateTime? until) {
            // Frequency is assigned before Until here. That makes Frequency.Once with a null until
            // throw ArgumentNullException from the Until setter before anything is added or saved.
            return AddScheduledItem(new ScheduledPayment() {
                Price = price,
                Currency = currency,
                Purpose = purpose,
                Group = group,
                Frequency = freq,
                LastUse = lastUsed,
                Until = until
            });
        }

        /// <summary>
        /// Vrati list vsech predplateb
        /// </summary>
        /// <returns>List</returns>
        public List<ScheduledPayment> GetAllScheduledItems() {
            return _context.ScheduledPayments.ToList();
        }

        public ScheduledPayment GetScheduledItem(int id) {
            // Returns null when no item has this id.
            return _context.ScheduledPayments.FirstOrDefault(i => i.ScheduledItemId == id);
        }
        public ScheduledPayment UpdateScheduledItems(ScheduledPayment p) {
            // Setting the state to Modified marks every property as changed, so the whole row is
            // written. p does not need to be tracked by this context beforehand.
            _context.Entry(p).State = System.Data.Entity.EntityState.Modified;
            _context.SaveChanges();
            return p;
        }
        /// <summary>
        /// Smaze ScheduledPayment podle ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Vraci ScheduledItem ktere smazala.</returns>
        public ScheduledPayment DeleteScheduledItem(int id) {
            // Unlike GetScheduledItem, a missing id here throws IndexOutOfRangeException instead
            // of returning null.
            ScheduledPayment p = GetScheduledItem(id);
            if (p != null) {
                ScheduledPayment retVal = _context.ScheduledPayments.Remove(p);
                _context.SaveChanges();
                return retVal;
            } else {
                throw new System.IndexOutOfRangeException("ScheduledItem with ID " + id + " don't exist!");
            }
        }
        /// <summary>
        /// Smaze ScheduledPayment
        /// </summary>
        /// <param name="p"></param>
        public ScheduledPayment DeleteScheduledItem(ScheduledPayment p) {
            // Entity Framework's Remove expects p to belong to this context. A detached instance
            // makes it throw InvalidOperationException.
            ScheduledPayment retVal = _context.ScheduledPayments.Remove(p);
            _context.SaveChanges();
            return retVal;
        }
    }
}
