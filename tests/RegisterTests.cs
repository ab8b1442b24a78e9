/*
 * Runs each device job on a register that HostTest has already connected and set STARTED, then
 * reads the printer's journal, cash and counters to see what the job sent. FailingDriver wraps the
 * same printer class but answers false, or throws, for one named command, which is how refusals
 * and a printer that stops answering are produced. A register taken straight from the factory
 * checks the not-started guard. The log is static and shared, so counts are taken against a value
 * read before the calls.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Exceptions;
using Xunit;

namespace BelsaVia.Tests
{
    /// <summary>The device jobs, behind the licence, through a started register and the driver stand-in.</summary>
    public class RegisterTests : HostTest
    {
        /// <summary>
        /// Printed as its own text line before the text that goes ahead of the cheque and again
        /// before the text that follows it.
        /// </summary>
        private const string Separator = "TEXT ------------------------------";

        [Fact]
        public void Cheque_PrintsTextBefore_Lines_Totals_Prepayment_Cards_TextAfter_ThenCloses_AndARefusedCashTotalThrows()
        {
            var (register, printer) = StartedRegister();
            var task = new ChequeTask
            {
                CashierName = "Olena",
                Sales = { new ChequeSale { Name = "Coffee", Price = 40, Amount = 2, Sum = 80, TaxId = "1", DiscountSum = 10 } },
                CashPayments = { new ChequeCashPayment { Sum = 20 } },
                PrepaymentSum = 10,
                CardPayments = { new ChequeCardPayment { Name = "Card", PaymentRegisterId = "3", Sum = 30 }, new ChequeCardPayment { Name = "Other", Sum = 10 } },
                TextBeforeCheque = Document(new XElement("f0", "Table 5")),
                TextAfterCheque = Document(new XElement("f0", "Thank you")),
            };

            // Worked trace: one sale of 40 x 2 = 80 less a 10 discount gives 70; cash 20 goes as
            // type 0, the 10 prepayment as an adjustment of -10, the card with register id 3 as
            // type 3, the card without one as type 1, and the cheque closes at 70 - 10 = 60, while
            // the result reports only the cash 20.
            var result = register.DoCheque(task, null, null, null);

            Assert.Equal(new[]
            {
                "OPEN SALE cashier 'Olena'", Separator, "TEXT Table 5",
                "ITEM Coffee 40 x 2 tax 1 adj -10/0% = 70",
                "TOTAL 20 type 0", "ADJUST -10/0%", "TOTAL 30 type 3", "TOTAL 10 type 1",
                Separator, "TEXT Thank you", "CLOSE #1 total 60",
            }, printer.Journal);
            Assert.Equal((1, 20m), (result.DocumentNumber, result.CashSum));
            // printRecTotal answering false is enough to turn the whole cheque into a
            // DeviceException.
            var (refusing, _) = StartedRegister(driver: new FailingDriver("printRecTotal"));
            Assert.Throws<DeviceException>(() => refusing.DoCheque(new ChequeTask { CashPayments = { new ChequeCashPayment { Sum = 5 } } }, null, null, null));
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void RefundOrCancellation_OpensType1_TakesCashOut_AndLeavesOutTheCashierWhenNotToBePrinted(bool isRefund, bool isCancellation)
        {
            // The pay-in of 100 gives cash to take out, leaving 100 - 30 = 70, and is the
            // journal's first entry, which is why the open line is read at index 1.
            var (register, printer) = StartedRegister(Settings(printCashier: false));
            register.DoPayIn(new PayInTask { Sum = 100 }, null, null);

            register.DoCheque(new ChequeTask
            {
                IsRefund = isRefund,
                IsCancellation = isCancellation,
                CashierName = "Olena",
                Sales = { new ChequeSale { Name = "Tea", Price = 30, Amount = 1, Sum = 30, TaxId = "2" } },
                CashPayments = { new ChequeCashPayment { Sum = 30 } },
            }, null, null, null);

            // Refund and cancellation both open a refund receipt; with PrintCashierName off, the
            // cashier prints empty.
            Assert.Equal("OPEN REFUND cashier ''", printer.Journal[1]);
            Assert.Equal(70m, printer.CASH);
        }

        [Fact]
        public void BillCheque_And_OpenSession_ReturnTheRegisterData()
        {
            var (register, printer) = StartedRegister();

            Assert.Equal(printer.SN, register.DoBillCheque(new BillTask(), null).SerialNumber);
            // A fresh printer reports shift 1.
            Assert.Equal(1, register.DoOpenSession(new OpenSessionTask(), null, null).Session);
        }

        [Fact]
        public void PayIn_And_PayOut_MoveTheCash_AndARefusedPayOutThrows()
        {
            var (register, printer) = StartedRegister();

            register.DoPayIn(new PayInTask { Sum = 500 }, null, null);
            var result = register.DoPayOut(new PayOutTask { Sum = 200 }, null, null);

            Assert.Equal(new[] { "CASH 500", "CASH -200" }, printer.Journal);
            Assert.Equal(300m, result.CashSum);
            // Paying out 1000 against the 300 left is refused, and the DeviceException carries the
            // text Not enough cash.
            var refused = Assert.Throws<DeviceException>(() => register.DoPayOut(new PayOutTask { Sum = 1000 }, null, null));
            Assert.Equal("Not enough cash", refused.Message);
        }

        [Fact]
        public void XReport_And_ZReport_ArePrinted_AndZClosesTheShift()
        {
            var (register, printer) = StartedRegister();

            register.DoXReport(new XReportTask(), null, null);
            var result = register.DoZReport(null, new ZReportTask(), null, null);

            Assert.Equal(new[] { "X REPORT shift 1 cash 0", "Z REPORT shift 1 cash 0" }, printer.Journal);
            // Closing the shift with Z moves the session counter from 1 to 2.
            Assert.Equal(2, result.Session);
        }

        [Fact]
        public void PrintText_PrintsEachLineInADocument_StrippingLeadingTags_AndDroppingBlankLines_AndClosesItWhenALineIsRefused()
        {
            var (register, printer) = StartedRegister();
            // Five parts: a font element, a barcode, a page cut, plain text with a blank line
            // between two lines, and an f0 element with an attribute.
            var document = Document(new XElement("f1", "Big"), new XElement("barcode", new XAttribute("data", "123"), "123"),
                new XElement("pagecut"), new XText("plain text\r\n\r\nnext"), new XElement("f0", new XAttribute("x", "a b"), "raw"));

            register.PrintText(new PrintTextTask { Document = document }, null, null);

            // Tags are dropped from the f1 and barcode lines, the page cut and the blank line give
            // no line, and the f0 element with an attribute prints as raw markup.
            Assert.Equal(new[] { "OPEN TEXT", "TEXT Big", "TEXT 123", "TEXT plain text", "TEXT next", "TEXT <f0 x=\"a b\">raw</f0>", "CLOSE TEXT" },
                printer.Journal);
            // When printText is refused, the job throws but the text document is still closed.
            var (refusing, refusingPrinter) = StartedRegister(driver: new FailingDriver("printText"));
            Assert.Throws<DeviceException>(() => refusing.PrintText(new PrintTextTask { Document = document }, null, null));
            Assert.Equal("CLOSE TEXT", refusingPrinter.Journal.Last());
        }

        [Fact]
        public void Drawer_IsOpened_AndReportedClosed()
        {
            var (register, printer) = StartedRegister();

            register.OpenDrawer(null, null);

            Assert.Equal("DRAWER", printer.Journal.Single());
            // Right after opening, the register still reports the drawer as closed.
            Assert.False(register.IsDrawerOpened());
        }

        [Fact]
        public void RegisterData_Status_DeviceInfo_AndQueryInfo()
        {
            var (register, printer) = StartedRegister();
            register.DoPayIn(new PayInTask { Sum = 15 }, null, null);

            var data = register.GetCashRegisterData();
            var status = register.GetCashRegisterStatus(new GetCashRegisterStatusTask());

            // After one pay-in of 15 on a fresh printer: cash 15, shift 1, and no document yet.
            Assert.Equal((15m, printer.SN, 1, 0), (data.CashSum, data.SerialNumber, data.Session, data.DocumentNumber));
            Assert.Equal((0, 1, "OK"), (status.ErrorCode, status.SessionStatus, status.StatusBarInfo));
            Assert.Equal(State.STARTED, register.GetDeviceInfo().State);
            Assert.Equal(new[] { "PrintLastReceipt:Print last receipt", "PrintPeriodicReport:Print periodic report" },
                register.GetQueryInfo().SupportedCommands.Select(command => command.Code + ":" + command.Name));
        }

        [Fact]
        public void Status_RequestsTheShiftStateOnceIn31Calls_AndAgainRightAfterAReport()
        {
            var (register, _) = StartedRegister();
            // Counts log entries of real shift-state requests; older entries from other tests stay
            // in the shared log, hence the baseline.
            int RealRequests() => Log.Entries.Count(entry => entry.EndsWith("Real request ShiftIsOpened."));
            var before = RealRequests();

            // Over 32 calls the shift state is really requested on the first and again on the
            // 32nd, so the 30 calls between make no request.
            for (var i = 0; i < 32; i++) register.GetCashRegisterStatus(null);
            Assert.Equal(before + 2, RealRequests());

            // A report resets that count, so the very next status call requests again.
            register.DoXReport(new XReportTask(), null, null);
            register.GetCashRegisterStatus(null);
            Assert.Equal(before + 3, RealRequests());
        }

        [Fact]
        public void DirectIo_PrintsTheLastReceiptAgain_AnswersOkToOtherCodes_ReportsARefusal_AndRefusesNoCode()
        {
            var (register, printer) = StartedRegister();

            // Before any cheque there is no receipt to repeat, so the command returns the error
            // text joined to the driver's message by a new line instead of throwing.
            var refused = register.DirectIo(new DirectIoTask { CommandCode = "PrintLastReceipt" }, null, null);
            // A cheque with one zero cash payment is enough to give receipt number 1 for the
            // repeat.
            register.DoCheque(new ChequeTask { CashPayments = { new ChequeCashPayment { Sum = 0 } } }, null, null, null);
            var printed = register.DirectIo(new DirectIoTask { CommandCode = "PrintLastReceipt" }, null, null);
            var other = register.DirectIo(new DirectIoTask { CommandCode = "Other" }, null, null);

            Assert.Equal("An error occurred while executing the command." + Environment.NewLine + "No receipt to repeat", refused.ResultData["Message"]);
            Assert.Equal("OK", printed.ResultData["Message"]);
            Assert.Equal("OK", other.ResultData["Message"]);
            Assert.Equal("DUPLICATE #1", printer.Journal.Last());
            Assert.Throws<ArgumentNullException>(() => register.DirectIo(new DirectIoTask(), null, null));
        }

        [Fact]
        public void Jobs_OnARegisterNotStarted_ThrowDeviceNotStarted()
        {
            var register = new Resto.Front.Api.DallaTra.BelsaViaFactory().Create(Guid.NewGuid(), Settings());

            // Even null tasks give DeviceNotStartedException, so the state is checked before a
            // task is used.
            Assert.Throws<DeviceNotStartedException>(() => register.DoCheque(new ChequeTask(), null, null, null));
            Assert.Throws<DeviceNotStartedException>(() => register.DoOpenSession(null, null, null));
            Assert.Throws<DeviceNotStartedException>(() => register.DoPayIn(new PayInTask(), null, null));
            Assert.Throws<DeviceNotStartedException>(() => register.DoPayOut(new PayOutTask(), null, null));
            Assert.Throws<DeviceNotStartedException>(() => register.DoXReport(null, null, null));
            Assert.Throws<DeviceNotStartedException>(() => register.DoZReport(null, null, null, null));
            Assert.Throws<DeviceNotStartedException>(() => register.PrintText(null, null, null));
            Assert.Throws<DeviceNotStartedException>(() => register.OpenDrawer(null, null));
        }

        [Fact]
        public void Connection_ByTcpIp_OpensTheAddressAndPort_AndAnEmptyAddressIsNotStarted()
        {
            // With TCP/IP and an address, the connection opens and jobs reach the printer as they
            // do over COM.
            var (register, printer) = StartedRegister(Settings(connection: "TCP/IP", ipAddress: "localhost"));

            register.OpenDrawer(null, null);

            Assert.Equal("DRAWER", printer.Journal.Single());
            // OpenDevice is called through reflection in StartedRegister, so the
            // DeviceNotStartedException for an empty address arrives wrapped in
            // TargetInvocationException.
            var error = Assert.Throws<TargetInvocationException>(() => StartedRegister(Settings(connection: "TCP/IP")));
            Assert.IsType<DeviceNotStartedException>(error.InnerException);
        }

        [Fact]
        public void Stop_ClosesThePortAndStopsTheDriver_AFailedStartStaysFailed_AndADriverThatThrowsEndsInError()
        {
            var (register, printer) = StartedRegister();

            // Stop closes the port and stops the driver, as the two refusals below show.
            register.Stop();

            Assert.Equal(State.STOPPED, register.GetDeviceInfo().State);
            Assert.False(printer.openCashDrawer());
            Assert.Equal("Port not open", printer.LastErrorText);
            Assert.False(printer.openPort("COM3", 2));
            Assert.Equal("Driver not started", printer.LastErrorText);
            // Starting again goes through driver activation, which fails in this setup, so the
            // register ends FAILED.
            register.Start();
            Assert.Equal(State.FAILED, register.GetDeviceInfo().State);

            // A closePort that throws leaves the register in Error instead of STOPPED.
            var (unanswered, _) = StartedRegister(driver: new FailingDriver("closePort", throws: true));
            unanswered.Stop();
            Assert.Equal(State.Error, unanswered.GetDeviceInfo().State);
        }
    }
}
