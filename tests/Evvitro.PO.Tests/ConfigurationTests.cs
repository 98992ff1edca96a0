/*
 * Saves printer and scale settings with Configuration.UpdateConfiguration, reloads them with
 * LoadConfiguration, and checks that the static properties give back what was written, including
 * that a second ScalePort write replaces the first.
 */
using Evvitro.PO.Backend;
using Xunit;
using Name = Evvitro.PO.Backend.Configuration.ConfigurationName;

namespace Evvitro.PO.Tests
{
    /// <summary>J8: printer and scale settings, as PrinterUC and ScaleUC save and show them.</summary>
    public class ConfigurationTests
    {
        [Fact]
        public void J8_SettingsWrittenAreLoadedBack()
        {
            Configuration.UpdateConfiguration(Name.Printer, "Impresora Caja 1");
            Configuration.UpdateConfiguration(Name.ScalePort, "COM3");
            Configuration.UpdateConfiguration(Name.ScaleBaudRate, "9600");
            Configuration.UpdateConfiguration(Name.ScaleComand, "P");
            // The COM4 assertion depends on this second write: the later value is the one loaded
            // back.
            Configuration.UpdateConfiguration(Name.ScalePort, "COM4");

            // All the assertions come after this reload, so they read the values LoadConfiguration
            // returns.
            Configuration.LoadConfiguration();

            Assert.Equal("Impresora Caja 1", Configuration.Printer);
            Assert.Equal("COM4", Configuration.ScalePort);
            Assert.Equal("9600", Configuration.ScaleBaudRate);
            Assert.Equal("P", Configuration.ScaleComand);
        }
    }
}
