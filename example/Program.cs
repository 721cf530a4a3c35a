/*
 * Copies a file into the store named by a connection string, reads it back, and prints the MD5 of
 * the original and of the copy along with the count of files at the root. When four more arguments
 * are given, it also mails the read-back copy as an attachment through the given SMTP server.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using com.galnotia.sw.core.system.io;
using com.galnotia.sw.core.system.net;
using com.galnotia.sw.core.system.security.cryptography;

namespace example
{
    public class Program
    {
        // dotnet run --project example -- "<connection string>" <file> [<smtp host> <smtp port> <from> <to>]
        public static async Task Main(string[] Args)
        {
            DataProvider DataProvider = new DataProvider(Args[0]);
            string FileName = Path.GetFileName(Args[1]);
            byte[] Data = File.ReadAllBytes(Args[1]);

            await DataProvider.WriteAsync(FileName, Data);
            // Reading back under the same name as the write means matching hashes below show the
            // round trip kept the bytes.
            byte[] Copy = await DataProvider.ReadByteAsync(FileName);

            Console.WriteLine($"MD5 of { FileName }: { Convert.ToHexStringLower(await MD5.CreateAsync(Data)) }");
            Console.WriteLine($"MD5 of the copy read back: { Convert.ToHexStringLower(await MD5.CreateAsync(Copy)) }");
            Console.WriteLine($"Files at the root: { await DataProvider.FilesCountAsync("") }");

            // Args[2] to Args[5] are SMTP host, port, sender and recipient, so with fewer than six
            // arguments no mail is sent.
            if (Args.Length >= 6)
            {
                // Cc and Bcc are empty, the file name is the subject, the port goes in as a
                // string, and null fills the two arguments after the port.
                await Smtp.SendAsync(new[] { Args[5] }, new string[] { }, new string[] { }, Args[4], $"{ FileName }, as read back from the data provider.", FileName, Args[2], Args[3], null, null, new[] { new Smtp.SmtpAttachment { Data = Copy, Name = FileName } });

                Console.WriteLine($"Mailed { FileName } to { Args[5] } through { Args[2] }:{ Args[3] }.");
            }
        }
    }
}
