/*
 * Connects this cash register to its device through FP. It first calls FP.start with Protocol,
 * then opens a serial connection or a TCP/IP connection depending on IsCom. If either step fails,
 * it logs FP's two error code and text pairs and throws DeviceNotStartedException with the
 * localized ConnectionFailedString message. On success it stores true in shiftOpenOldState.
 */
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System.Windows;
using Resto.Front.Api.DallaTra.Resourses;
using System.Reflection;
using System.Globalization;

#pragma warning disable 1591

namespace Resto.Front.Api.DallaTra.BelsaViaCashRegister
{
	sealed partial class BelsaViaCashRegister : ICashRegister
	{
		#region methods

		/// <summary>
		/// Never returns false: every failure throws instead, so a caller gets either true or a
		/// DeviceNotStartedException.
		/// </summary>
		private bool OpenDevice()
		{
			PluginContext.Log.InfoFormat($@"{MethodBase.GetCurrentMethod().Name} :: started");
			// FP.start must succeed before any port is opened.
			if (!FP.start(Protocol))
			{
				PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: Error code - {(int)FP.LastError}, Error text - {FP.LastErrorText}");
				PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: ErrorEx code - {(int)FP.LastErrorEx}, ErrorEx text - {FP.LastErrorExText}");
				throw new DeviceNotStartedException(Resource.ResourceManager.GetString(@"ConnectionFailedString", CultureInfo.CurrentCulture));
			}

			bool result;
			// IsCom chooses the connection: ComPort with BaudRate for serial, otherwise IpAddress
			// with IpPort.
			if (IsCom)
			{
				PluginContext.Log.Info($@"{MethodBase.GetCurrentMethod().Name} :: Connecting by COM to {ComPort}, baud is {BaudRate}");
				result = FP.openPort(ComPort, BaudRate);
			}
			else
			{
				PluginContext.Log.Info($@"{MethodBase.GetCurrentMethod().Name} :: Connecting by TCP/IP to {IpAddress}:{IpPort}");
				result = FP.openPortEx(IpAddress, IpPort);
			}

			if (!result)
			{
				PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: Connection failed.");
				PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: Error code - {(int)FP.LastError}, Error text - {FP.LastErrorText}");
				PluginContext.Log.Error($@"{MethodBase.GetCurrentMethod().Name} :: ErrorEx code - {(int)FP.LastErrorEx}, ErrorEx text - {FP.LastErrorExText}");
				throw new DeviceNotStartedException(Resource.ResourceManager.GetString(@"ConnectionFailedString", CultureInfo.CurrentCulture));
			}

			// The doubled braces survive interpolation as {0} and {1}, which InfoFormat then fills
			// with DeviceName and deviceId.
			PluginContext.Log.InfoFormat($@"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}) was opened", DeviceName, deviceId);
			PluginContext.Log.Info($@"{MethodBase.GetCurrentMethod().Name} :: finished.");
			// The failure branch above has already thrown, so result is true here.
			shiftOpenOldState = result;
			return result;
		}

		#endregion
	}
}
