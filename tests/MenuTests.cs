/*
 * Starts the program through Diagnostic and checks the menu: the startup and menu text, that
 * Ctrl+C shuts it down, and that minus and plus step the fueling position with wraparound.
 */
using Xunit;

namespace ConsoleScratchpad.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartShowsMenuAndCtrlCShutsDown()
        {
            using var program = new Diagnostic();
            program.Until("pump controller started, brand 204, COM 3, 16 pumps");
            program.Until(" Fueling Position 1\n");
            program.Until("[B] Resume");

            program.Send("\u0003");
            program.Until("LEAVING with CLEAN UP");
            program.Until("pump controller shut down");
            Assert.True(program.Process.WaitForExit(10000));
        }

        [Fact]
        public void PlusAndMinusWrapAndIgnoredKeysPrintNothing()
        {
            using var program = new Diagnostic();
            program.Until("[B] Resume");

            program.Send("-");
            program.Until(" Fueling Position 16\n");
            program.Send("+");
            program.Until(" Fueling Position 1\n");
            program.Until("[B] Resume");

            // Until returns everything printed since the previous match, so the equality below
            // holds only if nothing but whitespace comes before the next "Fueling Position 1".
            program.Send(",");
            program.Send("?");
            Assert.Equal("Fueling Position 1", program.Until("Fueling Position 1").Trim());
        }
    }
}
