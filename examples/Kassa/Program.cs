/*
 * Drives a cash register through one scripted sequence and prints each result to the console. Main
 * blocks on the async Run and turns its outcome into an exit code. Run gives five labelled error
 * handlers to a single register instance. It then awaits, in order, setting the operator, opening
 * the shift, a sale receipt, two cash-in attempts and closing the shift, and the instance is
 * disposed when the block ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AtolKassaInteraction;
using BaseKassaInteraction.Model;
using BaseKassaInteraction.Model.CashOperations;
using BaseKassaInteraction.Model.Checks;
using BaseKassaInteraction.Model.Payments;
using BaseKassaInteraction.Model.Positions;

namespace KassaExample
{
    /// <summary>
    /// Runs a cashier's day on the register: open the shift, a sale receipt, cash in, close the shift.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            try
            {
                // GetAwaiter().GetResult() waits for Run and rethrows its exception unwrapped
                // rather than as an AggregateException, so the catch prints the real error; any
                // failure gives exit code 1, success gives 0.
                Run().GetAwaiter().GetResult();
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e);
                return 1;
            }
        }

        private static async Task Run()
        {
            // Every handler reports what the register said and gives up on the document.
            Func<string, Func<DriverError, Task<OperationCommand>>> handler = name => error =>
            {
                // The outer lambda's name argument labels the line, so the output shows which of
                // the five callbacks fired.
                Console.WriteLine($"  {name}: {error.Code} {error.Description}");
                return Task.FromResult(OperationCommand.Abort);
            };

            using (var kassa = AtolProviderFactory.Instance.CreateInstance(
                handler("onError"), handler("onNotClosed"), handler("onNotPrinted"),
                handler("onCancellationFailed"), handler("onPrintFailed")))
            {
                Console.WriteLine("Set operator: " + await kassa.SetOperatorAsync(new Operator { Id = 1, Name = "Иванова А. П." }));
                Console.WriteLine("Open shift: " + await kassa.OpenKassaSessionAsync());

                var receipt = new CheckOperation
                {
                    OperationType = CheckOperationTypes.Sell,
                    TaxModel = TaxModels.Osn,
                    CalculationPlace = "Касса 1",
                    Recepient = new Legal { Name = "Петров П. П.", Email = "petrov@example.org" },
                    Positions = new List<Position>
                    {
                        new Position { Name = "Оценка залога", Price = 500m, Quantity = 1, VatType = VatTypes.Vats20 },
                        new Position { Name = "Хранение ключей", Price = 150m, Quantity = 2, VatType = VatTypes.NoVats }
                    },
                    Payments = new List<Payment> { new Payment { PaymentType = PaymentTypes.Cash, Summ = 1000m } }
                };
                // The positions total 500.00 × 1 + 150.00 × 2 = 800.00, against a cash payment of
                // 1000.00.
                Console.WriteLine("Sale receipt (500.00 + 2 x 150.00, paid 1000.00 cash): " + await kassa.CreateCheckAsync(receipt));

                Console.WriteLine("Cash in 2000.00: " + await kassa.CreateCashAsync(new CashOperation { CashValue = 2000m }));

                // A cash operation of zero is a mistake the library refuses before the register is asked.
                try
                {
                    await kassa.CreateCashAsync(new CashOperation { CashValue = 0m });
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Cash in 0.00 refused: {e.GetType().Name}: {e.Message}");
                }

                // This line still runs when the zero cash-in throws, because that exception is
                // caught just above.
                Console.WriteLine("Close shift: " + await kassa.CloseKassaSessionAsync());
            }
        }
    }
}
