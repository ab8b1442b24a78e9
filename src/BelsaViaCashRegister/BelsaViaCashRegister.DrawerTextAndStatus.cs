/*
 * Implements the cash drawer, status, device info and non-fiscal text printing for a cash register
 * that drives the FP device object. PrintText splits the task's document into lines and reads each
 * line as an optional single tag with up to three attributes. It sends the resulting text to
 * FP.printText through ExecuteCommand, between BeginNonFiscalOperation and EndNonFiscalOperation,
 * and then returns the counters from GetCashRegisterData. OpenDrawer and PrintText call
 * CheckStarted before touching the device. GetCashRegisterStatus reads and updates
 * counterShiftOpen and reads shiftOpenOldState, both fields shared with the rest of the class.
 */
using Resto.Front.Api.DallaTra.Extensions;
using Resto.Front.Api.DallaTra.Helpers;
using Resto.Front.Api.DallaTra.Resourses;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Settings;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Resto.Front.Api.DallaTra.BelsaViaCashRegister {
    sealed partial class BelsaViaCashRegister : ICashRegister {
        #region Public methods

        public void OpenDrawer(IUser cashier, IViewManager viewManager) {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + ":: started.");
            CheckStarted();
            // The success line below is logged only after this call returns without throwing.
            FP.openCashDrawer();
            PluginContext.Log.InfoFormat($@"{MethodBase.GetCurrentMethod().Name} :: {{0}} ({{1}}). Drawer is open.", DeviceName, deviceId);
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");
        }

        public bool IsDrawerOpened() {
            // Reports closed whatever the drawer's actual state, without querying FP.
            return false;
        }

        public DeviceInfo GetDeviceInfo() {
            PluginContext.Log.Info(string.Format("{0}: {1} ({2})", MethodBase.GetCurrentMethod().Name, DeviceName, DeviceId));
            // Comment carries the state's name; Settings hands back the held cashRegisterSettings
            // field.
            return new DeviceInfo { State = State, Comment = State.ToString(), Settings = cashRegisterSettings };
        }

        /// <summary>
        /// Вызывается фронтом для печати конкретного чека на фискальнике
        /// </summary>
        /// <param name="task"></param>
        /// <param name="cashier"></param>
        /// <param name="viewManager"></param>
        /// <returns></returns>
        public CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager) {
            CheckStarted();
            BeginNonFiscalOperation();

            // Splitting on both characters turns "\r\n" into an extra empty entry, so "A\r\nB"
            // gives ["A", "", "B"], and the empty entry is skipped below.
            var lines = task.Document.ToString().Split(new[] { '\n', '\r' });

            try {
                foreach (var line in lines) {
                    if (String.IsNullOrEmpty(line))
                        continue;

                    // Built per line; a tag that repeats the same attribute name makes Add throw,
                    // which aborts printing.
                    var tagAttributes = new Dictionary<string, string>(3);

                    // Matches a line that starts with a tag, has up to three name="value"
                    // attributes whose values are word characters only, may self-close, and has
                    // inner text up to an optional closing tag of the same name at the end. For
                    // example, <barcode data="123">x</barcode> gives tag barcode, attribute
                    // data=123 and line x. A value with spaces or punctuation fails the match, so
                    // the whole line is printed raw.
                    var r = new Regex(@"^<(?<tag>\w+)(?:\s*(?<attribute1>\w+)=""(?<attributeValue1>\w*)"")?(?:\s*(?<attribute2>\w+)=""(?<attributeValue2>\w*)"")?(?:\s*(?<attribute3>\w+)=""(?<attributeValue3>\w*)"")?\s*/?>(?<line>.*?)(?:</\k<tag>>)?$");
                    var m = r.Match(line);

                    if (m.Success) {
                        if (m.Groups["attribute1"].Success)
                            tagAttributes.Add(m.Groups["attribute1"].Value, m.Groups["attributeValue1"].Value);

                        if (m.Groups["attribute2"].Success)
                            tagAttributes.Add(m.Groups["attribute2"].Value, m.Groups["attributeValue2"].Value);

                        if (m.Groups["attribute3"].Success)
                            tagAttributes.Add(m.Groups["attribute3"].Value, m.Groups["attributeValue3"].Value);

                        var lineText = m.Groups["line"].Value;

                        // ToLower makes tag names case-insensitive, so <QRCODE> and <qrcode> take
                        // the same branch.
                        switch (m.Groups["tag"].Value.ToLower()) {
                            // Page cut, paper cut and bell lines print nothing, so their inner
                            // text is dropped.
                            case "pagecut":
                                break;
                            case "papercut":
                                break;
                            case "bell":
                                break;
                            case "barcode":
                                // The barcode data, or the inner text without it, is sent to the printer
                                // as plain text.
                                if (!tagAttributes.TryGetValue("data", out var barcodeText))
                                    barcodeText = lineText;

                                ExecuteCommand(() => { return FP.printText(barcodeText); });
                                break;
                            case "qrcode":
                                // Any attributes are ignored; only the inner text between the tags
                                // is printed.
                                ExecuteCommand(() => { return FP.printText(lineText); });
                                break;
                            case "logo":
                                // The inner text is printed; the logo's data is not text.
                                ExecuteCommand(() => { return FP.printText(lineText); });
                                break;
                            // Font tags and unknown tags lose their markup, and only the inner
                            // text is printed.
                            case "f0":
                            case "f1":
                            case "f2":      // Не используем, так как ПТК работает в одном шрифте
                            default:
                                ExecuteCommand(() => { return FP.printText(lineText); });
                                break;
                        }
                    } else {
                        // A line that is not tag-shaped, including plain text, is printed exactly
                        // as it stands.
                        ExecuteCommand(() => { return FP.printText(line); });
                    }
                }
            } catch {
                // A failed line still closes the document before the failure goes on, so the
                // printer is not left inside it; the failure is the one reported.
                FP.endNonFiscalReceipt();
                throw;
            }

            // Runs only if every line printed without throwing.
            EndNonFiscalOperation();

            // Taken after printing, so the returned counters reflect the device after this
            // document.
            return GetCashRegisterData();
        }

        public CashRegisterDriverParameters GetCashRegisterDriverParameters() {
            // Widths are still reported for each font, although CanUseFontSizes tells the front
            // that font selection is not available.
            var result = new CashRegisterDriverParameters {
                CanPrintText = true,
                CanPrintBarcode = true,
                CanPrintLogo = true,
                CanPrintQRCode = true,
                CanUseFontSizes = false,       // так как ПТК работает в двин шрифте, указываем  что у нас нет поддержки выбора шрифта 
                Font0Width = 44,
                Font1Width = 42,
                Font2Width = 22,
                IsCancellationSupported = false,
                ZeroCashOnClose = false,
                IsBillTaskSupported = true,
                IsRegisterStatusSupported = false,
                SupportsPayInAfterSessionClose = false,
                PrintNonFiscalPrepayCheque = false,
                PrintDetailedChequeWithPrepay = true,
            };

            return result;
        }

        public CashRegisterResult GetCashRegisterData() {
            PluginLog.StartMethod(_log);

            // All four values are read from FP properties at call time; none are cached here.
            decimal outputData = (decimal)FP.CASH;
            string fiscalStateCashReceiptNumber = (string)FP.SN;
            int currentSession = (int)FP.SmenNum;
            int lastCheckNumber = (int)FP.LastReceiptNum;

            // The timestamp string uses the current culture's default DateTime format.
            var result = new CashRegisterResult(outputData, null, currentSession, fiscalStateCashReceiptNumber, lastCheckNumber, null, null, DateTime.Now.ToString(), null, null, null);

            PluginLog.FinishMethod(_log, "CashRegisterResult is", result, "GetCashRegisterData");

            return result;
        }

        public void RemoveDevice() {
            PluginContext.Log.InfoFormat($@"{MethodBase.GetCurrentMethod().Name} :: Device: {{0}} ({{1}}) was removed.", DeviceName, deviceId);
        }

        public CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task) {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");

            // Together with the check below, this makes the "Real request" log fire once every 31
            // calls. The counter runs from 0 to 31, and the call that finds 31 resets it to 0 and
            // logs, so the log comes on calls 1, 32, 63 and so on.
            if (counterShiftOpen > 30) {
                counterShiftOpen = 0;
            }

            if (counterShiftOpen == 0) {
                PluginContext.Log.Info(MethodBase.GetCurrentMethod().Name + " :: Real request ShiftIsOpened.");
            }

            counterShiftOpen++;

            // A shiftOpenOldState without a value is reported as "Error" in the status bar.
            string statusBarInfo = shiftOpenOldState.HasValue ? "OK" : "Error";

            // ErrorCode is FP's last error at the moment of the call; when shiftOpenOldState has
            // no value, Convert.ToInt32 yields 0 for SessionStatus.
            var result = new CashRegisterStatus() {
                ErrorCode = (int)FP.LastError,
                SessionStatus = Convert.ToInt32(shiftOpenOldState),
                StatusBarInfo = statusBarInfo
            };

            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");

            return result;
        }

        public QueryInfoResult GetQueryInfo() {
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. Get query info.", DeviceName, deviceId);

            // The display names come from resources looked up with CurrentCulture, not
            // CurrentUICulture, so they follow the regional culture setting.
            var result = new QueryInfoResult {
                SupportedCommands = new List<SupportedCommand> {
                    new SupportedCommand("PrintLastReceipt", Resource.ResourceManager.GetString("PrintLastReceiptString", CultureInfo.CurrentCulture)),
                    new SupportedCommand("PrintPeriodicReport", Resource.ResourceManager.GetString("PrintPeriodicReportString", CultureInfo.CurrentCulture))
                },
                CapQueryElectronicJournalByLastSession = false
            };

            return result;
        }
        #endregion
    }
}
