/*
 * Round-trips a prolongation entry through its Xml property and its string constructor, checking
 * that texts holding ampersands and quotes come back unchanged.
 */
using System;
using RennoLio;
using Xunit;

namespace Back.Tests.CommonXL
{
    /// <summary>
    /// A prolongation entry written to its XML and read back.
    /// </summary>
    public class ProlongationInfoTests
    {
        [Fact]
        public void Xml_WithAmpersandsAndQuotes_ReadsBackTheSameTexts()
        {
            var written = new Dogovor.ProlongationInfo
            {
                ProngationDate = new DateTime(2024, 3, 1),
                ProlongationToDate = new DateTime(2024, 3, 31),
                ProlongationUserId = 7,
                ProlongationUserName = "Иванов",
                Title = "Продление \"30 дней\" & скидка",
                Comment = "Звонок клиенту & письмо",
                ActionsDiscountComment = "Акция весна & лето"
            };

            // The constructor takes the string produced by Xml, and the read-back entry must
            // report IsValid.
            var read = new Dogovor.ProlongationInfo(written.Xml);

            Assert.True(read.IsValid);
            // Title holds both a double quote and an ampersand, the characters that XML text must
            // escape.
            Assert.Equal(written.Title, read.Title);
            Assert.Equal(written.Comment, read.Comment);
            Assert.Equal(written.ActionsDiscountComment, read.ActionsDiscountComment);
        }
    }
}
