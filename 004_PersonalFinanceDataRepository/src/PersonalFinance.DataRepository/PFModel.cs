/*
 * Entity Framework context for users, accounts, tags, transactions and their tag links. It opens
 * the connection string named PFModel in the application configuration.
 */
namespace PersonalFinance.DataRepository
{
    using System.Data.Entity;

    public class PFModel : DbContext
    {
        public PFModel()
            : base("name=PFModel")
        {
        }

        public virtual DbSet<PFUser> PFUsers { get; set; }
        public virtual DbSet<Account> Accounts { get; set; }
        public virtual DbSet<Tag> Tags { get; set; }
        public virtual DbSet<Transaction> Transactions { get; set; }
        public virtual DbSet<TransactionTag> TransactionTags { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PFUser>().HasKey(x => x.UserID);
            // TransactionTypeEnum has no column, so it is never stored or queried.
            modelBuilder.Entity<Transaction>().Ignore(x => x.TransactionTypeEnum);
            // Besides the TransactionTags links, each transaction may have one tag through
            // TransactionCategoryTagID, and each tag lists those transactions.
            modelBuilder.Entity<Transaction>()
                .HasOptional(x => x.Tag)
                .WithMany(x => x.Transactions)
                .HasForeignKey(x => x.TransactionCategoryTagID);
        }
    }
}
