/*
 * Starts the cash register by reading its connection settings, creating the fiscal printer COM
 * object from its ProgID, starting that object with the chosen protocol and then opening the
 * device. State goes from STARTING to STARTED on success. On any exception, the printer's last
 * error codes are logged, Stop is called and State ends at FAILED. Init must run before FP.start
 * because it fills Protocol and FP.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Text;
using System.Windows;
using Resto.Front.Api.DallaTra.Helpers;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.DallaTra.BelsaViaCashRegister
{
   sealed partial class BelsaViaCashRegister : ICashRegister
   {
        #region Реализация IDevice
        public void Start()
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");
            State = State.STARTING;
            try
            {
                Init();
                // FP is late-bound, so start and the LastError members are resolved at run time. A
                // false return throws, and the catch blocks below then replace the ERROR state set
                // here with FAILED.
                if (!FP.start(Protocol))
                {
                    PluginContext.Log.InfoFormat("{0} :: Device: {1} ({2}) wasn't started.", MethodBase.GetCurrentMethod().Name, DeviceName, deviceId);
                    State = State.ERROR;
                    PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: Error code - {(int)FP.LastError}, Error text - {FP.LastErrorText}");
                    PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: ErrorEx code - {(int)FP.LastErrorEx}, ErrorEx text - {FP.LastErrorExText}");
                    throw new DeviceNotStartedException(Resourses.Resource.ResourceManager.GetString("ConnectionFailedString", CultureInfo.CurrentCulture));
                }
                // State becomes STARTED only if OpenDevice returns without throwing.
                OpenDevice();
                State = State.STARTED;
                PluginContext.Log.Info($@"{MethodBase.GetCurrentMethod().Name} :: Device: {DeviceName} ({deviceId}) was started");
                PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
            }
            catch (DeviceException exc)
            {
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) was stopped, because printer couldn't be open.");
                // FP can still be null when Init failed before the COM object was created, so its
                // error members are read only when it exists.
                if (FP != null)
                {
                    PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: Error code - {(int)FP.LastError}, Error text - {FP.LastErrorText}");
                    PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: ErrorEx code - {(int)FP.LastErrorEx}, ErrorEx text - {FP.LastErrorExText}");
                }
                PluginContext.Log.Error(exc.Message);
                // Stop sets its own state, so FAILED is set after it.
                Stop();
                State = State.FAILED;
            }
            catch (Exception e)
            {
                // Any other exception, including COM errors raised by the late-bound calls, takes
                // the same logging and Stop path.
                PluginContext.Log.Error($"{MethodBase.GetCurrentMethod().Name}: {DeviceName} ({DeviceId}) internal error.");
                if (FP != null)
                {
                    PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: Error code - {(int)FP.LastError}, Error text - {FP.LastErrorText}");
                    PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: ErrorEx code - {(int)FP.LastErrorEx}, ErrorEx text - {FP.LastErrorExText}");
                }
                PluginContext.Log.Error(e.Message);
                Stop();
                State = State.FAILED;
            }
        }

        private void Init()
        {
            // A list with no default entry, or a failed parse, leaves BaudRate at 0.
            int.TryParse(belsaViaSettings.BelsaViaCOMBaudRate.Values?.Where(x => x.IsDefault).FirstOrDefault()?.Name, out BaudRate);
            // A default entry whose name is not numeric makes TryParse leave Protocol at 0, not
            // 100.
            int.TryParse(belsaViaSettings.BelsaViaProtocols.Values?.Where(x => x.IsDefault).FirstOrDefault()?.Name ?? "100", out Protocol); //если протокол в настройках не выбран, то назначаем протоколу ККМ АРМАТА значение по умолчанию, равное 100 
            // IsCom is true only when the default choice is named exactly "COM". A missing list or
            // a missing default entry leaves it false.
            IsCom = belsaViaSettings.DeviceConnectionChoiceSetting.Values?.Where(x => x.IsDefault).FirstOrDefault()?.Name == @"COM";
            // The port name is the setting value with a "COM" prefix, so a value of 3 gives
            // "COM3".
            ComPort = (@"COM" + belsaViaSettings.ComPortSetting.Value);
            IpAddress = belsaViaSettings.BelsaViaIPAddress.Value;
            // An unset port value becomes 0.
            IpPort = (int)(belsaViaSettings.BelsaViaIPPort.Value ?? 0);
            //Получение описания содержимого COM ID объекта, управляющего работой ККМ АРМАТА
            try
            {
                // When the ProgID is not registered, GetTypeFromProgID returns null, and
                // CreateInstance then throws. That error is turned into the DeviceException
                // handled in Start.
                FPType = Type.GetTypeFromProgID(progID);
                FP = Activator.CreateInstance(FPType);
            }
            catch (Exception e)
            {
                State = State.ERROR;
                PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} ::", e);
                throw new DeviceException(Resourses.Resource.ResourceManager.GetString("COMObjectNotFoundString", CultureInfo.CurrentCulture));
            }
        }
        #endregion
   }
}
