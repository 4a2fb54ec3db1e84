/*
 * Drives a register from AtolProviderFactory through open shift, receipt and close shift, with
 * every driver error callback answering Abort. Sale builds one receipt whose due total is always
 * 800.00, so the amount paid alone decides whether the register accepts or refuses it. Each test
 * disposes its register through using.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AtolKassaInteraction;
using AtolKassaInteraction.InteractionModel;
using BaseKassaInteraction.Model;
using BaseKassaInteraction.Model.Checks;
using BaseKassaInteraction.Model.Payments;
using BaseKassaInteraction.Model.Positions;
using Xunit;

namespace Back.Tests.AtolKassa
{
    public class AtolKassaInteroperTests
    {
        /// <summary>
        /// All five error callbacks share one lambda that answers Abort, so no driver error is
        /// retried. The operator must be set before any session or receipt call, and the helper
        /// blocks on it because it is not async.
        /// </summary>
        private static AtolKassaInteroper CreateKassa()
        {
            Func<DriverError, Task<OperationCommand>> abort = e => Task.FromResult(OperationCommand.Abort);
            var kassa = AtolProviderFactory.Instance.CreateInstance(abort, abort, abort, abort, abort);
            kassa.SetOperatorAsync(new Operator { Id = 1, Name = "Кассир" }).GetAwaiter().GetResult();
            return kassa;
        }

        /// <summary>
        /// Due total is 500 × 1 + 150 × 2 = 800.00, so paid 1000 covers it, 800 matches it exactly
        /// and 700 is 100 short.
        /// </summary>
        private static CheckOperation Sale(decimal paid) => new CheckOperation
        {
            OperationType = CheckOperationTypes.Sell,
            TaxModel = TaxModels.Osn,
            Positions = new List<Position>
            {
                new Position { Name = "Оценка", Price = 500m, Quantity = 1, VatType = VatTypes.Vats20 },
                new Position { Name = "Хранение", Price = 150m, Quantity = 2, VatType = VatTypes.NoVats }
            },
            Payments = new List<Payment> { new Payment { PaymentType = PaymentTypes.Cash, Summ = paid } }
        };

        [Fact]
        public async Task SaleReceiptIsPrintedInAnOpenShift()
        {
            using (var kassa = CreateKassa())
            {
                Assert.Equal(OperationResult.Done, await kassa.OpenKassaSessionAsync());
                Assert.Equal(OperationResult.Done, await kassa.CreateCheckAsync(Sale(1000m)));
                Assert.Equal(OperationResult.Done, await kassa.CloseKassaSessionAsync());
                // A normal open, sale and close cycle leaves the register able to operate.
                Assert.True(kassa.CanOperate);
            }
        }

        [Fact]
        public async Task RefusedReceiptThrowsTheDriverErrorAndIsCancelled()
        {
            using (var kassa = CreateKassa())
            {
                await kassa.OpenKassaSessionAsync();

                // 800.00 due, 700.00 paid: the register refuses to close the receipt.
                var error = await Assert.ThrowsAsync<AtolDriverException>(() => kassa.CreateCheckAsync(Sale(700m)));
                // The exception carries the driver's error code, which is non-zero for the
                // refusal.
                Assert.NotEqual(0, error.Code);
                Assert.True(kassa.CanOperate);

                // The refused receipt was cancelled, so the next one opens.
                Assert.Equal(OperationResult.Done, await kassa.CreateCheckAsync(Sale(800m)));
            }
        }
    }
}
