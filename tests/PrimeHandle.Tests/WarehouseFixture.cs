using System;
using System.IO;
using System.Text;
using MivaTia.PrimeHandle;
using MivaTia.PrimeHandle.Stubs;
using Xunit;

namespace MivaTia.PrimeHandle.Tests
{
    /// <summary>
    /// Starts the warehouse stand-in on 127.0.0.1:18080 over a fresh copy of stubs/warehouse
    /// </summary>
    public class WarehouseFixture : IDisposable
    {
        private WarehouseServer _server;

        public WarehouseFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "warehouse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "warehouse")))
                File.Copy(file, Path.Combine(Root, Path.GetFileName(file)));
            _server = new WarehouseServer("http://127.0.0.1:18080/", Root, "tester", "tester-pw");
            _server.Start();
        }

        /// <summary>
        /// The stand-in's storage folder
        /// </summary>
        public string Root { get; private set; }

        /// <summary>
        /// Puts a document on the warehouse, creating its folder
        /// </summary>
        public static void Put(PrimeConnection connection, string path, string xml)
        {
            connection.CreateDir(Path.GetDirectoryName(path));
            Assert.Equal(1, connection.Upload1(Encoding.UTF8.GetBytes(xml), path).status);
        }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("Warehouse")]
    public class WarehouseCollection : ICollectionFixture<WarehouseFixture>
    {
    }
}
