/*
 * Computes 16-byte MD5 digests on the thread pool, from strings (UTF-8 encoded first) or from byte
 * arrays.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace com.galnotia.sw.core.system.security.cryptography
{
    public class MD5 : BaseClass
    {
        public MD5() : base()
        { }

        #region Static Methods
        public static async Task<byte[]> CreateAsync(string Input)
        {
            return await CreateAsync(Encoding.UTF8.GetBytes(Input));
        }

        public static async Task<byte[]> CreateAsync(byte[] Input)
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (System.Security.Cryptography.MD5 MD5Hash = System.Security.Cryptography.MD5.Create())
                    {
                        return MD5Hash.ComputeHash(Input);
                    }
                }
                catch (Exception)
                {
                    // Any failure inside the hashing, such as a null array, yields null instead of
                    // an exception. A null string fails earlier, in Encoding.UTF8.GetBytes,
                    // outside this catch.
                    return null;
                }
            });
        }
        #endregion
    }
}
