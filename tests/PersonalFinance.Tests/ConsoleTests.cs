/*
 * Runs the two console programs end to end and tests the entity services, the scheduler and the
 * User and Payment rules against the EntityContext database. xUnit makes a new instance for each
 * test, so the constructor drops the database, seeds it again through EntityContextInit and opens
 * `ctx` before every test. Dispose closes that context afterwards. Results are mostly read back
 * through a second, new EntityContext, so the tests see what was saved and not objects `ctx`
 * already tracks. The static loop field of Scheduler is reset through reflection so that the
 * scheduler runs again in each test.
 */
using System;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using PersonalFinance.Entity;
using Xunit;

// The tests share the console and the databases: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PersonalFinance.Tests
{
    // PersonalFinance-V2 and ConsolePersonalFinance, each test on a freshly seeded EntityContext database.
    public class ConsoleTests : IDisposable
    {
        /// <summary>
        /// Opened on the freshly seeded database. Tests read seeded rows from it and hand it to the
        /// services under test.
        /// </summary>
        private readonly EntityContext ctx;

        /// <summary>
        /// The culture is set first so it is already in force when Initialize saves the seed rows
        /// and runs their validation.
        /// </summary>
        public ConsoleTests()
        {
            // Payment.Date's Range attribute parses Czech dates.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("cs-CZ");
            // The order matters: the initializer is registered, the old database is deleted, and
            // Initialize(true) forces the initializer to run even if EF has already initialized
            // this context type in the process. Together these give each test the database exactly
            // as the initializer seeds it.
            Database.SetInitializer(new EntityContextInit());
            Database.Delete("name=EntityContext");
            ctx = new EntityContext();
            ctx.Database.Initialize(true);
            // The scheduler runs once a process; each test here starts it anew.
            typeof(Scheduler).GetField("loop", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        }

        /// <summary>
        /// Only `ctx` is closed here; the programs and the `fresh` contexts open and close their
        /// own.
        /// </summary>
        public void Dispose()
        {
            ctx.Dispose();
        }

        /// <summary>
        /// Runs once for each program assembly, and both must print the same listing and leave the
        /// same data behind.
        /// </summary>
        [Theory]
        [InlineData("PersonalFinance")]
        [InlineData("ConsolePersonalFinance")]
        public void ProgramPrintsTheDatabaseDeletesUser5AndAddsTwoUsers(string program)
        {
            // Kept so the finally block can put the real console back even when the program
            // throws, so the next test and the runner can still write to it.
            TextWriter stdout = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // An empty input makes any line the program reads come back as null at once instead of
            // waiting.
            Console.SetIn(new StringReader(""));
            try
            {
                // Main is invoked with an empty argument array; the single-argument object array
                // fits a Main(string[]) entry point.
                Assembly.Load(program).EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(stdout);
            }

            // The programs are expected to print the ">> " marker exactly twice. With
            // StringSplitOptions.None empty pieces are kept, so three parts means exactly two
            // markers: the listing before the delete, after it, and after the two adds.
            string[] parts = output.ToString().Split(new[] { ">> " }, StringSplitOptions.None);
            Assert.Equal(3, parts.Length);
            // Output lines may end in '\r' after splitting on '\n', but StartsWith only looks at
            // the front, so the count is unaffected.
            Assert.Equal(8, parts[0].Split('\n').Count(l => l.StartsWith("Payment ")));
            Assert.Contains("Kuba (Jakub Svoboda), Payments: 3, Scheduled: 2", parts[0]);
            Assert.Contains("User 5: ESCRZYAIEUUescrzyaieuu (John Doe), Payments: 1, Scheduled: 0", parts[0]);
            Assert.Equal(3, parts[0].Split('\n').Count(l => l.StartsWith("ScheduledItem ")));
            // After the delete, no line in the listing may carry the removed user's prefix.
            Assert.DoesNotContain("User 5:", parts[1]);
            Assert.Contains("Login1 (Jmeno1 Prijmeni1), Payments: 0", parts[2]);
            Assert.Contains("Login2 (Jmeno2 Prijmeni2), Payments: 0", parts[2]);

            // User 5's payment stays, without its owner.
            Assert.Equal(new[] { "Andy", "Honzik", "Kuba", "Login1", "Login2", "Marketka" }, ctx.Users.Select(u => u.Login).OrderBy(l => l));
            // Eight payments remain, the same number as the first listing showed, so deleting the
            // user does not delete its payment.
            Assert.Equal(8, ctx.Payments.Count());
            Assert.Equal(1, ctx.Payments.Count(p => p.User == null));
        }

        /// <summary>
        /// Each tuple is (frequency, LastUse, Until, expected due). Most frequencies come in a
        /// pair: one item exactly a full period back, which must be paid, and one just short of it,
        /// which must not be. For example, a Weekly item last used 7 days ago is due, and one last
        /// used 6 days ago is not. The last item is a month back, so it is due by its frequency,
        /// but its Until is yesterday, so it must be skipped.
        /// </summary>
        [Fact]
        public void SchedulerMakesPaymentsOfDueItemsOnly()
        {
            DateTime now = DateTime.Now;
            // `ended` is midnight yesterday, already past for every run time.
            DateTime? none = null, ended = DateTime.Today.AddDays(-1);
            var items = new[]
            {
                (Frequency.Daily, now.AddDays(-1), none, true), (Frequency.Daily, DateTime.Today, none, false),
                (Frequency.Weekly, now.AddDays(-7), none, true), (Frequency.Weekly, now.AddDays(-6), none, false),
                (Frequency.Monthly, now.AddMonths(-1), none, true), (Frequency.Monthly, now, none, false),
                (Frequency.Quarterly, now.AddMonths(-3), none, true), (Frequency.Quarterly, now.AddMonths(-2), none, false),
                (Frequency.Biannually, now.AddMonths(-6), none, true), (Frequency.Biannually, now.AddMonths(-5), none, false),
                (Frequency.Yearly, now.AddYears(-1), none, true), (Frequency.Yearly, now, none, false),
                (Frequency.Monthly, now.AddMonths(-1), ended, false),
            };
            // Every item belongs to this seeded user, and the query below picks that user's
            // payments with price 100. The expected set therefore holds only while that user's
            // seeded payments have other prices.
            User user = ctx.Users.Single(u => u.Login == "Andy");
            var service = new ScheduledItemService(ctx);
            // Purpose holds the index and the expected outcome, which keeps it unique for the
            // Single lookups below and names the failing item in assertion messages.
            var scheduled = items.Select((i, n) => service.AddScheduledItem(new ScheduledPayment
            {
                Frequency = i.Item1, LastUse = i.Item2, Until = i.Item3, Price = 100, Purpose = n + (i.Item4 ? " due" : " not due"), User = user
            })).ToList();

            // Constructing the Scheduler is enough to run it over `ctx`; the object itself is not
            // kept.
            new Scheduler(ctx);

            using (var fresh = new EntityContext())
            {
                string[] made = fresh.Payments.Where(p => p.User.UserId == user.UserId && p.Price == 100)
                    .Select(p => p.Purpose).ToArray();
                // The made payments must be exactly the due items' purposes. Both sides are
                // sorted, so creation order does not matter, and any payment for a not-due item
                // makes the sets differ.
                Assert.Equal(Enumerable.Range(0, items.Length).Where(n => items[n].Item4).Select(n => n + " due").OrderBy(p => p), made.OrderBy(p => p));
                for (int n = 0; n < items.Length; n++)
                {
                    var i = items[n];
                    string purpose = n + (i.Item4 ? " due" : " not due");
                    ScheduledPayment stored = fresh.ScheduledPayments.Single(s => s.Purpose == purpose);
                    // A due item must have LastUse moved to the run time or later; `now` is taken
                    // before the scheduler starts. A not-due item must keep its LastUse, compared
                    // within one second rather than exactly, so a small difference between the
                    // stored and the in-memory value still passes.
                    Assert.True(i.Item4 ? stored.LastUse >= now : Math.Abs((stored.LastUse - i.Item2).TotalSeconds) < 1, stored.Purpose);
                }
            }
        }

        [Fact]
        public void PaymentServiceAddsGetsUpdatesAndDeletes()
        {
            var service = new PaymentService(ctx);
            Payment a = service.AddPayment(new Payment { Price = 10, Date = DateTime.Now, Purpose = "a" });
            Payment b = service.AddPayment(20, PaymentCurrency.EUR, DateTime.Now, "b", true, PaymentGroup.Family);
            Payment c = service.AddPayment(30, PaymentCurrency.USD, DateTime.Now, "c", false, PaymentGroup.Private, "pozn.");
            // 11 is the 8 seeded payments plus the 3 added here.
            Assert.Equal(11, service.GetAllPayments().Count);
            // Same context, so GetPayment hands back the very instance AddPayment returned.
            Assert.Same(c, service.GetPayment(c.PaymentId));

            b.Price = 25;
            service.UpdatePayment(b);
            using (var fresh = new EntityContext())
            {
                // The count is still 11 after UpdatePayment, so an update changes the row and does
                // not insert one.
                Assert.Equal(11, fresh.Payments.Count());
                Payment stored = fresh.Payments.Single(p => p.PaymentId == c.PaymentId);
                Assert.Equal(new object[] { 30, PaymentCurrency.USD, "pozn." }, new object[] { stored.Price, stored.Currency, stored.Note });
                Assert.Equal(25, fresh.Payments.Single(p => p.PaymentId == b.PaymentId).Price);
            }

            // DeletePayment returns the removed instance; deleting the same id again throws
            // IndexOutOfRangeException rather than returning null.
            Assert.Same(a, service.DeletePayment(a.PaymentId));
            Assert.Throws<IndexOutOfRangeException>(() => service.DeletePayment(a.PaymentId));
            service.DeletePayment(c);
            // Skip(8) steps over the seeded payments, so this expects GetAllPayments to list them
            // first. Of the three added, only `b` is left.
            Assert.Equal(new[] { b.PaymentId }, service.GetAllPayments().Skip(8).Select(p => p.PaymentId));
        }

        [Fact]
        public void ScheduledItemServiceAddsGetsUpdatesAndDeletes()
        {
            var service = new ScheduledItemService(ctx);
            DateTime until = DateTime.Today.AddMonths(2);
            ScheduledPayment a = service.AddScheduledItem(new ScheduledPayment { Price = 10, Frequency = Frequency.Weekly, Purpose = "a" });
            ScheduledPayment b = service.AddPayment(20, PaymentCurrency.EUR, "b", PaymentGroup.Family, Frequency.Daily);
            ScheduledPayment c = service.AddPayment(30, PaymentCurrency.USD, "c", PaymentGroup.Private, Frequency.Yearly, DateTime.Today);
            ScheduledPayment d = service.AddPayment(40, PaymentCurrency.CZK, "d", PaymentGroup.Personal, Frequency.Once, DateTime.Today, until);
            // 7 is the 3 seeded scheduled items plus the 4 added here.
            Assert.Equal(7, service.GetAllScheduledItems().Count);
            Assert.Same(d, service.GetScheduledItem(d.ScheduledItemId));

            b.Frequency = Frequency.Monthly;
            service.UpdateScheduledItems(b);
            using (var fresh = new EntityContext())
            {
                Assert.Equal(7, fresh.ScheduledPayments.Count());
                Assert.Equal(Frequency.Monthly, fresh.ScheduledPayments.Single(s => s.ScheduledItemId == b.ScheduledItemId).Frequency);
                // The date passed to AddPayment after the frequency is stored as LastUse.
                Assert.Equal(DateTime.Today, fresh.ScheduledPayments.Single(s => s.ScheduledItemId == c.ScheduledItemId).LastUse);
                Assert.Equal(until, fresh.ScheduledPayments.Single(s => s.ScheduledItemId == d.ScheduledItemId).Until);
            }

            Assert.Same(a, service.DeleteScheduledItem(a.ScheduledItemId));
            Assert.Throws<IndexOutOfRangeException>(() => service.DeleteScheduledItem(a.ScheduledItemId));
            service.DeleteScheduledItem(c);
            // The two remaining added items are compared as instances, ordered by id because
            // GetAllScheduledItems order is not relied on past the seeded three.
            Assert.Equal(new[] { b, d }, service.GetAllScheduledItems().Skip(3).OrderBy(s => s.ScheduledItemId));
        }

        [Fact]
        public void UserAndPaymentRules()
        {
            // A two-character login is refused as soon as it is set.
            Assert.Throws<ArgumentOutOfRangeException>(() => new User("heslo123") { Login = "ab" });
            // A login with an accented letter is stored without the accent.
            Assert.Equal("Honzik", new User("heslo123") { Login = "Honzík" }.Login);
            // A five-character password is refused by the constructor, while the eight-character
            // one used below is accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => new User("12345"));
            var user = new User("heslo123");
            Assert.True(user.ComparePassword("heslo123"));
            Assert.False(user.ComparePassword("heslo124"));
            using (var fresh = new EntityContext())
            {
                // The seeded user is loaded from the database, so the stored form of the password
                // must still work with ComparePassword after the round trip.
                Assert.True(fresh.Users.Single(u => u.Login == "Andy").ComparePassword("aarrgh"));
            }
            // A negative price is refused by the setter.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Payment { Price = -1 });
        }
    }
}
