using System;
using System.IO;
using System.Threading;

namespace MivaTia.PrimeHandle.Stubs
{
    /// <summary>
    /// Starts the stand-ins for the servers that can't be had here, and runs until stopped
    /// </summary>
    public class Program
    {
        /// <summary>
        /// dotnet run --project stubs -- STORAGE_FOLDER
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project stubs -- STORAGE_FOLDER");
                return;
            }
            new WarehouseServer("http://127.0.0.1:8080/", args[0], "warehouse", "warehouse").Start();
            Console.WriteLine("warehouse stand-in on http://127.0.0.1:8080/ serving " + args[0]);
            new UsersServer("http://127.0.0.1:8081/users/", Path.Combine(AppContext.BaseDirectory, "users.txt")).Start();
            Console.WriteLine("users stand-in on http://127.0.0.1:8081/users");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
