/*
 * Generates Payment rows from due scheduled items when it is constructed. A static counter lets
 * only the first Scheduler in the process do this; later instances do nothing and leave their
 * fields null. Each frequency method loads all scheduled items and keeps those of its frequency
 * whose period has passed and whose Until is unset or not before today. For each of those it adds
 * a copy through PaymentService and stamps LastUse with the current time. All services share the
 * caller's context, so its SaveChanges writes the LastUse changes on the tracked items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PersonalFinance.Entity {
    public class Scheduler {
        /// <summary>
        /// The counter is static, so it survives across instances. It is raised only after all six
        /// passes finish, so an exception in any pass leaves it at zero and a later Scheduler runs
        /// again.
        /// </summary>
        private static int loop = 0;
        private ScheduledItemService scheduledItemService;
        private PaymentService paymentService;
        private EntityContext ctx;

        public Scheduler(EntityContext ctx) {
            if (loop < 1) {
                paymentService = new PaymentService(ctx);
                scheduledItemService = new ScheduledItemService(ctx);
                this.ctx = ctx;

                Daily();
                Weekly();
                Monthly();
                Quarterly();
                Biannually();
                Yearly();
                loop++;
            }
        }

        private void Daily() {
            // An item is due when LastUse falls on an earlier calendar day, and an Until of today
            // still counts. A run creates at most one payment per item: an item last used five
            // days ago yields one payment, not five, and its LastUse jumps to now.
            List<ScheduledPayment> list = scheduledItemService.GetAllScheduledItems().FindAll(i => ((i.LastUse.Date) < DateTime.Now.Date && i.Frequency == Frequency.Daily && (i.Until == null || i.Until >= DateTime.Today)));
            if (list.Count > 0) {
                for (int i = 0; i < list.Count; i++) {
                    Payment payment = list[i].ToPayment();
                    payment.User = list[i].User;
                    paymentService.AddPayment(payment);
                    // Stamping LastUse with now and saving is what keeps the same item from firing
                    // again on the next run.
                    list[i].LastUse = DateTime.Now;
                    ctx.SaveChanges();
                }
            }
        }

        private void Weekly() {
            // An item is due when LastUse is seven or more calendar days before today; exactly
            // seven days back counts.
            List<ScheduledPayment> list = scheduledItemService.GetAllScheduledItems().FindAll(i => (i.LastUse.Date <= DateTime.Now.Date.AddDays(-7)) && i.Frequency == Frequency.Weekly && (i.Until == null || i.Until >= DateTime.Today));
            if (list.Count > 0) {
                for (int i = 0; i < list.Count; i++) {
                    Payment payment = list[i].ToPayment();
                    payment.User = list[i].User;
                    paymentService.AddPayment(payment);
                    list[i].LastUse = DateTime.Now;
                    ctx.SaveChanges();
                }
            }
        }

        private void Monthly() {
            // Months are compared as Year * 12 + Month, so any change of calendar month is enough.
            // Last used in month 12 of year Y gives Y*12+12, and month 1 of Y+1 gives Y*12+13,
            // which is greater, so the item can be due one day later.
            List<ScheduledPayment> list = scheduledItemService.GetAllScheduledItems().FindAll(i => ((i.LastUse.Year * 12 + i.LastUse.Month) < DateTime.Now.Year * 12 + DateTime.Now.Month && i.Frequency == Frequency.Monthly && (i.Until == null || i.Until >= DateTime.Today)));
            if (list.Count > 0) {
                for (int i = 0; i < list.Count; i++) {
                    Payment payment = list[i].ToPayment();
                    payment.User = list[i].User;
                    paymentService.AddPayment(payment);
                    list[i].LastUse = DateTime.Now;
                    ctx.SaveChanges();
                }
            }
        }

        private void Quarterly() {
            // An item is due when at least three month indexes separate LastUse from now. Last
            // used in month 10 of Y gives Y*12+10, and month 1 of Y+1 gives Y*12+13-3 = Y*12+10,
            // which the <= accepts.
            List<ScheduledPayment> list = scheduledItemService.GetAllScheduledItems().FindAll(i => ((i.LastUse.Year * 12 + i.LastUse.Month) <= DateTime.Now.Year * 12 + DateTime.Now.Month - 3 && i.Frequency == Frequency.Quarterly && (i.Until == null || i.Until >= DateTime.Today)));
            if (list.Count > 0) {
                for (int i = 0; i < list.Count; i++) {
                    Payment payment = list[i].ToPayment();
                    payment.User = list[i].User;
                    paymentService.AddPayment(payment);
                    list[i].LastUse = DateTime.Now;
                    ctx.SaveChanges();
                }
            }
        }

        private void Biannually() {
            // This uses the same month-index arithmetic as Quarterly, with a gap of six.
            List<ScheduledPayment> list = scheduledItemService.GetAllScheduledItems().FindAll(i => ((i.LastUse.Year * 12 + i.LastUse.Month) <= DateTime.Now.Year * 12 + DateTime.Now.Month - 6 && i.Frequency == Frequency.Biannually && (i.Until == null || i.Until >= DateTime.Today)));
            if (list.Count > 0) {
                for (int i = 0; i < list.Count; i++) {
                    Payment payment = list[i].ToPayment();
                    payment.User = list[i].User;
                    paymentService.AddPayment(payment);
                    list[i].LastUse = DateTime.Now;
                    ctx.SaveChanges();
                }
            }
        }

        private void Yearly() {
            // Only years are compared, so an item last used in December is due from January of the
            // next year.
            List<ScheduledPayment> list = scheduledItemService.GetAllScheduledItems().FindAll(i => ((i.LastUse.Year) < DateTime.Now.Year && i.Frequency == Frequency.Yearly && (i.Until == null || i.Until >= DateTime.Today)));
            if (list.Count > 0) {
                for (int i = 0; i < list.Count; i++) {
                    Payment payment = list[i].ToPayment();
                    payment.User = list[i].User;
                    paymentService.AddPayment(payment);
                    list[i].LastUse = DateTime.Now;
                    ctx.SaveChanges();
                }
            }
        }
    }
}
