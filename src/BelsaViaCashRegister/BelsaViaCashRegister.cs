/*
 * Runs a fiscal printer through a late-bound COM driver object and exposes it as a cash register
 * device. DoCheque opens a fiscal receipt (sale or refund), prints the cheque's leading text, each
 * sale line, the totals and the trailing text, then closes the receipt. Every driver call goes
 * through ExecuteCommand, which turns a false return into a logged DeviceException. DirectIo
 * accepts two command codes: a duplicate of the last receipt, and a periodic report whose period
 * comes from a window. The customer display methods and DoBillCheque print nothing.
 */
namespace Resto.Front.Api.DallaTra.BelsaViaCashRegister
{
    using System;
    using Helpers;
    using Extensions;
    using Resto.Front.Api.Devices;
    using Resto.Front.Api.Data.Device;
    using Resto.Front.Api.Data.Device.Settings;
    using Resto.Front.Api.Data.Device.Tasks;
    using Resto.Front.Api.Data.Device.Results;
    using Resto.Front.Api.Data.Security;
    using System.Xml.Linq;
    using Resto.Front.Api.Exceptions;
    using Resourses;

    internal sealed partial class BelsaViaCashRegister : ICashRegister
    {
        /// <summary>
        /// ProgID of the printer's COM driver, activated late-bound in Init().
        /// </summary>
        private const string progID = "DriverFprnM45.FprnM45";

        private readonly Guid deviceId;
        private readonly ILog _log;
        /// <summary>
        /// Both settings fields are set once in the constructor; belsaViaSettings is built from the
        /// same CashRegisterSettings object.
        /// </summary>
        private CashRegisterSettings cashRegisterSettings;
        private BelsaViaSettings belsaViaSettings;

        // Connection fields filled by Init() and read by OpenDevice().
        private int BaudRate;
        private int Protocol;
        private bool IsCom;
        private string ComPort;
        private string IpAddress;
        private int IpPort;

        private Type FPType;
        /// <summary>
        /// Because FP is dynamic, driver members such as printRecItem or LastErrorText are bound at
        /// run time, so a wrong name or argument list fails only when called, and that binder
        /// exception leaves ExecuteCommand without its error logging.
        /// </summary>
        private dynamic FP;

        private int counterShiftOpen;
        private bool? shiftOpenOldState;

        public BelsaViaCashRegister(Guid deviceId, CashRegisterSettings settings)
        {
            this.deviceId = deviceId;
            cashRegisterSettings = settings;
            belsaViaSettings = new BelsaViaSettings(settings);
            // The log is taken from PluginContext at construction, so PluginContext must already
            // be set up before a device object is created.
            _log = PluginContext.Log;
        }

        public Guid DeviceId => deviceId;

        public string DeviceName => cashRegisterSettings.FriendlyName;

        public State State { get; private set; }

        /// <summary>
        /// Of the methods here, only DoCheque calls this check; DirectIo and DoBillCheque run
        /// whatever the State.
        /// </summary>
        private void CheckStarted()
        {
            if (State != State.STARTED)
            {
                throw new DeviceNotStartedException(Resource.DeviceNotStartedString);
            }
        }

        /// <summary>
        /// Runs one driver call; a false answer is logged with the driver's error and thrown as
        /// DeviceException, so a refused command never passes silently.
        /// </summary>
        private void ExecuteCommand(Func<bool> command)
        {
            if (command())
            {
                return;
            }
            // The dynamic error properties are cast to int for the message; both the basic and the
            // extended error pairs are logged, but only LastErrorText goes into the exception.
            _log.Error($"{nameof(ExecuteCommand)} :: Error code - {(int)FP.LastError}, Error text - {FP.LastErrorText}");
            _log.Error($"{nameof(ExecuteCommand)} :: ErrorEx code - {(int)FP.LastErrorEx}, ErrorEx text - {FP.LastErrorExText}");
            // The cast to string fixes the DeviceException constructor at compile time; a dynamic
            // argument would defer that choice to run time.
            throw new DeviceException((string)FP.LastErrorText);
        }

