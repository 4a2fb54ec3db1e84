/*
 * Drives the mailbox client factory against an IMAP listener that the test runs on the loopback
 * address. The first test checks that an unseen statement mail is found, read with its encoded
 * headers and HTML body, and flagged as seen. The second checks that a wrong password or an
 * unknown service name fails. The factory's host, port and SSL settings are static, so each test
 * instance saves them and Dispose restores them. ImapListener holds the mailbox state that tests
 * fill beforehand and inspect afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DRADELIN.Base.Imap;
using S22.Imap;
using Xunit;

namespace Back.Tests.Base.Integration
{
    /// <summary>
    /// The bank-statement import reads its mailbox through ImapFactory: it opens the session, asks for the unseen
    /// messages, reads them and marks a processed one as seen. Here the mailbox is a small IMAP listener on 127.0.0.1.
    /// </summary>
    public class ImapImportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test restores the values it found.
        /// </summary>
        private readonly string host = ImapFactory.YandexImapHost;
        private readonly int port = ImapFactory.YandexImapPort;
        private readonly bool ssl = ImapFactory.YandexImapSsl;

        public void Dispose()
        {
            ImapFactory.YandexImapHost = host;
            ImapFactory.YandexImapPort = port;
            ImapFactory.YandexImapSsl = ssl;
        }

        [Fact]
        public void ImportReadsTheUnseenStatementMailAndMarksItSeen()
        {
            // The headers use base64 encoded words and the body is base64, so the client must
            // decode both before the Cyrillic checks below can match.
            var statement = "From: =?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("СберБизнес")) + "?= <SberBusiness@sberbank.ru>\r\n" +
                            "To: import@example.org\r\n" +
                            "Subject: =?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Выписка по счету 40702810")) + "?=\r\n" +
                            "MIME-Version: 1.0\r\n" +
                            "Content-Type: text/html; charset=utf-8\r\n" +
                            "Content-Transfer-Encoding: base64\r\n\r\n" +
                            Convert.ToBase64String(Encoding.UTF8.GetBytes("<html><body><a href=\"http://127.0.0.1/st.zip\">Скачать выписку</a></body></html>")) + "\r\n";
            var seenBefore = "From: other@example.org\r\nSubject: old\r\nContent-Type: text/plain\r\n\r\nold\r\n";

            using (var server = new ImapListener("import@example.org", "secret"))
            {
                // Message 1 is already seen and message 2 is not, so a search for unseen mail must
                // return only UID 2.
                server.Messages[1] = seenBefore;
                server.Seen.Add(1);
                server.Messages[2] = statement;
                ImapFactory.YandexImapHost = "127.0.0.1";
                ImapFactory.YandexImapPort = server.Port;
                ImapFactory.YandexImapSsl = false;

                using (var client = ImapFactory.GetImapClient("Яндекс.Почта", "import@example.org", "secret"))
                {
                    var unseen = client.Search(SearchCondition.Unseen()).ToArray();
                    Assert.Equal(new uint[] { 2 }, unseen);

                    var message = client.GetMessages(unseen).Single();
                    Assert.Equal("SberBusiness@sberbank.ru", message.From.Address);
                    Assert.Contains("Выписка по счету", message.Subject);
                    Assert.True(message.IsBodyHtml);
                    Assert.Contains("Скачать выписку", message.Body);

                    // The listener's STORE handling adds UID 2 to Seen, and the assertion after
                    // the session checks it.
                    client.SetMessageFlags(unseen[0], "INBOX", MessageFlag.Seen);
                }

                // The listener records command names in upper case, with UID joined to its
                // subcommand, so a plain LOGIN entry shows which command the client used to sign
                // in.
                Assert.Contains("LOGIN", server.Commands);
                Assert.Contains(2u, server.Seen);
            }
        }

        [Fact]
        public void WrongPasswordAndUnknownMailServiceFail()
        {
            using (var server = new ImapListener("import@example.org", "secret"))
            {
                ImapFactory.YandexImapHost = "127.0.0.1";
                ImapFactory.YandexImapPort = server.Port;
                ImapFactory.YandexImapSsl = false;

                // ThrowsAny is used because the client library chooses the exception type; the
                // listener only answers NO to the wrong password.
                Assert.ThrowsAny<Exception>(() => ImapFactory.GetImapClient("Яндекс.Почта", "import@example.org", "wrong"));
                // Throws requires the exact Exception type, not a subclass.
                var unknown = Assert.Throws<Exception>(() => ImapFactory.GetImapClient("Почта", "import@example.org", "secret"));
                Assert.Contains("Неизвестный тип почтового сервиса", unknown.Message);
            }
        }

        /// <summary>
        /// One mailbox (INBOX) served over plain IMAP4rev1: LOGIN, LIST, SELECT, UID SEARCH UNSEEN, UID FETCH BODY[],
        /// UID STORE of flags, LOGOUT. Message sequence numbers equal the UIDs.
        /// </summary>
        private sealed class ImapListener : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which is read back after Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly string login;
            private readonly string password;

            public SortedDictionary<uint, string> Messages { get; } = new SortedDictionary<uint, string>();
            public HashSet<uint> Seen { get; } = new HashSet<uint>();
            public List<string> Commands { get; } = new List<string>();
            public int Port { get; }

            public ImapListener(string login, string password)
            {
                this.login = login;
                this.password = password;
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // A background thread does not keep the test process alive while it waits in
                // accept.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // Stopping the listener makes the pending AcceptTcpClient throw, which ends the
                // Serve loop.
                listener.Stop();
            }

            private void Serve()
            {
                // Clients are served one at a time, so a second connection waits until the current
                // session ends.
                while (true)
                {
                    TcpClient tcp;
                    try { tcp = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    // IO and disposal errors end only the current session, and the connection is
                    // closed in every case.
                    try { Session(tcp); }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                    finally { tcp.Close(); }
                }
            }

            private void Session(TcpClient tcp)
            {
                var stream = tcp.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                Action<string> send = text =>
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    stream.Write(bytes, 0, bytes.Length);
                };
                // The server speaks first with a greeting before it reads any command.
                send("* OK IMAP4rev1 ready\r\n");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var words = Words(line);
                    // A line without both a tag and a command gets no reply.
                    if (words.Count < 2)
                        continue;
                    var tag = words[0];
                    var command = words[1].ToUpperInvariant();
                    // For UID commands the subcommand is the third word, so the arguments start at
                    // index 3, which is what FETCH and STORE read.
                    if (command == "UID" && words.Count > 2)
                        command = "UID " + words[2].ToUpperInvariant();
                    // The session runs on the listener thread while the tests read this list from
                    // their own thread.
                    lock (Commands) Commands.Add(command);
                    switch (command)
                    {
                        case "CAPABILITY":
                            send("* CAPABILITY IMAP4rev1\r\n" + tag + " OK CAPABILITY completed\r\n");
                            break;
                        case "LOGIN":
                            // Words strips the quotes, so quoted and bare credentials compare the
                            // same way; a missing argument is treated as wrong credentials.
                            if (words.Count > 3 && words[2] == login && words[3] == password)
                                send(tag + " OK LOGIN completed\r\n");
                            else
                                send(tag + " NO [AUTHENTICATIONFAILED] Invalid credentials\r\n");
                            break;
                        case "LIST":
                            if (line.IndexOf("INBOX", StringComparison.OrdinalIgnoreCase) >= 0)
                                send("* LIST (\\HasNoChildren) \"/\" INBOX\r\n");
                            else
                                send("* LIST (\\Noselect) \"/\" \"\"\r\n");
                            send(tag + " OK LIST completed\r\n");
                            break;
                        case "SELECT":
                        case "EXAMINE":
                            // EXISTS is the message count because sequence numbers equal UIDs.
                            // UIDNEXT is the highest UID plus one, or 1 when the mailbox is empty;
                            // messages 1 and 2 give EXISTS 2 and UIDNEXT 3.
                            send("* " + Messages.Count + " EXISTS\r\n* 0 RECENT\r\n* FLAGS (\\Seen)\r\n* OK [PERMANENTFLAGS (\\Seen)] ok\r\n" +
                                 "* OK [UIDVALIDITY 1] ok\r\n* OK [UIDNEXT " + (Messages.Keys.DefaultIfEmpty(0u).Max() + 1) + "] ok\r\n" +
                                 tag + " OK [READ-WRITE] SELECT completed\r\n");
                            break;
                        case "UID SEARCH":
                            // Every search gets the unseen answer whatever its criteria. With
                            // messages 1 and 2 and message 1 seen, the reply is "* SEARCH 2".
                            send("* SEARCH" + string.Concat(Messages.Keys.Where(x => !Seen.Contains(x)).Select(x => " " + x)) + "\r\n" + tag + " OK SEARCH completed\r\n");
                            break;
                        case "UID FETCH":
                            // Bodies are sent as literals. The size in braces is the UTF-8 byte
                            // count, not the character count, and Cyrillic letters take two bytes
                            // each.
                            foreach (var uid in Uids(words[3]))
                            {
                                var body = Encoding.UTF8.GetBytes(Messages[uid]);
                                send("* " + uid + " FETCH (UID " + uid + " BODY[] {" + body.Length + "}\r\n");
                                stream.Write(body, 0, body.Length);
                                send(")\r\n");
                            }
                            send(tag + " OK FETCH completed\r\n");
                            break;
                        case "UID STORE":
                            foreach (var uid in Uids(words[3]))
                            {
                                // words[4] is the store operation: FLAGS, +FLAGS or -FLAGS. The
                                // flag list is then searched for in the whole line.
                                var what = words[4].ToUpperInvariant();
                                var seen = line.IndexOf("\\Seen", StringComparison.OrdinalIgnoreCase) >= 0;
                                // -FLAGS removes Seen. +FLAGS, or a replacement that names \Seen,
                                // adds it. A replacement without \Seen clears it.
                                if (what.StartsWith("-"))
                                {
                                    if (seen) Seen.Remove(uid);
                                }
                                else if (what.StartsWith("+") || seen)
                                {
                                    if (seen) Seen.Add(uid);
                                }
                                else
                                {
                                    Seen.Remove(uid);
                                }
                            }
                            send(tag + " OK STORE completed\r\n");
                            break;
                        case "LOGOUT":
                            send("* BYE logging out\r\n" + tag + " OK LOGOUT completed\r\n");
                            // Returning ends the session; Serve then closes the connection and
                            // waits for the next client.
                            return;
                        default:
                            // Any other command is acknowledged and changes nothing.
                            send(tag + " OK " + command + " completed\r\n");
                            break;
                    }
                }
            }

            /// <summary>
            /// Expands a UID set such as "1:*" or "2,3:1" into the stored UIDs it covers. "*" is
            /// the highest stored UID, a reversed range is ordered with Min and Max, and UIDs that
            /// are not stored are skipped. With messages 1 and 2, "2:*" yields only 2.
            /// </summary>
            private IEnumerable<uint> Uids(string set)
            {
                foreach (var part in set.Split(','))
                {
                    var range = part.Split(':');
                    var from = range[0] == "*" ? Messages.Keys.Max() : uint.Parse(range[0]);
                    var to = range.Length > 1 ? (range[1] == "*" ? Messages.Keys.Max() : uint.Parse(range[1])) : from;
                    foreach (var uid in Messages.Keys.Where(x => x >= Math.Min(from, to) && x <= Math.Max(from, to)))
                        yield return uid;
                }
            }

            /// <summary>
            /// Splits a command line on spaces. A double-quoted run counts as one word with its
            /// quotes dropped, and a backslash inside it keeps the next character as is, so a LOGIN
            /// line with a quoted user and password gives tag, LOGIN, user and password.
            /// </summary>
            private static List<string> Words(string line)
            {
                var words = new List<string>();
                var i = 0;
                while (i < line.Length)
                {
                    if (line[i] == ' ') { i++; continue; }
                    var word = new StringBuilder();
                    if (line[i] == '"')
                    {
                        for (i++; i < line.Length && line[i] != '"'; i++)
                        {
                            if (line[i] == '\\' && i + 1 < line.Length) i++;
                            word.Append(line[i]);
                        }
                        // This steps over the closing quote; at an unterminated quote it moves
                        // past the end, which ends the outer loop.
                        i++;
                    }
                    else
                    {
                        for (; i < line.Length && line[i] != ' '; i++)
                            word.Append(line[i]);
                    }
                    words.Add(word.ToString());
                }
                return words;
            }
        }
    }
}
