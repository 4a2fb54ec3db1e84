/*
 * Checks that Step_Body's totals sort parts by the repair type of their damages: the painted hood
 * adds its work cost of 300, and the replaced door adds its detail cost of 5000.
 */
using System.Collections.Generic;
using LANBEREX.Shared;
using Xunit;

namespace Back.Tests.LanberexShared
{
    /// <summary>
    /// The totals of the body inspection step.
    /// </summary>
    public class StepBodyTests
    {
        [Fact]
        public void WorkSumTakesTheWorkCostOfRepairedPartsAndReplacementSumTheDetailCostOfReplacedOnes()
        {
            var step = new Step_Body();
            step.Parts.Add(new CarPart { Code = "hood", DetailCost = 1000, WorkCost = 300, Damages = new List<PartDamage> { new PartDamage { RepairType = "Окраска" } } });
            step.Parts.Add(new CarPart { Code = "door_f_l", DetailCost = 5000, WorkCost = 700, Damages = new List<PartDamage> { new PartDamage { RepairType = "Замена" } } });

            // Neither the door's 700 work cost nor the hood's 1000 detail cost appears in these
            // totals.
            Assert.Equal(300, step.TotalDamagesSumm);
            Assert.Equal(5000, step.TotalReplacementSumm);
        }
    }
}