        /// <summary>
        /// A command that is a document of its own (reports, cash in/out, duplicate, periodic report).
        /// </summary>
        private void NonFiscalCommand(Func<bool> command)
        {
            ExecuteCommand(command);
        }

        /// <summary>
        /// Opens the fiscal receipt: 0 for a sale, 1 for a refund or cancellation. The cashier's name
        /// goes to the printer only while the PrintCashierName setting is on.
        /// </summary>
        private void BeginFiscalOperation(int operationType, string cashierName)
        {
            // A missing setting or a null Value counts as off, so the cashier's name is sent only
            // when the setting is explicitly true; otherwise an empty string is passed.
            var cashier = belsaViaSettings.PrintCashierName?.Value == true ? cashierName : string.Empty;
            ExecuteCommand(() => FP.beginFiscalReceipt(operationType, cashier));
        }

        private void EndFiscalOperation()
        {
            ExecuteCommand(() => FP.endFiscalReceipt());
        }

        private void BeginNonFiscalOperation()
        {
            ExecuteCommand(() => FP.beginNonFiscalReceipt());
        }

        private void EndNonFiscalOperation()
        {
            ExecuteCommand(() => FP.endNonFiscalReceipt());
        }

        /// <summary>
        /// Prints the cheque's text before or after the sale; nothing for a missing document or None.
        /// </summary>
        private void PrintNonFiscalData(ChequeTask chequeTask, BelsaViaTypes.PrintReceiptType printReceiptType)
        {
            // Any receipt type other than the two text types, None included, maps to null, and
            // nothing is printed.
            var document = printReceiptType switch
            {
                BelsaViaTypes.PrintReceiptType.TextBeforeCheque => chequeTask.TextBeforeCheque,
                BelsaViaTypes.PrintReceiptType.TextAfterCheque => chequeTask.TextAfterCheque,
                _ => null,
            };
            if (document?.Markup != null)
            {
                PrintNonFiscalData(document.Markup);
            }
        }

        private void PrintNonFiscalData(XElement data)
        {
            _log.StartMethod();
            // If the markup yields no lines, nothing is printed, not even the separator.
            var textLines = PrintHelpers.GetTextLines(data);
            if (textLines.Count > 0)
            {
                // A 30-dash separator is printed through the string overload, ahead of the text
                // lines.
                PrintNonFiscalData(new string('-', 30));
                foreach (var line in textLines)
                {                    
                    // Each line is its own printText call; if line three fails, lines one and two
                    // are already on the paper when the DeviceException is thrown.
                    ExecuteCommand(() =>
                    {
                        return FP.printText(line);
                    });
                    _log.DebugInfo($"Line added: {line}");
                }
            }            
            _log.FinishMethod();
        }
        
        private void PrintNonFiscalData(string data)
        {
            _log.StartMethod();
            ExecuteCommand(() =>
                {
                    return FP.printText(data);
                });
           
            _log.FinishMethod($"Line added: {data}");
        }
        
        public void CustomerDisplayIdle(TimeSpan timeToIdle)
        {
            var mb = System.Reflection.MethodBase.GetCurrentMethod();

            // The inner Format builds a template such as "CustomerDisplayIdle :: Device: {0}
            // ({1}).", which InfoFormat then fills with the name and id; the display itself
            // receives nothing.
            PluginContext.Log.InfoFormat(String.Format("{0} :: Device: {1} ({2}).", mb.Name, "{0}", "{1}"), DeviceName,
                deviceId);
                
        }

        public void CustomerDisplayText(CustomerDisplayTextTask task)
        {
            var mb = System.Reflection.MethodBase.GetCurrentMethod();

            PluginContext.Log.InfoFormat(String.Format("{0} :: Device: {1} ({2}).", mb.Name, "{0}", "{1}"), DeviceName,
                deviceId);
        }

