// Stand-in for the fiscal printer's COM driver (ProgID "DriverFprnM45.FprnM45"): the printer and its driver are a
// device that isn't here. It keeps the printer's state, answers each command from that state as a printer would,
// and keeps in Journal, in order, what it printed. The register calls it late-bound, as it calls the driver.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Interop.DriverFprnM45
{
    [ProgId("DriverFprnM45.FprnM45")]
    public class FprnM45
    {
        private static readonly int[] Protocols = { 0, 1, 2, 3, 4, 5, 6, 7, 100 };

        private bool started;
        private bool portOpen;
        private bool nonFiscalOpen;
        private int? receiptType;

        public List<string> Journal { get; } = new List<string>();
        public decimal CASH { get; private set; }
        public string SN { get; } = "SI0000451";
        public int SmenNum { get; private set; } = 1;
        public int LastReceiptNum { get; private set; }
        public double ReceiptTotal { get; private set; }
        public int LastError { get; private set; }
        public string LastErrorText { get; private set; } = "";
        public int LastErrorEx => LastError;
        public string LastErrorExText => LastErrorText;

        public bool start(int protocol)
        {
            if (!Protocols.Contains(protocol)) return Fail(1, $"Unknown protocol {protocol}");
            started = true;
            return Done();
        }

        public bool stop()
        {
            started = false;
            return Done();
        }

        public bool openPort(string port, int baudRate)
        {
            if (!started) return Fail(2, "Driver not started");
            if (!Regex.IsMatch(port ?? "", @"^COM\d+$") || baudRate <= 0) return Fail(3, $"Cannot open {port} at {baudRate}");
            portOpen = true;
            return Done();
        }

        public bool openPortEx(string address, int port)
        {
            if (!started) return Fail(2, "Driver not started");
            if (string.IsNullOrEmpty(address) || port == 0) return Fail(3, $"Cannot connect to {address}:{port}");
            portOpen = true;
            return Done();
        }

        public bool closePort()
        {
            portOpen = false;
            return Done();
        }

        public bool beginFiscalReceipt(int operationType, string cashierName)
        {
            if (!Idle() || operationType is not (0 or 1)) return Fail(4, "Cannot open a fiscal receipt");
            receiptType = operationType;
            ReceiptTotal = 0;
            return Print($"OPEN {(operationType == 0 ? "SALE" : "REFUND")} cashier '{cashierName}'");
        }

        /// <summary>Closing a fiscal receipt numbers it.</summary>
        public bool endFiscalReceipt()
        {
            if (!InReceipt()) return false;
            receiptType = null;
            return Print($"CLOSE #{++LastReceiptNum} total {Text(ReceiptTotal)}");
        }

        public bool beginNonFiscalReceipt()
        {
            if (!Idle()) return false;
            nonFiscalOpen = true;
            return Print("OPEN TEXT");
        }

        public bool endNonFiscalReceipt()
        {
            if (!nonFiscalOpen) return Fail(4, "No document is open");
            nonFiscalOpen = false;
            return Print("CLOSE TEXT");
        }

        public bool printText(string text) => (nonFiscalOpen || receiptType != null) ? Print("TEXT " + text) : Fail(4, "No document is open");

        public bool printRecItem(string name, double price, double quantity, int taxIndex, double discountSum, double discountPercent)
        {
            if (!InReceipt()) return false;
            var sum = price * quantity + discountSum;
            sum += sum * discountPercent / 100;
            ReceiptTotal += sum;
            return Print($"ITEM {name} {Text(price)} x {Text(quantity)} tax {taxIndex} adj {Text(discountSum)}/{Text(discountPercent)}% = {Text(sum)}");
        }

        public bool printRecSubtotalAdjustment(double sum, double percent)
        {
            if (!InReceipt()) return false;
            ReceiptTotal += sum + ReceiptTotal * percent / 100;
            return Print($"ADJUST {Text(sum)}/{Text(percent)}%");
        }

        /// <summary>Payment type 0 is cash: a sale brings it into the drawer, a refund takes it out.</summary>
        public bool printRecTotal(double sum, int paymentType)
        {
            if (!InReceipt()) return false;
            if (paymentType == 0) CASH += (receiptType == 1 ? -1 : 1) * (decimal)sum;
            return Print($"TOTAL {Text(sum)} type {paymentType}");
        }

        public bool printRecTotalCard(decimal sum, string acquirerId, string terminalId, double commission, string operationName,
            string cardNumber, string paymentSystem, string authorizationCode, string rrn) =>
            InReceipt() && Print($"CARD {Text((double)sum)} acquirer {acquirerId} terminal {terminalId} commission {Text(commission)} " +
                $"operation {operationName} card {cardNumber} system {paymentSystem} auth {authorizationCode} rrn {rrn}");

        public bool SetA(string code, bool flag) => InReceipt() && Print($"A {code.Trim()}");

        public bool SetB(string code, bool flag) => InReceipt() && Print($"B {code}");

        public bool SetU(string code, bool flag) => InReceipt() && Print($"U {code}");

        public bool printRecCash(double sum)
        {
            if (!Idle()) return false;
            if (CASH + (decimal)sum < 0) return Fail(5, "Not enough cash");
            CASH += (decimal)sum;
            return Print($"CASH {Text(sum)}");
        }

        public bool printXReport() => Idle() && Print($"X REPORT shift {SmenNum} cash {Text((double)CASH)}");

        public bool printZReport() => Idle() && Print($"Z REPORT shift {SmenNum++} cash {Text((double)CASH)}");

        public bool printDuplicateReceipt() =>
            Idle() && (LastReceiptNum > 0 ? Print($"DUPLICATE #{LastReceiptNum}") : Fail(6, "No receipt to repeat"));

        public bool printPeriodicReport(int reportType, string from, string to) => Idle() && Print($"PERIODIC {reportType} {from} {to}");

        public bool openCashDrawer() => portOpen ? Print("DRAWER") : Fail(2, "Port not open");

        private bool InReceipt() => receiptType != null || Fail(4, "No fiscal receipt is open");

        /// <summary>The port is open and no document is: a command that is a document of its own may run.</summary>
        private bool Idle()
        {
            if (!portOpen) return Fail(2, "Port not open");
            return receiptType == null && !nonFiscalOpen || Fail(4, "A document is open");
        }

        private bool Print(string record)
        {
            Journal.Add(record);
            return Done();
        }

        private bool Done()
        {
            LastError = 0;
            LastErrorText = "";
            return true;
        }

        private bool Fail(int code, string text)
        {
            LastError = code;
            LastErrorText = text;
            return false;
        }

        private static string Text(double value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
