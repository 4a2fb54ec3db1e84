using System;
using System.IO;
using System.Linq;
using System.Text;
using DRADELIN.Base.Import;
using Xunit;

namespace Back.Tests.Base.Integration
{
    /// <summary>
    /// The client import reads a semicolon-separated file in code page 1251, one client a row, and turns each row
    /// into a client card before anything is written to the database.
    /// </summary>
    public class ClientImportTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();

        public void Dispose() => File.Delete(file);

        [Fact]
        public void ALicenceDateWithATwoDigitYearIsRead()
        {
            File.WriteAllText(file, "name;voddate\r\nИванов Иван Иванович;05.03.19\r\n", Encoding.GetEncoding(1251));

            var client = AprokCommonImportHelper.ImportClients(file, "test", 1, 1, false, false, false).Single();

            Assert.Equal(new DateTime(2019, 3, 5), client.DriverLicenceInfo.Date);
        }
    }
}
