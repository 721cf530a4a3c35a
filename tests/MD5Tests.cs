/*
 * Checks that MD5.CreateAsync on the string "abc" returns the known digest, compared as lowercase
 * hex.
 */
using System;
using System.Threading.Tasks;
using com.galnotia.sw.core.system.security.cryptography;
using Xunit;

namespace com.galnotia.sw.core.tests
{
    public class MD5Tests
    {
        [Fact]
        public async Task HashesAString()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Convert.ToHexStringLower(await MD5.CreateAsync("abc")));
        }
    }
}
