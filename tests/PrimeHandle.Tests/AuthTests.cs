using System.Collections.Generic;
using MivaTia.PrimeHandle;
using Xunit;

namespace MivaTia.PrimeHandle.Tests
{
    /// <summary>
    /// Auth without the users service
    /// </summary>
    public class AuthTests
    {
        [Fact]
        public void ExtractRolesDropsPrefixesAndBlanks()
        {
            List<string> roles = Auth.ExtractRoles("\nrole:webdav_admin; role:editor;;");

            Assert.Equal(new List<string> { "webdav_admin", "editor" }, roles);
        }
    }
}
