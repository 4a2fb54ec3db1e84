/*
 * Translates the string codes found in incoming JSON into the channel, webhook, attachment and
 * source enums. Each method matches the whole string, exactly and case-sensitively. Anything else,
 * including null, returns the enum's None member, so an unknown code never throws.
 */
namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class UmnicoUtils
    {
        /// <summary>
        /// Возвращает тип мессенджера
        /// </summary>
        /// <param name="channelType"></param>
        /// <returns></returns>
        public static ChannelType GetChannelType(string channelType)
        {
            // "telegram" gives ChannelType.telegram, while "Telegram" or "telegram " fall to None.
            switch (channelType)
            {
                case "fb_group": return ChannelType.fb_group;
                case "fb_messenger": return ChannelType.fb_messenger;
                case "vk_group": return ChannelType.vk_group;
                case "telebot": return ChannelType.telebot;
                case "whatsapp2": return ChannelType.whatsapp2;
                case "widget": return ChannelType.widget;
                case "telegram": return ChannelType.telegram;
                case "waba": return ChannelType.waba;
                case "instagramV3": return ChannelType.instagramV3;
                case "viber_bot": return ChannelType.viber_bot;
                case "ok": return ChannelType.ok;
                case "avito": return ChannelType.avito;
                case "mailbox": return ChannelType.mailbox;

                default:
                    return ChannelType.None;
            }
        }

        /// <summary>
        /// Возвращает тип вебхука
        /// </summary>
        /// <param name="webhookType"></param>
        /// <returns></returns>
        public static WebhookType GetWebhookType(string webhookType)
        {
            // Codes are dotted event names. "lead.changed.status" has its own case and is not a
            // prefix match on "lead.changed".
            switch (webhookType)
            {
                case "message.incoming": return WebhookType.MessageIncoming;
                case "message.outgoing": return WebhookType.MessageOutgoing;
                case "lead.created": return WebhookType.LeadCreated;
                case "lead.changed": return WebhookType.LeadChanged;
                case "lead.changed.status": return WebhookType.LeadChangedStatus;
                case "customer.created": return WebhookType.CustomerCreated;
                case "customer.changed": return WebhookType.CustomerChanged;
                case "integration.created": return WebhookType.IntegrationCreated;
                case "integration.removed": return WebhookType.IntegrationRemoved;
                default:
                    return WebhookType.None;
            }
        }

        /// <summary>
        /// Возвращает тип атачмента
        /// </summary>
        /// <param name="attachmentType"></param>
        /// <returns></returns>
        public static MessageAttachmentsType GetAttachmentsType(string attachmentType)
        {
            // "photo", "video" and "market" also appear in GetSourceType but map to a different
            // enum there. The caller must pick the method by the field being read.
            switch (attachmentType)
            {
                case "photo": return MessageAttachmentsType.photo;
                case "doc": return MessageAttachmentsType.doc;
                case "link": return MessageAttachmentsType.link;
                case "video": return MessageAttachmentsType.video;
                case "audio": return MessageAttachmentsType.audio;
                case "sticker": return MessageAttachmentsType.sticker;
                case "market": return MessageAttachmentsType.market;
                case "mail": return MessageAttachmentsType.mail;
                default:
                    return MessageAttachmentsType.None;
            }
        }

        /// <summary>
        /// Maps the kind of item a message came from. As in the other methods, unlisted or null
        /// codes give SourceType.None.
        /// </summary>
        public static SourceType GetSourceType(string sourceType)
        {
            switch (sourceType)
            {
                case "comment": return SourceType.comment;
                case "message": return SourceType.message;
                case "photo": return SourceType.photo;
                case "video": return SourceType.video;
                case "market": return SourceType.market;
                default:
                    return SourceType.None;
            }
        }
    }
}
