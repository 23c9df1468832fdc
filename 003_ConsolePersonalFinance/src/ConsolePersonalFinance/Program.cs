/*
 * Console demo that sets the Entity Framework initializer, then prints payments, users and
 * scheduled payments from one shared static context before deleting and adding users through
 * UserService. The initializer is set first in Main, before Scheduler or any query touches the
 * context, so it applies when the database is first used. Users are printed again after each
 * change, and the program waits for Enter before exiting.
 */
using PersonalFinance.Entity;
using System;

namespace PersonalFinance
{
    class Program
    {
        /// <summary>
        /// Created by the static initializer before Main runs and shared by UserService and every
        /// print method, so they all see the same tracked entities.
        /// </summary>
        public static EntityContext ctx = new EntityContext();
        public static UserService userService = new UserService(ctx);

        static void Main(string[] args)
        {
            System.Data.Entity.Database.SetInitializer<EntityContext>(new EntityContextInit());
            new Scheduler(ctx);


            PrintPayments();
            PrintUsers();
            PrintScheduled();

            PrintInfo("delete user vith ID=5");
            userService.DeleteUser(5);
            PrintUsers();

            PrintInfo("add two new users");
            userService.AddUser(new User("aarrgh") { Login = "Login1", Name = "Jmeno1", Lastname = "Prijmeni1", Sex = Sex.Male}  );
            userService.AddUser(new User("aarrgh") { Login = "Login2", Name = "Jmeno2", Lastname = "Prijmeni2", Sex = Sex.Female }  );
            PrintUsers();

            Console.ReadLine();
        }

        private static void PrintInfo(string s)
        {
            PrintColorLine("\n>> "+s,ConsoleColor.DarkGray);
        }

        private static void PrintColorLine(string s, ConsoleColor c)
        {
            // The previous color is restored so later output is not left dark gray.
            ConsoleColor oldc = Console.ForegroundColor;
            Console.ForegroundColor = c;
            Console.WriteLine(s);
            Console.ForegroundColor = oldc;
        }

        public static void PrintUsers()
        {
            // Unlike PrintColorLine, this leaves the console color White afterwards.
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("\n===USERS===");
            Console.ForegroundColor = ConsoleColor.White;
            // Enumerating the set queries the database, and each entity prints through its
            // ToString.
            foreach (var u in ctx.Users)
            {
                Console.WriteLine(u);                
            }
        }

        public static void PrintScheduled()
        {
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.WriteLine("\n===SCHEDULED ITEMS===");
            Console.ForegroundColor = ConsoleColor.White;
            foreach (var item in ctx.ScheduledPayments)
            {
                Console.WriteLine(item);
            }
        }

        public static void PrintPayments()
        {
            // PrintPayments is the only method that sets the window title, and Main calls it
            // first.
            Console.Title = "Výpis databáze";

            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("===PAYMENTS===");
            Console.ForegroundColor = ConsoleColor.White;
            foreach (var payment in ctx.Payments)
            {
                Console.WriteLine(payment);                
            }
        }


    }
}
