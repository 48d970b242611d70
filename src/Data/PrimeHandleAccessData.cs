using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace MivaTia.PrimeHandle.Data
{
    /// <summary>
    /// Reads the access table (role, method) of the access database
    /// </summary>
    public class PrimeHandleAccessData
    {
        /// <summary>
        /// Checks if one of the roles is allowed to execute the method
        /// </summary>
        /// <param name="roles">the roles of the login</param>
        /// <param name="method">method name</param>
        /// <returns>true if the access table has a row for the method and one of the roles</returns>
        public bool CanExecuteMethod(List<string> roles, string method)
        {
            using (SqliteConnection connection = new SqliteConnection(Config.GetPrimeHandleAccess()))
            {
                connection.Open();
                foreach (string role in roles)
                {
                    SqliteCommand command = connection.CreateCommand();
                    command.CommandText = "SELECT COUNT(*) FROM access WHERE role = $role AND method = $method";
                    command.Parameters.AddWithValue("$role", role);
                    command.Parameters.AddWithValue("$method", method);
                    if ((long)command.ExecuteScalar() > 0)
                        return true;
                }
            }
            return false;
        }
    }
}
