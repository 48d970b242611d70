using System.Configuration;

namespace MivaTia.PrimeHandle
{
    /// <summary>
    /// Reads the settings of the host program's App.config
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Gets the setting stored under the given key in appSettings
        /// </summary>
        /// <param name="key">the setting's key</param>
        /// <returns>the setting's value, or null if there is none</returns>
        private static string Get(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Gets the name of the warehouse server
        /// </summary>
        public static string GetPrimeServer()
        {
            return Get("PrimeServer");
        }

        /// <summary>
        /// Gets the URL protocol of the warehouse: http; https
        /// </summary>
        public static string GetPrimeProtocol()
        {
            return Get("PrimeProtocol");
        }

        /// <summary>
        /// Gets the URL host of the warehouse
        /// </summary>
        public static string GetPrimeHost()
        {
            return Get("PrimeHost");
        }

        /// <summary>
        /// Gets the URL port of the warehouse
        /// </summary>
        public static string GetPrimePort()
        {
            return Get("PrimePort");
        }

        /// <summary>
        /// Gets the warehouse login
        /// </summary>
        public static string GetWarehouseLogin()
        {
            return Get("WarehouseLogin");
        }

        /// <summary>
        /// Gets the warehouse password
        /// </summary>
        public static string GetWarehousePassword()
        {
            return Get("WarehousePassword");
        }

        /// <summary>
        /// Gets the WebDAV root of the warehouse
        /// </summary>
        public static string GetWebDavRoot()
        {
            return Get("WebDavRoot");
        }

        /// <summary>
        /// Gets the warehouse's index catalog
        /// </summary>
        public static string GetIndexCatalog()
        {
            return Get("IndexCatalog");
        }

        /// <summary>
        /// Gets the URL of the users service
        /// </summary>
        public static string GetDrupalUsersUrl()
        {
            return Get("DrupalUsersUrl");
        }

        /// <summary>
        /// Gets the connection string of the access database
        /// </summary>
        public static string GetPrimeHandleAccess()
        {
            return ConfigurationManager.ConnectionStrings["PrimeHandleAccess"].ConnectionString;
        }
    }
}
