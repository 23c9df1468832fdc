/*
 * Console entry point. It sets up the database, runs the Scheduler once and prints payments, users
 * and scheduled items. It then deletes one user and adds two, printing the users after each
 * change. All work goes through one static context that is shared with the UserService.
 */
using PersonalFinance.Utils;
using System;
using PersonalFinance.Entity;
using System.Data.Entity;
using System.Security.Cryptography;

namespace PersonalFinance {
    class Program {
        /// <summary>
        /// Static initializers run in textual order, so ctx exists before userService is built with
        /// it.
        /// </summary>
        static public EntityContext ctx = new EntityContext();
        static public UserService userService = new UserService(ctx);

        static void Main(string[] args) {
            // Entity Framework runs the initializer when a context is first used, not when it is
            // constructed. Registering it after ctx was created therefore still takes effect, and
            // the Scheduler's first query triggers it.
            Database.SetInitializer<EntityContext>(new EntityContextInit());
            // The constructor does all the generation, so the instance itself is not kept.
            new Scheduler(ctx);
            // Payments are printed after the Scheduler has run, so they include any payments it
            // just generated.
            PrintPayments();
            PrintUsers();
            PrintScheduled();

            PrintInfo("delete user vith ID=5");
            userService.DeleteUser(5);
            PrintUsers();

            PrintInfo("add two new users");
            userService.AddUser(new User("aarrgh") { Login = "Login1", Name = "Jmeno1", Lastname = "Prijmeni1", Sex = Sex.Male });
            userService.AddUser(new User("aarrgh") { Login = "Login2", Name = "Jmeno2", Lastname = "Prijmeni2", Sex = Sex.Female });
            PrintUsers();

            Console.ReadLine();
        }

        private static void PrintInfo(string s) {
            PrintColorLine("\n>> " + s, ConsoleColor.DarkGray);
        }

        static void PrintColorLine(string s, ConsoleColor c) {
            // Saves and restores the previous color, unlike the Print list methods, which leave it
            // White.
            ConsoleColor tmp = Console.ForegroundColor;
            Console.ForegroundColor = c;
            Console.WriteLine(s);
            Console.ForegroundColor = tmp;
        }

        /*
         * metody pro vypisovani listu
         * */
        public static void PrintUsers() {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("\n===USERS===");
            Console.ForegroundColor = ConsoleColor.White;
            // Enumerating the set runs a fresh database query on each call.
            foreach (var v in ctx.Users) {
                Console.WriteLine(v);
            }
        }

        public static void PrintScheduled() {
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.WriteLine("\n===SCHEDULED ITEMS===");
            Console.ForegroundColor = ConsoleColor.White;
            foreach (var v in ctx.ScheduledPayments) {
                Console.WriteLine(v);
            }
        }

        public static void PrintPayments() {
            Console.Title = "Výpis databáze";
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("===PAYMENTS===");
            Console.ForegroundColor = ConsoleColor.White;
            foreach (var v in ctx.Payments) {
                Console.WriteLine(v);
            }
        }
    }
}
