/*
 * Entity Framework context that exposes payments, scheduled payments and users as sets, and counts
 * in a static field how many contexts have been constructed in the process.
 */
using System.Data.Entity;
using PersonalFinance.Entity;

namespace PersonalFinance {
    public class EntityContext : DbContext {
        public virtual IDbSet<Payment> Payments { get; set; }
        public virtual IDbSet<ScheduledPayment> ScheduledPayments { get; set; }
        public virtual IDbSet<User> Users { get; set; }

        public EntityContext() {
            InstanceCount++;
        }

        public static int InstanceCount = 0;
    }
}
