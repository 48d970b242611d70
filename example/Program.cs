using System;
using System.IO;
using System.Text;
using MivaTia.PrimeHandle;

namespace MivaTia.PrimeHandle.Example
{
    /// <summary>
    /// Checks a login, submits a document to the warehouse as new and prints its details
    /// </summary>
    public class Program
    {
        /// <summary>
        /// dotnet run --project example -- LOGIN PASSWORD FILE
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- LOGIN PASSWORD FILE");
                return;
            }
            StringBuilder error = new StringBuilder();
            if (!Auth.CheckUser(args[0], args[1], "Submitfile", error))
            {
                Console.WriteLine(error.ToString());
                return;
            }
            PrimeConnection connection = new PrimeConnection();
            ResultStruct submitted = connection.Submitfile(File.ReadAllBytes(args[2]), Path.GetFileName(args[2]), "new", "example submission", args[0]);
            Console.WriteLine("status: " + submitted.status);
            Console.WriteLine("message: " + submitted.statusMessage);
            Console.WriteLine("path: " + submitted.result);
            if (submitted.status == 1)
                Console.WriteLine("details: " + connection.GetDetails((string)submitted.result).result);
        }
    }
}
