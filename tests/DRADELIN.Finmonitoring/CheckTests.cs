/*
 * Tests the financial-monitoring client. CatalogRecord.ParseCatalog reads a catalogue XML file of
 * persons and organisations. Check logs on and downloads the active list from a LocalServer that
 * imitates the site's login page, login answer, home page and download. Every file is written to a
 * new temporary path.
 */
using System;
using System.IO;
using System.Linq;
using DRADELIN.Finmonitoring;
using DRADELIN.Finmonitoring.Classes;
using Back.Tests.Libs;
using Xunit;

namespace Back.Tests.Finmonitoring
{
    public class CheckTests
    {
        /// <summary>
        /// Holds one person (ФЛ) with a name, birth date and ИНН, and one organisation (ЮЛ) with a
        /// name, ИНН and ОГРН; ДатаПеречня carries the edition date.
        /// </summary>
        private const string Catalogue =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<Перечень><ДатаПеречня>2026-12-01</ДатаПеречня><АктуальныйПеречень>" +
            "<Субъект><ИдСубъекта>101</ИдСубъекта><ФЛ><ФИО>ИВАНОВ ИВАН ИВАНОВИЧ</ФИО><ДатаРождения>1980-02-03</ДатаРождения><ИНН>770000000001</ИНН></ФЛ></Субъект>" +
            "<Субъект><ИдСубъекта>102</ИдСубъекта><ЮЛ><Наименование>ООО \"ПРИМЕР\"</Наименование><ИНН>7700000002</ИНН><ОГРН>1027700000002</ОГРН></ЮЛ></Субъект>" +
            "</АктуальныйПеречень></Перечень>";

        /// <summary>
        /// Writes to a new Guid-named file, so tests never share a file, and the file is left in
        /// the temp folder.
        /// </summary>
        private static string WriteTemp(string content)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void ParseCatalogReadsEditionDateAndSubjects()
        {
            var list = CatalogRecord.ParseCatalog(WriteTemp(Catalogue), RosFinCatalogType.Terror, out var current, out var error);

            Assert.Equal("", error);
            // The date 2026-12-01 comes back as "01.12.2026" in TerroristCatalogNumber.
            Assert.Equal("01.12.2026", current.TerroristCatalogNumber);
            Assert.Equal(RosFinCatalogType.Terror, current.CatalogType);
            Assert.Equal(2, list.Count);
            // IsPerson depends on whether the subject holds ФЛ or ЮЛ.
            Assert.True(list[0].IsPerson);
            Assert.Equal("ИВАНОВ ИВАН ИВАНОВИЧ", list[0].Name);
            // BirthDate keeps the text exactly as written in the file.
            Assert.Equal("1980-02-03", list[0].BirthDate);
            Assert.False(list[1].IsPerson);
            Assert.Equal("ООО \"ПРИМЕР\"", list[1].Name);
            Assert.Equal("1027700000002", list[1].Ogrn);
        }

        [Fact]
        public void ParseCatalogReportsMalformedFile()
        {
            // Unclosed tags give a null list and a null edition, plus an error starting with "xml
            // parse fail".
            var list = CatalogRecord.ParseCatalog(WriteTemp("<Перечень><Субъект>"), RosFinCatalogType.Terror, out var current, out var error);

            Assert.Null(list);
            Assert.Null(current);
            Assert.StartsWith("xml parse fail", error);
        }

        [Fact]
        public void LogonThenDownloadActiveList()
        {
            using (var server = new LocalServer(request =>
            {
                // The query is cut off, so only the path decides the reply.
                var path = request.PathAndQuery.Split('?')[0];
                if (path == "/account/login" && request.Method == "GET")
                    return LocalServer.Reply(200, "<title>Вход в личный кабинет</title>");
                // Any non-GET login request is taken as the credentials post, and the reply
                // depends on whether its body carries the password "secret".
                if (path == "/account/login")
                    return LocalServer.Reply(200, request.Body.Contains("\"Password\":\"secret\"")
                        ? "{\"IsAuthenticated\":true,\"RedirectUrl\":\"/Home\"}"
                        : "{\"IsAuthenticated\":false,\"Message\":\"Неверный пароль\"}");
                if (path == "/Home")
                    return LocalServer.Reply(200, "<title>РФМ. Личный кабинет</title>");
                if (path == "/XmlCatalogDownload/GetActiveMvk")
                    return LocalServer.Reply(200, Catalogue);
                return LocalServer.Reply(200, "{}");
            }))
            {
                Check.BaseUrl = server.BaseUrl;
                var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);

                // A wrong password gives no session, and the error is the server's Message.
                Assert.Null(Check.Logon("user", "wrong", folder, out var refused));
                Assert.Equal("Неверный пароль", refused);

                var session = Check.Logon("user", "secret", folder, out var error);
                Assert.Equal("", error);

                // MoneyBlock is downloaded from GetActiveMvk, and the edition is still read from
                // ДатаПеречня.
                var list = session.GetList(RosFinCatalogType.MoneyBlock, folder, out var current);

                Assert.Equal("", session.LastError);
                Assert.Equal(2, list.Count);
                Assert.Equal(RosFinCatalogType.MoneyBlock, current.CatalogType);
                Assert.Equal("01.12.2026", current.TerroristCatalogNumber);
                // The download is a GET that asks for type=xml.
                Assert.Contains(server.Requests, r => r.Method == "GET" && r.PathAndQuery.StartsWith("/XmlCatalogDownload/GetActiveMvk?type=xml"));
            }
        }
    }
}
