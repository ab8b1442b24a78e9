/*
 * Applies new device settings to the cash register. The incoming settings are wrapped in a
 * BelsaViaSettings and their connection choices are compared with the stored ones. The device is
 * restarted only when a connection value changed and autorun is on; otherwise the stored settings
 * are simply replaced. The resulting configuration is then logged.
 */
using System.Linq;
using System.Reflection;
using Resto.Front.Api.DallaTra.Helpers;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Settings;
using Resto.Front.Api.Devices;

namespace Resto.Front.Api.DallaTra.BelsaViaCashRegister
{
    internal sealed partial class BelsaViaCashRegister : ICashRegister
    {
        public void Setup(DeviceSettings newsettings)
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");

            var setts = new BelsaViaSettings((CashRegisterSettings)newsettings);

            // Each choice is compared by the name of its default item. A null value list or no
            // default item reads as an empty string, so two missing defaults count as equal. Only
            // these six connection values can trigger a restart.
            if (((belsaViaSettings.DeviceConnectionChoiceSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty) != (setts.DeviceConnectionChoiceSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
                || (belsaViaSettings.BelsaViaProtocols.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty) != (setts.BelsaViaProtocols.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
                || (belsaViaSettings.BelsaViaCOMBaudRate.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty) != (setts.BelsaViaCOMBaudRate.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty)
                || belsaViaSettings.ComPortSetting.Value != setts.ComPortSetting.Value
                || belsaViaSettings.BelsaViaIPAddress.Value != setts.BelsaViaIPAddress.Value
                || belsaViaSettings.BelsaViaIPPort.Value != setts.BelsaViaIPPort.Value)
                && newsettings.Autorun)
            {
                // Stop is called while the fields still hold the old settings, and Start is called
                // after they are replaced.
                Stop();
                cashRegisterSettings = (CashRegisterSettings)newsettings;
                belsaViaSettings = setts;
                Start();

            }
            else
            {
                // When autorun is off, changed connection settings are stored without a restart.
                cashRegisterSettings = (CashRegisterSettings)newsettings;
                belsaViaSettings = setts;
            }

            PluginContext.Log.InfoFormat($"{MethodBase.GetCurrentMethod().Name} :: Device: '{DeviceName} ({deviceId})' was setup");
            // The baud rate is logged by its label rather than its name, and port 0 is logged as
            // blank.
            PluginContext.Log.InfoFormat($"Device Settings :: Connection type: {belsaViaSettings.DeviceConnectionChoiceSetting.Values?.FirstOrDefault(x => x.IsDefault)?.Name ?? string.Empty}, COM Port: {belsaViaSettings.ComPortSetting.Value}, Baud Rate: {belsaViaSettings.BelsaViaCOMBaudRate.Values?.FirstOrDefault(x => x.IsDefault)?.Label ?? string.Empty}, IP Address: {belsaViaSettings.BelsaViaIPAddress.Value}, IP Port: {(belsaViaSettings.BelsaViaIPPort.Value == 0 ? "" : belsaViaSettings.BelsaViaIPPort.Value.ToString())}");
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
        }
    }
}
