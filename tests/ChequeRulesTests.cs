using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Xunit;

namespace BelsaVia.Tests
{
    /// <summary>The rules a fiscal cheque rests on: sale lines, adjustments, card details and Ukrainian codes.</summary>
    public class ChequeRulesTests : HostTest
    {
        /// <summary>
        /// An order item that is neither a product, a compound nor a service item.
        /// </summary>
        private class UnknownItem : IOrderRootItem
        {
        }

        /// <summary>
        /// cardsWithDetails lists the card payment names whose details get printed, such as "Mir,
        /// visa". Exceptions from DoCheque reach the caller, which the Assert.Throws tests rely on.
        /// </summary>
        private static List<string> PrintCheque(ChequeTask task, string cardsWithDetails = "")
        {
            var (register, printer) = StartedRegister(Settings(cardsWithDetails: cardsWithDetails));
            register.DoCheque(task, null, null, null);
            return printer.Journal;
        }

        /// <summary>
        /// The fresh ProductId is what ties the line to the order items that AddOrder and Modifier
        /// build around it.
        /// </summary>
        private static ChequeSale Sale(string name, decimal? price = 10, decimal? sum = 10, string taxId = "1") =>
            new ChequeSale { Name = name, ProductId = Guid.NewGuid(), Price = price, Amount = 1, Sum = sum, TaxId = taxId };

        private static Order AddOrder(params IOrderRootItem[] items)
        {
            var order = new Order { Id = Guid.NewGuid(), Items = items };
            Operations.Orders.Add(order);
            return order;
        }

        /// <summary>
        /// isMarked sets the nomenclature flag that the tests expect to decide whether this sale's
        /// CommodityMark goes out as an excise code.
        /// </summary>
        private static OrderModifierItem Modifier(ChequeSale sale, bool isMarked) =>
            new OrderModifierItem { Product = new Product { Id = sale.ProductId, OuterEconomicActivityNomenclatureCode = new NomenclatureCode { IsMarked = isMarked } } };

        [Theory]
        [InlineData(5, 6, 7, 8, "adj 5/0%")]
        [InlineData(0, 6, 7, 8, "adj 0/6%")]
        [InlineData(0, 0, 7, 8, "adj -7/0%")]
        [InlineData(0, 0, 0, 8, "adj 0/-8%")]
        public void OneAdjustmentALine_SurchargeSumThenPercentThenDiscountSumThenPercent(int increaseSum, int increase, int discountSum, int discount, string adjustment)
        {
            var sale = Sale("Soup");
            (sale.IncreaseSum, sale.Increase, sale.DiscountSum, sale.Discount) = (increaseSum, increase, discountSum, discount);

            var journal = PrintCheque(new ChequeTask { Sales = { sale } });

            Assert.Contains(adjustment, journal.Single(record => record.StartsWith("ITEM")));
        }

        [Fact]
        public void SaleLines_WithoutSumOrPriceAreSkipped_AndOneWithoutOrWithAnUnknownTaxThrows()
        {
            // "Free" has sum 0 and a null tax yet raises no error, so the tax is checked only on
            // printed lines; "NoPrice" is dropped for its price of 0.
            var journal = PrintCheque(new ChequeTask { Sales = { Sale("Free", sum: 0, taxId: null), Sale("NoPrice", price: 0), Sale("Bread", taxId: "2") } });

            Assert.Equal("ITEM Bread 10 x 1 tax 2 adj 0/0% = 10", journal.Single(record => record.StartsWith("ITEM")));
            // An empty tax id and an unknown one both throw, naming the line.
            var error = Assert.Throws<DeviceException>(() => PrintCheque(new ChequeTask { Sales = { Sale("Water", taxId: "") } }));
            Assert.Equal("Unknown tax rate: Water", error.Message);
            error = Assert.Throws<DeviceException>(() => PrintCheque(new ChequeTask { Sales = { Sale("Milk", taxId: "x") } }));
            Assert.Equal("Unknown tax rate: Milk", error.Message);
        }

        [Fact]
        public void CardWithDetails_PrintsTheDetailsStoredWithThePayment()
        {
            var order = AddOrder();
            // Setting Payments after AddOrder still reaches the register, since the list holds
            // this same Order object.
            order.Payments = new[]
            {
                new Payment
                {
                    Type = new PaymentType { Name = "Visa" },
                    AdditionalData = new { CustomData = "{\"PaymentAmount\":40,\"AcquirerId\":\"A1\",\"TerminalId\":\"T1\",\"CommissionAmount\":1.5,\"OperationName\":\"Sale\"," +
                        "\"CardNumber\":\"4111\",\"PaymentSystem\":\"VISA\",\"AuthorizationCode\":\"777\",\"TransactionRrn\":\"R9\"}" },
                },
            };

            // "Visa" must match " visa", so the names are compared regardless of case and of the
            // space after the comma. With no sale lines, journal[1] is the CARD record.
            var journal = PrintCheque(new ChequeTask { OrderId = order.Id, CardPayments = { new ChequeCardPayment { Name = "Visa", Sum = 40 } } }, "Mir, visa");

            Assert.Equal("CARD 40 acquirer A1 terminal T1 commission 1.5 operation Sale card 4111 system VISA auth 777 rrn R9", journal[1]);
        }

