using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Images.Dom;

namespace LANBEREX.Shared
{
    /// <summary>
    /// Шаг осмотра кузова
    /// </summary>
    public class Step_Body : Step
    {
        /// <summary>
        /// Url-адрес схемы (в зависимости от типа кузова)
        /// </summary>
        public string SVGUrl = "";

        /// <summary>
        /// Перечень деталей
        /// </summary>
        public List<CarPart> Parts = new List<CarPart>();

        /// <summary>
        /// Общие фото кузова
        /// </summary>
        public List<XImage> Photos = new List<XImage>();

        /// <summary>
        /// Конструктор
        /// </summary>
        public Step_Body()
        {
            // Parts starts empty; the caller is expected to fill it, for example from
            // CarPart.GetCarParts.
            StepNumber = 1;
            StepTitle = "Осмотр кузова";
        }

        /// <summary>
        /// Кол-во повреждений кузова
        /// </summary>
        public int BodyDamagesCount
        {
            get
            {
                int cnt = 0;
                if (Parts != null && Parts.Count > 0)
                {
                    // This counts damaged parts, not individual damages: a part with three damages
                    // adds 1.
                    cnt = Parts.Count(x => x.Damages != null && x.Damages.Count > 0);
                }

                return cnt;
            }
        }

        /// <summary>
        /// Суммарное кол-во фото
        /// </summary>
        public int TotalPhotosCount
        {
            get
            {
                int cnt = 0;
                // Photos is read without a null check, so setting it to null makes this getter
                // throw.
                cnt = Photos.Count;
                if (Parts != null && Parts.Count > 0)
                {
                    // Adds general body photos to per-part photos; a part with null Photos counts
                    // as 0.
                    cnt += Parts.Select(x => x.Photos != null ? x.Photos.Count : 0).Sum(x => x);
                }

                return cnt;
            }
        }

        /// <summary>
        /// Общая сумма замены
        /// </summary>
        public double TotalReplacementSumm
        {
            get
            {
                double total = 0;
                if (Parts != null && Parts.Count > 0)
                {
                    foreach (CarPart part in Parts)
                    {
                        // A part's DetailCost is counted once if any damage has repair type
                        // "Замена" (compared case-insensitively), however many such damages it
                        // has. A null Damages list or RepairType throws here.
                        if (part.Damages.Count(x => x.RepairType.ToLower() == "замена") > 0)
                        {
                            total += part.DetailCost;
                        }
                    }
                }

                return total;
            }
        }

        /// <summary>
        /// Общая сумма работ
        /// </summary>
        public double TotalDamagesSumm
        {
            get
            {
                double total = 0;
                if (Parts != null && Parts.Count > 0)
                {
                    foreach (CarPart part in Parts)
                    {
                        // A part counts here if any damage is not "Замена"; it adds its WorkCost,
                        // while TotalReplacementSumm takes the DetailCost of replaced parts.
                        if (part.Damages.Count(x => x.RepairType.ToLower() != "замена") > 0)
                        {
                            total += part.WorkCost;
                        }
                    }
                }

                return total;
            }
        }
    }
}
