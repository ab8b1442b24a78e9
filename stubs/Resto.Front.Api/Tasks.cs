// Stand-in for the POS terminal's plug-in API: the tasks and documents the terminal hands a fiscal register,
// plain classes the host fills (see PluginContext.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api.Data.Print;

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }

        /// <summary>The markup's content as text: each child node on a line of its own.</summary>
        public override string ToString() => string.Join(Environment.NewLine, Markup.Nodes().Select(node => node.ToString()));
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public bool IsRefund { get; set; }
        public bool IsCancellation { get; set; }
        public string CashierName { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<ChequeCashPayment> CashPayments { get; set; } = new List<ChequeCashPayment>();
        public List<ChequeCardPayment> CardPayments { get; set; } = new List<ChequeCardPayment>();
        public decimal PrepaymentSum { get; set; }
        public Document TextBeforeCheque { get; set; }
        public Document TextAfterCheque { get; set; }
    }

    public class ChequeSale
    {
        public Guid ProductId { get; set; }
        public string Name { get; set; }
        public decimal? Price { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Sum { get; set; }
        public string TaxId { get; set; }
        public decimal? Discount { get; set; }
        public decimal? DiscountSum { get; set; }
        public decimal? Increase { get; set; }
        public decimal? IncreaseSum { get; set; }
        public string TaricCode { get; set; }
        public string CommodityMark { get; set; }
        public UkraineChequeSaleData UkraineChequeSaleData { get; set; }
    }

    public class UkraineChequeSaleData
    {
        public string ContainerBarcode { get; set; }
        public List<string> MarkingCodes { get; set; }
    }

    public class ChequeCashPayment
    {
        public decimal Sum { get; set; }
    }

    public class ChequeCardPayment
    {
        public string Name { get; set; }
        public string PaymentRegisterId { get; set; }
        public decimal Sum { get; set; }
    }

    public class PayInTask
    {
        public decimal Sum { get; set; }
    }

    public class PayOutTask
    {
        public decimal Sum { get; set; }
    }

    public class PrintTextTask
    {
        public Document Document { get; set; }
    }

    public class DirectIoTask
    {
        public string CommandCode { get; set; }
    }

    public class BillTask
    {
    }

    public class OpenSessionTask
    {
    }

    public class XReportTask
    {
    }

    public class ZReportTask
    {
    }

    public class CustomerDisplayTextTask
    {
    }

    public class GetCashRegisterStatusTask
    {
    }
}
