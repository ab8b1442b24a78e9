/*
 * Checks the plug-in entry points against the terminal set up in HostTest: the load, the factory's
 * default settings, creating a register, a settings change, a start that cannot activate the
 * driver, and the resource strings. All tests share the static log and plug-in context, so they
 * look for single entries instead of whole logs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.DallaTra;
using Resto.Front.Api.DallaTra.Resourses;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Settings;
using Xunit;

namespace BelsaVia.Tests
{
    public class PluginTests : HostTest
    {
        [Fact]
        public void Load_AppliesHostCulture_AndOnLicenceRefusalWarnsAndAsksShutdown()
        {
            // Both cultures are reset to invariant first, so the uk-UA values read afterwards can
            // only come from the plug-in applying the terminal's culture.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;

            // Constructing the plug-in is the load; with no licence it logs a warning and asks the
            // terminal to shut it down.
            new BelsaViaFiscalDriverPlugin();

            Assert.Equal("uk-UA", CultureInfo.CurrentUICulture.Name);
            // The default thread culture is checked too, so threads started later also get uk-UA.
            Assert.Equal("uk-UA", CultureInfo.DefaultThreadCurrentCulture.Name);
            Assert.Contains("WARN No licence for the plug-in of 'BelsaVia Cash Register Driver'.", Log.Entries);
            Assert.True(PluginContext.ShutdownRequested);
        }

        [Fact]
        public void DefaultSettings_HoldEverySettingField_RowWidth_PaymentTypes_AndLabelledTaxes()
        {
            var settings = (CashRegisterSettings)new BelsaViaFactory().DefaultDeviceSettings;

            // The names of the public static setting fields, in the order reflection returns them,
            // must match the default settings list one for one.
            var fieldNames = typeof(BelsaViaSettings).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(field => ((DeviceSetting)field.GetValue(null)).Name);
            Assert.Equal(8, settings.Settings.Count);
            Assert.Equal(fieldNames, settings.Settings.Select(setting => setting.Name));
            Assert.Equal("BelsaVia Cash Register Driver", settings.FriendlyName);
            // The row width for font 0 defaults to 42 and may range from 10 to 100.
            Assert.Equal((42, 10, 100), (settings.Font0Width.Value, settings.Font0Width.MinValue, settings.Font0Width.MaxValue));
            Assert.Equal("Operation data", settings.OfdProtocolVersion.Label);
            Assert.Equal(Enumerable.Range(1, 8).Select(i => i.ToString()), settings.FiscalRegisterPaymentTypes.Select(type => type.Id));
            Assert.Equal(16, settings.FiscalRegisterTaxItems.Count);
            Assert.Equal("Tax category16", settings.FiscalRegisterTaxItems.Last().TextKeyString);
        }

        [Fact]
        public void Create_MakesARegisterForTheSettings_AndRefusesNoSettings()
        {
            var factory = new BelsaViaFactory();
            var settings = Settings();

            var register = factory.Create(Guid.NewGuid(), settings);

            Assert.Same(settings, register.GetDeviceInfo().Settings);
            Assert.Throws<ArgumentNullException>(() => factory.Create(Guid.NewGuid(), null));
        }

        [Fact]
        public void Setup_RestartsOnAChangedConnectionWithAutorun_ElseOnlyStores()
        {
            var register = new BelsaViaFactory().Create(Guid.NewGuid(), Settings());
            var unchanged = Settings();

            register.Setup(unchanged);

            Assert.Same(unchanged, register.GetDeviceInfo().Settings);
            Assert.NotEqual(State.FAILED, register.GetDeviceInfo().State);

            // Moving from COM to TCP/IP with autorun on makes Setup restart the register; the
            // restart cannot activate the driver here, so a FAILED state is what shows that a
            // restart happened.
            var changed = Settings(connection: "TCP/IP", ipAddress: "localhost");
            register.Setup(changed);

            Assert.Same(changed, register.GetDeviceInfo().Settings);
            Assert.Equal(State.FAILED, register.GetDeviceInfo().State);
        }

        [Fact]
        public void Start_FailsWhenTheDriverCannotBeActivated_AndStops()
        {
            var factory = new BelsaViaFactory();
            var register = factory.Create(Guid.NewGuid(), (CashRegisterSettings)factory.DefaultDeviceSettings);
            // The log is shared with other tests, and clearing it lets the last entry be read as
            // the end of this start.
            Log.Entries.Clear();

            register.Start();

            Assert.Contains("ERROR COM object not found", Log.Entries);
            // A failed start logs the activation error and then runs Stop, whose closing entry is
            // the last one written.
            Assert.Equal("INFO (DEBUG) Stop :: finished.", Log.Entries.Last());
            Assert.Equal(State.FAILED, register.GetDeviceInfo().State);
        }

        [Fact]
        public void Resources_HoldEveryKeyTheDesignerReads()
        {
            // Only non-public static string properties count as keys, and each of the 41 must hold
            // text.
            var keys = typeof(Resource).GetProperties(BindingFlags.NonPublic | BindingFlags.Static).Where(property => property.PropertyType == typeof(string));

            Assert.Equal(41, keys.Count());
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty((string)key.GetValue(null)), key.Name));
            Assert.Equal("Failed to turn on the device.", Resource.DeviceNotStartedString);
        }
    }
}
