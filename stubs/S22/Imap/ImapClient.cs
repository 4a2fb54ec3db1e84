// Replacement for S22.Imap (the IMAP client library; no registry serves it), with only the members the code calls:
// ImapClient (connect, Login, Search, GetMessages, SetMessageFlags, Dispose), AuthMethod, SearchCondition.Unseen and
// MessageFlag. The IMAP work is handed on to MailKit; the messages are given back as System.Net.Mail.MailMessage,
// as S22.Imap gives them: the first text part is the body, further text parts are alternate views, and the other
// parts are attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.Security;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace S22.Imap
{
    /// <summary>
    /// How to log in.
    /// </summary>
    public enum AuthMethod
    {
        /// <summary>The strongest mechanism the server offers.</summary>
        Auto,
        /// <summary>The plain IMAP LOGIN command.</summary>
        Login
    }

    /// <summary>
    /// IMAP message flags.
    /// </summary>
    public enum MessageFlag
    {
        Seen,
        Answered,
        Flagged,
        Deleted,
        Draft,
        Recent
    }

    /// <summary>
    /// A search criterion of the IMAP SEARCH command.
    /// </summary>
    public class SearchCondition
    {
        internal SearchQuery Query { get; private set; }

        private SearchCondition(SearchQuery query)
        {
            Query = query;
        }

        /// <summary>
        /// Messages that do not have the \Seen flag.
        /// </summary>
        public static SearchCondition Unseen()
        {
            return new SearchCondition(SearchQuery.NotSeen);
        }
    }

    /// <summary>
    /// An IMAP session: connects on creation, works on the default mailbox (INBOX) unless another is named.
    /// </summary>
    public class ImapClient : IDisposable
    {
        private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();

        /// <summary>
        /// The mailbox used when a method gets no mailbox name.
        /// </summary>
        public string DefaultMailbox { get; set; } = "INBOX";

        /// <summary>
        /// Connects to hostname:port, over SSL when ssl is true; validate (when given) checks the server certificate.
        /// </summary>
        public ImapClient(string hostname, int port = 143, bool ssl = false, RemoteCertificateValidationCallback validate = null)
        {
            if (validate != null)
            {
                client.ServerCertificateValidationCallback = validate;
            }

            client.Connect(hostname, port, ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        /// <summary>
        /// Logs in; AuthMethod.Login uses the IMAP LOGIN command, Auto the best SASL mechanism the server offers.
        /// </summary>
        public void Login(string username, string password, AuthMethod method)
        {
            if (method == AuthMethod.Login)
            {
                client.AuthenticationMechanisms.Clear();
            }

            client.Authenticate(username, password);
        }

        /// <summary>
        /// UIDs of the messages of the mailbox that meet the criteria.
        /// </summary>
        public IEnumerable<uint> Search(SearchCondition criteria, string mailbox = null)
        {
            var folder = Open(mailbox);
            return folder.Search(criteria.Query).Select(x => x.Id).ToList();
        }

        /// <summary>
        /// The messages of the given UIDs; when seen is true they get the \Seen flag, as fetching a body does in IMAP.
        /// </summary>
        public IEnumerable<MailMessage> GetMessages(IEnumerable<uint> uids, bool seen = true, string mailbox = null)
        {
            var folder = Open(mailbox);
            var result = new List<MailMessage>();
            foreach (var uid in uids)
            {
                var mime = folder.GetMessage(new UniqueId(uid));
                if (seen)
                {
                    folder.AddFlags(new UniqueId(uid), MessageFlags.Seen, true);
                }

                result.Add(ToMailMessage(mime));
            }

            return result;
        }

        /// <summary>
        /// Sets the flags of the message of the given UID to exactly these flags.
        /// </summary>
        public void SetMessageFlags(uint uid, string mailbox, params MessageFlag[] flags)
        {
            var folder = Open(mailbox);
            var value = MessageFlags.None;
            foreach (var flag in flags)
            {
                switch (flag)
                {
                    case MessageFlag.Seen: value |= MessageFlags.Seen; break;
                    case MessageFlag.Answered: value |= MessageFlags.Answered; break;
                    case MessageFlag.Flagged: value |= MessageFlags.Flagged; break;
                    case MessageFlag.Deleted: value |= MessageFlags.Deleted; break;
                    case MessageFlag.Draft: value |= MessageFlags.Draft; break;
                    case MessageFlag.Recent: value |= MessageFlags.Recent; break;
                }
            }

            folder.SetFlags(new UniqueId(uid), value, true);
        }

        /// <summary>
        /// Logs out and closes the connection.
        /// </summary>
        public void Dispose()
        {
            if (client.IsConnected)
            {
                client.Disconnect(true);
            }

            client.Dispose();
        }

        private IMailFolder Open(string mailbox)
        {
            var name = mailbox ?? DefaultMailbox;
            var folder = string.Equals(name, "INBOX", StringComparison.OrdinalIgnoreCase) ? client.Inbox : client.GetFolder(name);
            if (!folder.IsOpen || folder.Access != FolderAccess.ReadWrite)
            {
                folder.Open(FolderAccess.ReadWrite);
            }

            return folder;
        }

        private static MailMessage ToMailMessage(MimeMessage mime)
        {
            var message = new MailMessage();
            var from = mime.From.Mailboxes.FirstOrDefault();
            if (from != null)
            {
                message.From = new MailAddress(from.Address, from.Name ?? "");
            }

            foreach (var to in mime.To.Mailboxes)
            {
                message.To.Add(new MailAddress(to.Address, to.Name ?? ""));
            }

            foreach (var cc in mime.Cc.Mailboxes)
            {
                message.CC.Add(new MailAddress(cc.Address, cc.Name ?? ""));
            }

            message.Subject = mime.Subject ?? "";

            var hasBody = false;
            foreach (var part in mime.BodyParts.OfType<MimePart>())
            {
                var text = part as TextPart;
                if (text != null && !part.IsAttachment)
                {
                    if (!hasBody)
                    {
                        message.Body = text.Text;
                        message.IsBodyHtml = text.IsHtml;
                        message.BodyEncoding = Encoding.UTF8;
                        hasBody = true;
                    }
                    else
                    {
                        message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(text.Text, Encoding.UTF8, part.ContentType.MimeType));
                    }

                    continue;
                }

                var content = new MemoryStream();
                part.Content?.DecodeTo(content);
                content.Position = 0;
                message.Attachments.Add(new System.Net.Mail.Attachment(content, part.FileName ?? "", part.ContentType.MimeType));
            }

            return message;
        }
    }
}
