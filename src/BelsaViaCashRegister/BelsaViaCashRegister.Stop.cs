using System;
using System.Reflection;
using System.Windows;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Resto.Front.Api.DallaTra.Helpers;
using System.Windows.Controls;
using System.Windows.Resources;

namespace Resto.Front.Api.DallaTra.BelsaViaCashRegister {
    sealed partial class BelsaViaCashRegister : ICashRegister {
        /// <summary>
        /// Shuts the device down by closing the port and then stopping the driver, and sets State to
        /// STOPPED. When FP is null nothing is closed and State is left unchanged. Any failure sets
        /// State to Error after the driver's error codes are logged and tries once more.
        /// </summary>
        public void Stop() {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");
            try {
                // Only this guarded block can raise the exceptions caught below, so FP is non-null
                // inside both catch blocks.
                if (FP != null) {
                    FP.closePort();
                    FP.stop();
                    PluginContext.Log.Info(String.Format("{0} :: Device: {1} ({2}) was stopped", MethodBase.GetCurrentMethod().Name, DeviceName, deviceId));
                    State = Data.Device.State.STOPPED;
                }
            }
            catch (DeviceException e) {
                // The specific DeviceException handler must stay ahead of the general Exception
                // handler, or it would never be reached.
                PluginContext.Log.Error(string.Format("{0}: {1} ({2}) was stopped, because printer couldn't be open.", MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
                // Both the basic and the extended error code and text pairs are logged, as each
                // may carry different detail.
                PluginContext.Log.Error(String.Format("{0} :: Error code - {1}, Error text - {2}", MethodBase.GetCurrentMethod().Name, (int)FP.LastError, FP.LastErrorText));
                PluginContext.Log.Error(String.Format("{0} :: ErrorEx code - {1}, ErrorEx text - {2}", MethodBase.GetCurrentMethod().Name, (int)FP.LastErrorEx, FP.LastErrorExText));
                // The empty-string fallback keeps a null message from reaching the log.
                PluginContext.Log.Error(e.Message ?? "");
                // One retry only: when it fails too, State is Error already and Stop ends here.
                if (State == Data.Device.State.Error) return;
                State = Data.Device.State.Error;
                Stop();
            }
            catch (Exception e) {
                PluginContext.Log.Error(string.Format("{0}: {1} ({2}) internal error.", MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
                PluginContext.Log.Error(String.Format("{0} :: Error code - {1}, Error text - {2}", MethodBase.GetCurrentMethod().Name, (int)FP.LastError, FP.LastErrorText));
                PluginContext.Log.Error(String.Format("{0} :: ErrorEx code - {1}, ErrorEx text - {2}", MethodBase.GetCurrentMethod().Name, (int)FP.LastErrorEx, FP.LastErrorExText));
                PluginContext.Log.Error(e.Message ?? "");
                if (State == Data.Device.State.Error) return;
                State = Data.Device.State.Error;
                Stop();
            }
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
        }

        private void CloseDevice() {
            // A false return from stop() is turned into a DeviceException so callers handle it
            // like other driver failures.
            if (!FP.stop()) {
                throw new DeviceException(MethodBase.GetCurrentMethod().Name + " failed.");
            }
        }
    }
}
