/*
 * Prints a cheque's payment totals on the fiscal printer, and handles session opening, cash pay-in
 * and pay-out, and X and Z reports. PrintTotals sends totals in a fixed order: each cash payment,
 * then any prepayment as a negative subtotal adjustment, then each card payment. A card payment is
 * printed with acquiring details from the plugin helpers when its name is in the configured list,
 * and as a plain total with a parsed payment type otherwise. Totals go through ExecuteCommand,
 * while the public Do* operations call CheckStarted, use NonFiscalCommand where they print, and
 * return GetCashRegisterData. GetDiscounts turns a sale's surcharge or discount into one signed
 * sum or percent.
 */
namespace Resto.Front.Api.DallaTra.BelsaViaCashRegister
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using Microsoft.CSharp.RuntimeBinder;
    using Extensions;
    using Helpers;
    using Resourses;
    using Devices;
    using Exceptions;
    using Data.Device;
    using Data.Device.Results;
    using Data.Device.Tasks;

    // ReSharper disable once ClassNeverInstantiated.Global
#pragma warning disable S110 // Inheritance tree of classes should not be too deep
    internal sealed partial class BelsaViaCashRegister : ICashRegister
#pragma warning restore S110 // Inheritance tree of classes should not be too deep
    {
        #region Methods

        #region PrintTotals
        private void PrintTotals(ChequeTask chequeTask)
        {
            _log.StartMethod();
            foreach (var chequeCashPayment in chequeTask.CashPayments)
            {
                // ReSharper disable once CSharpWarnings::CS0618
                var sum = (double)chequeCashPayment.Sum;
                // Cash payments always use payment type 0, and each cash payment is sent as its
                // own printRecTotal call.
                ExecuteCommand(() => FP.printRecTotal(sum, 0));
                _log.DebugInfo($"FP.printRecTotal(\"{sum}\", \"0\")");
            }

            // The prepayment is applied after the cash totals and before any card total, so its
            // adjustment lands between them on the receipt.
            if (chequeTask.PrepaymentSum != decimal.Zero)
            {
                DoPrepayment(chequeTask.PrepaymentSum);
            }

            // With no card payments the method returns here, so FinishMethod is logged only when
            // card payments exist.
            if (chequeTask.CardPayments == null || chequeTask.CardPayments.Count == 0)
            {
                return;
            }
            foreach (var cardPayment in chequeTask.CardPayments)
            {
                // A PaymentRegisterId that does not parse as an integer (null, empty or text)
                // falls back to payment type 1; for example "3" gives 3 and "" gives 1.
                var paymentTypeNumber = int.TryParse(cardPayment.PaymentRegisterId, out var value) ? value : 1;
                if (IsCardInfoRequired(cardPayment.Name))
                {
                    // The acquiring details are requested using the card payment's sum, the order
                    // id, the card name and the text printed after the cheque.
                    var cardPayInfo = PluginPaymentHelpers.GetPaymentCards(cardPayment.Sum, chequeTask.OrderId, cardPayment.Name, chequeTask.TextAfterCheque);
                    // ReSharper disable once RedundantArgumentDefaultValue
                    if (cardPayInfo == null)
                    {
                        PluginContext.Log.DebugError("cardPayInfo is null");
                        // Missing card details abort the whole totals step, and cash and
                        // prepayment commands already issued above are not undone here.
                        throw new PaymentActionFailedException(Resource.CardInformationMissing, false);
                    }
                    _log.DebugInfo($@"FP.printRecTotalCard(""{cardPayInfo.PaymentAmount}"", ""{cardPayInfo.AcquirerId}"", ""{cardPayInfo.TerminalId}"", ""{cardPayInfo.CommissionAmount}"", ""{cardPayInfo.OperationName}"", ""{cardPayInfo.CardNumber}"",
                          ""{cardPayInfo.PaymentSystem}"", ""{cardPayInfo.AuthorizationCode}"", ""{cardPayInfo.TransactionRrn}"")");
                    // On this path the printed amount is cardInfo.PaymentAmount rather than
                    // cardPayment.Sum, and paymentTypeNumber is not used.
                    ExecuteCommand(() =>
                        FP.printRecTotalCard(cardPayInfo.PaymentAmount, cardPayInfo.AcquirerId, cardPayInfo.TerminalId, cardPayInfo.CommissionAmount, cardPayInfo.OperationName
                        , cardPayInfo.CardNumber, cardPayInfo.PaymentSystem, cardPayInfo.AuthorizationCode, cardPayInfo.TransactionRrn));
                }
                else
                {
                    _log.DebugInfo($@"FP.printRecTotal({(double)cardPayment.Sum}, {paymentTypeNumber}))");
                    // ReSharper disable once CSharpWarnings::CS0618
                    ExecuteCommand(() => FP.printRecTotal((double)cardPayment.Sum, paymentTypeNumber));
                }
            }
            _log.FinishMethod();
        }
        #endregion PrintTotals

        #region DoPrepayment
        /// <summary>
        /// Sends the prepayment as a negative subtotal adjustment with a zero second argument; a
        /// prepayment of 150 becomes printRecSubtotalAdjustment(-150.0, 0).
        /// </summary>
        private void DoPrepayment(decimal prepaymentSum)
        {
            _log.StartMethod("prepaymentSum is ", prepaymentSum);
            _log.DebugInfo($"FP.printRecSubtotalAdjustment({(double)-prepaymentSum}, {0})");
            ExecuteCommand(() => FP.printRecSubtotalAdjustment(-(double)prepaymentSum, 0d));
            _log.FinishMethod();
        }
        #endregion DoPrepayment

        #region IsCardInfoRequired
        private bool IsCardInfoRequired(string cardName)
        {
            _log.StartMethod();
            // With no BankCardWithDetails setting, no card needs details, and every card payment
            // takes the plain printRecTotal path.
            if (belsaViaSettings.BankCardWithDetails == null)
            {
                return false;
            }
            // The setting is a comma-separated list with empty entries dropped and spaces kept;
            // "Visa,,MC" gives ["Visa", "MC"], while "Visa, MC" gives ["Visa", " MC"].
            var belsaViaCards = belsaViaSettings.BankCardWithDetails.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            _log.FinishMethod("belsaViaCards is:", belsaViaCards);
            return cardName.EqualsCards(belsaViaCards);
        }
        #endregion IsCardInfoRequired

        #region GetDiscounts
        /// <summary>
        /// Checks IncreaseSum, Increase, DiscountSum and Discount in that order, and the first one
        /// with a positive value wins. Surcharges come out positive and discounts negative, so at
        /// most one output is non-zero. For example, DiscountSum 20 with Discount 5 gives
        /// discountSum -20 and discountPercent 0. If none is positive, both outputs stay 0.
        /// </summary>
        private void GetDiscounts(ChequeSale chequeSale, out double discountSum, out double discountPercent)
        {
            discountSum = 0;
            discountPercent = 0;
            if (chequeSale.IncreaseSum.GetValueOrDefault() > 0)
            {
                discountSum = (double)chequeSale.IncreaseSum.GetValueOrDefault();
                return;
            }
            if (chequeSale.Increase.GetValueOrDefault() > 0)
            {
                discountPercent = (double)chequeSale.Increase.GetValueOrDefault();
                return;
            }
            if (chequeSale.DiscountSum.GetValueOrDefault() > 0)
            {
                discountSum = (double)(-chequeSale.DiscountSum.GetValueOrDefault());
                return;
            }
            if (chequeSale.Discount.GetValueOrDefault() > 0)
            {
                discountPercent =
                    (double)(-chequeSale.Discount.GetValueOrDefault());
            }
        }
        #endregion GetDiscounts

        #region DoOpenSession
        /// <summary>
        /// Sends no command to the device: it only checks that the register is started, logs, and
        /// returns the current register data.
        /// </summary>
        public CashRegisterResult DoOpenSession(OpenSessionTask task, Data.Security.IUser cashier, UI.IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            CheckStarted();
            PluginContext.Log.InfoFormat("Device: {0} ({1}). Session opened.", DeviceName, deviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            return GetCashRegisterData();
        }
        #endregion DoOpenSession

        #region PayIn
        public CashRegisterResult DoPayIn(PayInTask task, Data.Security.IUser cashier, UI.IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: started.");
            CheckStarted();

            // A pay-in is printed as a positive printRecCash amount, and DoPayOut uses the same
            // call with the sign flipped.
            NonFiscalCommand(() => FP.printRecCash((double)task.Sum));
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayIn.", DeviceName, deviceId);

            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: finished.");
            return GetCashRegisterData();
        }
        #endregion PayIn

        #region PayOut
        public CashRegisterResult DoPayOut(PayOutTask task, Data.Security.IUser cashier, UI.IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} : started.");
            CheckStarted();

            // A pay-out of 500 is sent as printRecCash(-500.0).
            NonFiscalCommand(() => FP.printRecCash((double)-task.Sum));
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayOut.", DeviceName, deviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum}  :: finished.");
            return GetCashRegisterData();
        }
        #endregion PayOut

        #region XReport
        public CashRegisterResult DoXReport(XReportTask task, Data.Security.IUser cashier, UI.IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            CheckStarted();

            // The X report goes through NonFiscalCommand like pay-in and pay-out, and
            // counterShiftOpen is set only after the report command returns.
            NonFiscalCommand(() => FP.printXReport());
            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. X-Report printed.", DeviceName, deviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            counterShiftOpen = 31; // Номер последней смены
            return GetCashRegisterData();
        }
        #endregion XReport

        #region ZReport
        public CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, Data.Security.IUser cashier, UI.IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: started.");
            CheckStarted();

            // The Z report uses the same sequence as the X report, including setting
            // counterShiftOpen to the same value afterwards.
            NonFiscalCommand(() => FP.printZReport());
            PluginContext.Log.InfoFormat("Device: {0} ({1}). Z-Report printed.", DeviceName, deviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} :: finished.");
            counterShiftOpen = 31; // Номер последней смены
            return GetCashRegisterData();
        }
        #endregion ZReport

        #endregion Methods
    }
}