        public DirectIoResult DirectIo(DirectIoTask task, IUser cashier, UI.IViewManager viewManager)
        {
            // A null command code is rejected before any logging or printing.
            if (task.CommandCode == null)
            {
                throw new ArgumentNullException(nameof(task.CommandCode));
            }

            // The default "OK" result is returned for PrintLastReceipt and also for any unknown
            // command code, since the switch has no default branch.
            var result = new DirectIoResult
            {
                ResultData = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Message", "OK"}
                },
            };

            var mb = System.Reflection.MethodBase.GetCurrentMethod();

            PluginContext.Log.Info(String.Format("{0} :: '{1} ({2})' started.", mb.Name, DeviceName, deviceId));

            try
            {
                switch (task.CommandCode)
                {
                    case "PrintLastReceipt":
                    {
                        PluginContext.Log.Info(String.Format("{0} (PrintLastReceipt) :: '{1} ({2})' started.", mb.Name,
                            DeviceName,
                            deviceId));
                        NonFiscalCommand(() =>
                        {
                            return FP.printDuplicateReceipt();
                        });
                        break;
                    }
                    case "PrintPeriodicReport":
                    {
                        PluginContext.Log.Info(String.Format("{0} (PrintPeriodicReport) :: '{1} ({2})' started.",
                            mb.Name, DeviceName,
                            deviceId));

                        // A null tuple or an empty second element means no usable period; then an
                        // "Error" entry is returned and nothing is printed.
                        var dataForReport = GetPeriodForReport();
                        if (dataForReport == null || 
                            String.IsNullOrEmpty(dataForReport.Item2))
                        {
                            result.ResultData = new System.Collections.Generic.Dictionary<string, string>
                            {
                                {"Error", Resource.CommandNotExecutedString ?? ""}
                            };
                        }
                        else
                        {
                            NonFiscalCommand(() =>
                            {
                                // The three tuple items go to the driver unchanged: an int, then
                                // two strings.
                                return FP.printPeriodicReport(dataForReport.Item1, dataForReport.Item2, dataForReport.Item3);
                            });

                            // On success, the whole result is replaced, so the default "OK"
                            // message becomes the localized success text.
                            result = new DirectIoResult
                            {
                                ResultData = new System.Collections.Generic.Dictionary<string, string>
                                {
                                    {"Message", Resource.CommandSuccessfulString ?? ""}
                                },
                            };
                        }
                        break;
                    }
                }

                PluginContext.Log.Info(String.Format("{0} :: '{1} ({2})' finished.", mb.Name,
                    DeviceName, deviceId));
            }
            catch (Exception ex)
            {
                // Every exception, including a DeviceException from a refused driver command, ends
                // here and is returned as a "Message" entry instead of being rethrown; the caller
                // learns of the failure only from that text.
                string message = Resource.ResourceManager.GetString("CommandUnSuccessfulString", System.Globalization.CultureInfo.CurrentCulture) +
                                 Environment.NewLine + ex.Message;
                result.ResultData = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Message", message }
                };

                PluginContext.Log.Error(String.Format("{0} ::  {1} ({2})", mb.Name, DeviceName,
                    deviceId), ex);
            }

