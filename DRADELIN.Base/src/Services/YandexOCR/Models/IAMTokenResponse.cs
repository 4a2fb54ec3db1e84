/*
 * Holds an IAM token string together with the time at which it expires.
 */
using System;
namespace DRADELIN.Base.Services.YandexOCR.Models
{
    public class IAMTokenResponse
    {
        public string iamToken { get; set; }
        public DateTime expiresAt { get; set; }
    }
}
