/*
 * Maps promo code types to Russian display labels; any value without a case, including None,
 * yields an empty string.
 */
namespace DRADELIN.Base.Money.PromoCode
{
    public static class PromoCodeTypeExtention
    {
        public static string ToBaseViewRepresentation(this PromoCodeType instance)
        {
            switch (instance)
            {
                case PromoCodeType.DiscountPlus:
                    return "Добавить скидку";
                case PromoCodeType.DiscountSet:
                    return "Установить скидку";
                case PromoCodeType.ClientBonus:
                    return "Пополнение бонусов клиента";
                default:
                    return "";
            }
        }
    }
}