            return result;
        }

        /// <summary>
        /// Kept out of DirectIo, so that DirectIo itself names no window type: a runtime without WPF
        /// still runs its other commands.
        /// </summary>
        private static Tuple<int, string, string> GetPeriodForReport()
        {
            // ThreadJoin blocks the calling thread until the window thread ends, so GetResult is
            // read only after the user has closed the window.
            PluginStartWindowHelpers.StartWindow();
            PluginStartWindowHelpers.ThreadJoin();

            return PluginStartWindowHelpers.GetResult();
        }

        public CashRegisterResult DoBillCheque(BillTask billTask, UI.IViewManager viewManager)
        {
            var mb = System.Reflection.MethodBase.GetCurrentMethod();

            PluginContext.Log.InfoFormat(String.Format("{0} :: Device: {1} ({2}).", mb.Name, "{0}", "{1}"), DeviceName,
                deviceId);

            // No driver command is issued for a bill; only the register data is returned.
            return GetCashRegisterData();
        }

        public CashRegisterResult DoCheque(ChequeTask chequeTask, UI.IViewManager viewManager, IOperationDataContext context, IOperationService operationService)
        {
            _log.StartMethod("chequeTask is", chequeTask);
            CheckStarted();
            // Example: a refund or a cancellation gives 1, and an ordinary sale gives 0.
            var operationType = (chequeTask.IsRefund || chequeTask.IsCancellation) ? 1 : 0;
            // The receipt is opened before the leading text is printed, so that text prints inside
            // the fiscal receipt; EndFiscalOperation is reached only when every step before it
            // succeeds.
            BeginFiscalOperation(operationType, chequeTask.CashierName);
            PrintNonFiscalData(chequeTask, BelsaViaTypes.PrintReceiptType.TextBeforeCheque);
            ProceedSales(chequeTask.OrderId, chequeTask.Sales);
            PrintTotals(chequeTask);
            PrintNonFiscalData(chequeTask, BelsaViaTypes.PrintReceiptType.TextAfterCheque);
            EndFiscalOperation();
            _log.FinishMethod();
            return GetCashRegisterData();
        }
        private void ProceedSales(Guid ChequeTaskOrderId, System.Collections.Generic.List<ChequeSale> sales)
        {
            _log.StartMethod();
            // Sales are printed in list order, and each valid one becomes a printRecItem call.
            foreach (var sale in sales)
            {
                _log.DebugInfo("sale is", sale);
                // The Sum check comes before the TaxId check, so a zero-sum line with a bad TaxId
                // is skipped rather than thrown.
                if (!sale.Sum.HasValue || sale.Sum.Value == 0)
                {
                    _log.DebugWarn("This product had emptied or null Sum. Skipped.");
                    continue;
                }
                // An empty TaxId, or one that is not a number, throws and aborts the whole cheque
                // after the fiscal operation has already been opened; nothing here ends that operation.
                if (!int.TryParse(sale.TaxId, out var saleTaxId))
                {
                    _log.DebugError($"TaxId not configured for position {sale.Name}");
                    throw new DeviceException(Resource.UnknownTaxRateString, sale.Name);
                }
                // This data is printed before the Price check, so it still prints for a line that
                // is then skipped for a zero or null Price.
                if (sale.UkraineChequeSaleData != null)
                {
                    PluginUkraineChequeSaleDataHelpers.PrintSaleData(FP, sale, ChequeTaskOrderId, sales);
                }
                // Both discount values are passed to printRecItem exactly as GetDiscounts returns
                // them.
                GetDiscounts(sale, out var discountSum, out var discountPercent);
                if (!sale.Price.HasValue || sale.Price.Value == 0)
                {
                    PluginHelpers.Debug(_log, $"This product had emptied or null Price. Skipped.");
                    continue;
                }
                // Example: Price 2.50 and Amount 3 are logged and sent as 2.5 and 3 (doubles),
                // together with the parsed tax id and the two discount values.
                _log.DebugInfo($"FP.printRecItem(\"{sale.Name}\", {(double)sale.Price.Value}, {(double)sale.Amount.Value}, {saleTaxId}, {discountSum}, {discountPercent})");
                ExecuteCommand(() =>
                {
                    // The lambda captures this iteration's sale and saleTaxId, and ExecuteCommand
                    // runs it at once, before the loop moves on.
                    return FP.printRecItem(sale.Name, (double)sale.Price.Value, (double)sale.Amount.Value, saleTaxId, discountSum, discountPercent);
                });
            }
            _log.FinishMethod();
        }
    }
}
