/*
 * Wraps a core item holding one investment sum and exposes its stored fields as typed long
 * properties. Each property reads or writes a named field (dogId, state, percentSumm, payId,
 * investorId, summ) through the CoreValues base. InvestorSummItemFactory.SaveInvestorSumm sets
 * these properties and then calls Update. StateTitle turns the state code into a Russian label,
 * Investor looks the investor up in the shared cache, and ToDto copies the stored values into an
 * InvestorSummDto.
 */
using DRADELIN.Base.Common.CoreLink;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Investors
{
    public class InvestorSumm : CoreValues
    {
        public InvestorSumm(Item item) : base(item)
        {

        }

        /// <summary>
        /// Идентификатор сделки
        /// </summary>
        public long DogovorId
        {
            get
            {
                return GetLongPropertyValue("dogId");
            }
            set
            {
                SetProperty("dogId", value);
            }
        }

        /// <summary>
        /// Состояние суммы инвестирования
        /// </summary>
        public long SummState
        {
            get
            {
                return GetLongPropertyValue("state");
            }
            set
            {
                SetProperty("state", value);
            }
        }

        /// <summary>
        /// Текстовое представление состояния суммы инвестирования
        /// </summary>
        public string StateTitle
        {
            get
            {
                // Codes 0 to 3 have labels, and any other code gives an empty string.
                // InvestorSummDto.StateTitle holds the same table, so both must change together.
                switch (SummState)
                {
                    case 0:
                        return "используются";
                    case 1:
                        return "начислены проценты";
                    case 2:
                        return "проценты оплачены";
                    case 3:
                        return "не используются";
                }
                return "";
            }
        }

        /// <summary>
        /// Сумма вознаграждения
        /// </summary>
        public long PercentSumm
        {
            get
            {
                return GetLongPropertyValue("percentSumm");
            }
            set
            {
                SetProperty("percentSumm", value);
            }
        }

        /// <summary>
        /// Идентификатор расчета
        /// </summary>
        public long CalculationId
        {
            get
            {
                return GetLongPropertyValue("payId");
            }
            set
            {
                SetProperty("payId", value);
            }
        }

        /// <summary>
        /// Идентификатор инвестора
        /// </summary>
        public long InvestorId
        {
            get
            {
                return GetLongPropertyValue("investorId");
            }
            set
            {
                SetProperty("investorId", value);
            }
        }

        /// <summary>
        /// Объект инвестора
        /// </summary>
        public Investor Investor
        {
            get
            {
                Investor result;

                // Returns null when the investor is not cached; unlike
                // InvestorsFactory.GetInvestor, this never loads the investor from storage.
                if(!Config.InvestorsCache.TryGetValue(InvestorId, out result))
                {
                    return null;
                }

                return result;
            }
        }

        /// <summary>
        /// Сумма инвестирования
        /// </summary>
        public long Summ
        {
            get
            {
                return GetLongPropertyValue("summ");
            }
            set
            {
                SetProperty("summ", value);
            }
        }

        /// <summary>
        /// Удаляет сумму инвестирования
        /// </summary>
        public bool Delete()
        {
            bool result = false;

            // Erase runs only after Delete succeeds. The result is false when there is no item or
            // when Delete fails, and otherwise it is whatever Erase returns.
            if (_item != null && _item.Delete())
            {
                result = _item.Erase();
            }

            return result;
        }

        /// <summary>
        /// Получает объект сумму инвестирования для дальнейшей передачи на сервер
        /// </summary>
        /// <returns></returns>
        public InvestorSummDto ToDto()
        {
            // Only the stored fields are copied. StateTitle and Investor are computed again on the
            // DTO, and SummPrev, NeedDelete and IsChanged keep their defaults of 0 and false.
            return new InvestorSummDto
            {
                Id = ItemID,
                DogovorId = DogovorId,
                SummState = SummState,
                PercentSumm = PercentSumm,
                CalculationId = CalculationId,
                InvestorId = InvestorId,
                Summ = Summ
            };
        }
    }
}
