/*
 * Drives pump commands with the numbered and lettered menu keys, then reads the status, sale and
 * totals reports back with Reply, which returns the text up to the end of the named line. Each
 * test starts its own program, and all but the last set prices before a sale.
 */
using System.Threading;
using Xunit;

namespace ConsoleScratchpad.Tests
{
    public class PumpCommandTests
    {
        [Fact]
        public void PrepayStopsResumesCompletesAndPaysOutToCreditTotals()
        {
            using var program = new Diagnostic();
            program.Until("[B] Resume");
            program.Reply("1", "Prices Sent");
            program.Reply("4", "Prepay Sent");

            string status = program.Reply("6", "Hose Handle:");
            Assert.Contains("Authorized: 1\n", status);
            Assert.Contains("Flowing: 1\n", status);

            program.Reply("A", "Stop Sent");
            status = program.Reply("6", "Hose Handle:");
            Assert.Contains("Stopped: 1\n", status);
            Assert.Contains("Flowing: 0\n", status);
            // Two sale reports taken half a second apart must match exactly, so the sale figures
            // cannot advance while the pump is stopped.
            string stopped = program.Reply("7", "Sale Volume:");
            Thread.Sleep(500);
            Assert.Equal(stopped, program.Reply("7", "Sale Volume:"));

            program.Reply("B", "Resume Sent");
            WaitForSaleComplete(program);
            string sale = program.Reply("7", "Sale Volume:");
            Assert.Contains("MOP: CREDIT\n", sale);
            Assert.Contains("PPU: 2222\n", sale);
            Assert.Contains("Preset: 1000\n", sale);
            Assert.Contains("Sale Dollar: 10\n", sale);

            // After payout, the credit total must equal the sale's preset of 1000, and cash stays
            // zero because the sale's method of payment was CREDIT.
            program.Reply("5", "Payout Sent");
            string totals = program.Reply("8", "Totals Type:");
            Assert.Contains("Volume: 4500\n", totals);
            Assert.Contains("Credit: 1000\n", totals);
            Assert.Contains("Cash: 0\n", totals);
            Assert.Contains("Cash/Chredit Totals (3)", totals);
        }

        [Fact]
        public void FillupWithPrices2FillsTheTank()
        {
            using var program = new Diagnostic();
            program.Until("[B] Resume");
            program.Reply("2", "Prices Sent");
            // After key 2 the expected PPU is 2345, not the 2222 checked after key 1.
            program.Reply("3", "Fillup Sent");

            WaitForSaleComplete(program);
            string sale = program.Reply("7", "Sale Volume:");
            Assert.Contains("PPU: 2345\n", sale);
            Assert.Contains("Sale Volume: 5\n", sale);
        }

        [Fact]
        public void PrepayWithoutPricesLeavesThePumpIdle()
        {
            using var program = new Diagnostic();
            program.Until("[B] Resume");
            program.Reply("4", "Prepay Sent");

            // With no prices sent, key 4 still prints "Prepay Sent", but the pump reports
            // Authorized: 0.
            Assert.Contains("Authorized: 0\n", program.Reply("6", "Hose Handle:"));
        }

        /// <summary>
        /// Polls the status report up to 40 times, sleeping half a second after each miss, so a
        /// sale gets about 20 seconds plus reply time before the test fails.
        /// </summary>
        static void WaitForSaleComplete(Diagnostic program)
        {
            for (int i = 0; i < 40; i++)
            {
                if (program.Reply("6", "Hose Handle:").Contains("Sale Complete: 1\n")) return;
                Thread.Sleep(500);
            }
            Assert.Fail("the sale did not complete");
        }
    }
}
