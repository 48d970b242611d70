/*
 * Runs Auth's role parsing and login checks against a users HTTP service on a local port and a
 * SQLite access table. UsersFixture rebuilds the table and grants methods to roles, then starts
 * the server. xUnit builds the fixture once and shares it across every AuthTests test. The outage
 * test stops that shared server, so it must restart it in its finally block. Otherwise the tests
 * that run after it would find no service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using MivaTia.PrimeHandle;
using MivaTia.PrimeHandle.Stubs;
using Xunit;

namespace MivaTia.PrimeHandle.Tests
{
    /// <summary>
    /// Starts the users stand-in on 127.0.0.1:18081 with stubs/users.txt, and makes the tests' access database
    /// from src/Data/access.sql
    /// </summary>
    public class UsersFixture : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can stop it and Start can replace it with a fresh instance.
        /// </summary>
        private UsersServer _server;

        public UsersFixture()
        {
            using (SqliteConnection connection = new SqliteConnection(Config.GetPrimeHandleAccess()))
            {
                connection.Open();
                SqliteCommand schema = connection.CreateCommand();
                // Dropping first lets the constructor run again on a database left by an earlier
                // run. The script from the output Data folder then recreates the table empty, so
                // the inserts below never add duplicate grants.
                schema.CommandText = "DROP TABLE IF EXISTS access; " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "access.sql"));
                schema.ExecuteNonQuery();
                // Each row is a (role, method) pair. GetLength(0) counts the rows, three here.
                string[,] grants = { { "webdav_member", "Submitfile" }, { "webdav_member", "Replacefile" }, { "webdav_admin", "Removefile" } };
                for (int i = 0; i < grants.GetLength(0); i++)
                {
                    SqliteCommand grant = connection.CreateCommand();
                    grant.CommandText = "INSERT INTO access (role, method) VALUES ($role, $method)";
                    grant.Parameters.AddWithValue("$role", grants[i, 0]);
                    grant.Parameters.AddWithValue("$method", grants[i, 1]);
                    grant.ExecuteNonQuery();
                }
            }
            // Starting last means any failing SQL step throws before a listener is opened.
            Start();
        }

        /// <summary>
        /// Starts the users stand-in anew
        /// </summary>
        public void Start()
        {
            // A new UsersServer on every call, so a restart after Stop never reuses the stopped
            // instance.
            _server = new UsersServer("http://127.0.0.1:18081/users/", Path.Combine(AppContext.BaseDirectory, "users.txt"));
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    /// <summary>
    /// Auth, alone and against the users stand-in
    /// </summary>
    public class AuthTests : IClassFixture<UsersFixture>
    {
        private UsersFixture _fixture;

        public AuthTests(UsersFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ExtractRolesDropsPrefixesAndBlanks()
        {
            // The input has a leading newline, "role:" prefixes, a space after a semicolon and
            // empty entries. Only the two names remain, in input order.
            List<string> roles = Auth.ExtractRoles("\nrole:webdav_admin; role:editor;;");

            Assert.Equal(new List<string> { "webdav_admin", "editor" }, roles);
        }

        [Fact]
        public void CheckUserAllowsWhatTheLoginsRolesAreGranted()
        {
            StringBuilder error = new StringBuilder();

            // One builder collects across all five calls. Allowed calls add nothing, so it is
            // empty until the first refusal, and EndsWith then checks the last refusal text.
            Assert.True(Auth.CheckUser("bob", "bob-pw", "Submitfile", error));
            Assert.True(Auth.CheckUser("alice", "alice-pw", "Removefile", error));
            Assert.Equal("", error.ToString());
            Assert.False(Auth.CheckUser("alice", "alice-pw", "Replacefile", error));
            Assert.False(Auth.CheckUser("bob", "bob-pw", "Removefile", error));
            Assert.EndsWith("User bob is not authorized to execute Removefile", error.ToString());
        }

        [Fact]
        public void CheckUserRefusesAWrongPasswordAsGuest()
        {
            StringBuilder error = new StringBuilder();

            // A wrong password gets the same not-authorized message as an ungranted method, not a
            // message of its own.
            Assert.False(Auth.CheckUser("bob", "wrong", "Submitfile", error));
            Assert.Equal("User bob is not authorized to execute Submitfile", error.ToString());
        }

        [Fact]
        public async Task CheckUserGivesUpSoonWhenTheServiceIsDown()
        {
            // Stops the shared server, so the service is unreachable for this call.
            _fixture.Dispose();
            try
            {
                // Runs on a pool thread so a hanging call cannot block the test. It also passes
                // null for the error builder.
                Task<bool> check = Task.Run(() => Auth.CheckUser("bob", "bob-pw", "Submitfile", null));

                // WhenAny returns whichever task finishes first. Same fails if the ten-second
                // delay wins, which bounds how long CheckUser may wait on a dead service.
                Assert.Same(check, await Task.WhenAny(check, Task.Delay(TimeSpan.FromSeconds(10))));
                Assert.False(await check);
            }
            finally
            {
                _fixture.Start();
            }
        }

        [Fact]
        public void GetUserRolesReturnsTheServiceRoles()
        {
            Assert.Equal(new List<string> { "editor", "reviewer" }, Auth.GetUserRoles("bob", "bob-pw"));
            // For this login the result is an empty list rather than null.
            Assert.Empty(Auth.GetUserRoles("carol", "carol-pw"));
        }
    }
}