        [Theory]
        [InlineData("12.50")]
        [InlineData("12,50")]
        public void ExpirenzaCard_ReadsItsDetailsFromTheSlipPrintedAfterTheCheque(string commission)
        {
            var order = AddOrder();
            order.Payments = new[] { new Payment { Type = new PaymentType { Name = "Expirenza" }, AdditionalData = "slip" } };
            // The terminal, commission and RRN are read from the slip; "12.50" and "12,50" must
            // both read as 12.5. Fields the slip lacks print empty, hence the double spaces, and
            // the RRN keeps its leading zeros.
            var slip = Document(new XElement("f0", "Термінал № T-7"), new XElement("f0", $"Комісія: {commission} UAH"), new XElement("f1", "RRN: 0042"));

            var journal = PrintCheque(new ChequeTask { OrderId = order.Id, CardPayments = { new ChequeCardPayment { Name = "Expirenza", Sum = 25 } }, TextAfterCheque = slip }, "Expirenza");

            Assert.Equal("CARD 25 acquirer  terminal T-7 commission 12.5 operation  card  system  auth  rrn 0042", journal[1]);
        }

        [Fact]
        public void CardWithDetails_WithoutPaymentData_FailsThePayment()
        {
            // OrderId names no stored order, so no payment data exists for "Visa".
            var task = new ChequeTask { OrderId = Guid.NewGuid(), CardPayments = { new ChequeCardPayment { Name = "Visa", Sum = 40 } } };

            Assert.Throws<PaymentActionFailedException>(() => PrintCheque(task, "Visa"));
        }

        [Fact]
        public void UkrainianSale_SendsContainerBarcode_MarkingCodes_GoodsCode_AndExciseBarcodesOfMarkedModifiers()
        {
            var beer = Sale("Beer");
            beer.UkraineChequeSaleData = new UkraineChequeSaleData { ContainerBarcode = "BOX1", MarkingCodes = new List<string> { "MC1", "MC2" } };
            beer.TaricCode = "2203";
            var cap = Sale("Cap", sum: 0);
            cap.CommodityMark = "EXCISE1";
            var glass = Sale("Glass", sum: 0);
            glass.CommodityMark = "EXCISE2";
            var order = AddOrder(new OrderProductItem { Product = new Product { Id = beer.ProductId }, AssignedModifiers = new[] { Modifier(cap, true), Modifier(glass, false) } });

            var journal = PrintCheque(new ChequeTask { OrderId = order.Id, Sales = { beer, cap, glass } });

            // Ahead of Beer's ITEM come B for the container barcode, A for each marking code, U
            // for the TARIC code, then A for each marked modifier; Glass is unmarked, so EXCISE2
            // is absent. Cap and Glass have sum 0 and print no ITEM.
            Assert.Equal(new[] { "B BOX1", "A MC1", "A MC2", "U 2203", "A EXCISE1" }, journal.Skip(1).Take(5));
            Assert.StartsWith("ITEM Beer", journal[6]);
        }

        [Fact]
        public void CompoundItem_PrimaryGetsItsMarkedAndTheMarkedCommonModifiers_SecondaryOnlyItsOwn()
        {
            var (halfA, halfB, sauce, cheese, box) = (Sale("HalfA"), Sale("HalfB"), Sale("Sauce", sum: 0), Sale("Cheese", sum: 0), Sale("Box", sum: 0));
            (sauce.CommodityMark, cheese.CommodityMark, box.CommodityMark) = ("SAUCE", "CHEESE", "BOX");
            halfA.UkraineChequeSaleData = halfB.UkraineChequeSaleData = new UkraineChequeSaleData();
            // The service item must be passed over without error. HalfA gets its own marked SAUCE
            // and the marked common BOX but not the unmarked common CHEESE; HalfB gets only its
            // own CHEESE, sent after HalfA's ITEM.
            var order = AddOrder(new OrderServiceItem { Id = Guid.NewGuid() }, new OrderCompoundItem
            {
                PrimaryComponent = new OrderCompoundItemComponent { Product = new Product { Id = halfA.ProductId }, Modifiers = new[] { Modifier(sauce, true) } },
                SecondaryComponent = new OrderCompoundItemComponent { Product = new Product { Id = halfB.ProductId }, Modifiers = new[] { Modifier(cheese, true) } },
                CommonModifiers = new[] { Modifier(box, true), Modifier(cheese, false) },
            });

            var journal = PrintCheque(new ChequeTask { OrderId = order.Id, Sales = { halfA, halfB, sauce, cheese, box } });

            Assert.Equal(new[] { "A SAUCE", "A BOX" }, journal.Skip(1).Take(2));
            Assert.StartsWith("ITEM HalfA", journal[3]);
            Assert.Equal("A CHEESE", journal[4]);
        }

        [Fact]
        public void UkrainianSale_InAnOrderWithAnotherItemType_IsNotSupported()
        {
            var sale = Sale("Beer");
            sale.UkraineChequeSaleData = new UkraineChequeSaleData();
            var order = AddOrder(new UnknownItem());

            // The message is the item's type name followed by " is not supported.".
            var error = Assert.Throws<NotSupportedException>(() => PrintCheque(new ChequeTask { OrderId = order.Id, Sales = { sale } }));
            Assert.Equal("UnknownItem is not supported.", error.Message);
        }
    }
}
