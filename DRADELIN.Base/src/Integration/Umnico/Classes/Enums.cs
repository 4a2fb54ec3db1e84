/*
 * Four enums for channel, source, attachment and webhook kinds. Each starts with None, so None is
 * 0 and is the default value. The rest number implicitly in declaration order, so adding a member
 * anywhere but the end changes the values after it.
 */
namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public enum ChannelType
    {
        None,
        fb_group,
        fb_messenger,
        vk_group,
        telebot,
        whatsapp2,
        widget,
        telegram,
        waba,
        instagramV3,
        viber_bot,
        ok,
        avito,
        mailbox
    }

    public enum SourceType
    {
        None,
        comment,
        message,
        photo,
        video,
        market
    }

    public enum MessageAttachmentsType
    {
        None,
        photo,
        doc,
        link,
        video,
        audio,
        sticker,
        market,
        mail
    }


    public enum WebhookType
    {
        None,
        MessageIncoming,
        MessageOutgoing,
        LeadCreated,
        LeadChanged,
        LeadChangedStatus,
        CustomerCreated,
        CustomerChanged,
        IntegrationCreated,
        IntegrationRemoved
    }
}
