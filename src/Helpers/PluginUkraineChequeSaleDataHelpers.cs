/*
 * Passes a cheque sale's extra data to the dynamic FP object and logs each boolean result. The
 * calls go in order: the container barcode via SetB, each marking code via SetA, and the TaricCode
 * via SetU. Then the order is looked up by ChequeTaskOrderId, and the first order item with the
 * sale's product is taken. The commodity marks of other cheque sales whose products match that
 * item's modifiers are sent to SetA as well. FP is dynamic, so its members are bound only at run
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.DallaTra.Extensions;
using Resto.Front.Api.DallaTra.Models;
using Resto.Front.Api.Data.Device.Tasks;


namespace Resto.Front.Api.DallaTra.Helpers
{
    internal sealed class PluginUkraineChequeSaleDataHelpers
    {
        private static readonly ILog _log = PluginContext.Log;
        /// <summary>
        /// Each optional field is skipped when it is null or empty. After that, PrintExciseBarcode
        /// always runs, even when the sale has no UkraineChequeSaleData.
        /// </summary>
        internal static void PrintSaleData(dynamic FP, ChequeSale chequeSale, Guid ChequeTaskOrderId, List<ChequeSale> chequeSales)
        {
            _log.StartMethod();
            if (chequeSale.UkraineChequeSaleData != null)
            {
                if (!string.IsNullOrEmpty(chequeSale.UkraineChequeSaleData?.ContainerBarcode))
                {
                    // The result is assigned to bool, so FP.SetB must return something convertible
                    // to bool at run time.
                    bool ContainerBarcodeAdded = FP.SetB(chequeSale.UkraineChequeSaleData?.ContainerBarcode, false);
                    _log.DebugInfo($"UkraineChequeSaleData.ContainerBarcode '{chequeSale.UkraineChequeSaleData?.ContainerBarcode}' " +
                        $"{(ContainerBarcodeAdded ? "" : "not ")}" +
                        "added.");
                }
                // A null or empty MarkingCodes list sends nothing. Each code is passed separately,
                // in list order.
                if (chequeSale.UkraineChequeSaleData?.MarkingCodes != null && chequeSale.UkraineChequeSaleData.MarkingCodes.Count > 0)
                {
                    foreach (var MarkingCodeItem in chequeSale.UkraineChequeSaleData.MarkingCodes)
                    {
                        bool MarkingCodesAdded = FP.SetA(MarkingCodeItem, false);
                        _log.DebugInfo($"UkraineChequeSaleData.MarkingCode '{MarkingCodeItem}' " +
                        $"{(MarkingCodesAdded ? "" : "not ")}" +
                        "added.");

                    }
                }
            }

            if (!string.IsNullOrEmpty(chequeSale.TaricCode))
            {
                bool TaricCodeAdded = FP.SetU(chequeSale.TaricCode, false);
                _log.DebugInfo($"UKTZED (TaricCode) {chequeSale.TaricCode} {(TaricCodeAdded ? "" : "not")} added.");
            }
            PrintExciseBarcode(FP, ChequeTaskOrderId, chequeSale.ProductId, chequeSales);
            _log.FinishMethod();
        }
        private static void PrintExciseBarcode(dynamic FP, Guid ChequeTaskOrderId, Guid SaleProductId, List<ChequeSale> chequeSales)
        {
            _log.StartMethod();
            
            // Item is a struct: when no order item has this product, FirstOrDefault yields an
            // empty Item, which the ProductId check below skips.
            Item currentItem = GetCurrentItemWithModifiers(ChequeTaskOrderId, SaleProductId);

            // && short-circuits, so Modifiers is read only for an item that was actually found.
            if (currentItem.ProductId != Guid.Empty && currentItem.Modifiers.Count > 0)
            {
                var barcodes = GetBarcodes(chequeSales, currentItem);

                barcodes.ForEach(x => {
                    // Each mark is prefixed with a newline. SetA's return value is not logged
                    // here, unlike the marking-code calls above.
                    FP.SetA($"\n{x}", false);
                });
            }
            _log.FinishMethod();
        }
        /// <summary>
        /// If the product appears on several order items, only the first one returned by
        /// GetOrderItems is used.
        /// </summary>
        private static Item GetCurrentItemWithModifiers(Guid ChequeTaskOrderId, Guid SaleProductId)
        {
            _log.StartMethod();
            var currentItem = PluginModifierHelpers.GetOrderItems(PluginContext.Operations.GetOrderById(ChequeTaskOrderId))
                    .Where(item => item.ProductId == SaleProductId)
                    .FirstOrDefault();
            _log.FinishMethod();
            return currentItem;
        }
        /// <summary>
        /// Pairs each modifier with each sale of the same ProductId and keeps the sales'
        /// CommodityMark. Modifiers P1, P2 and sales P1 "M1", P1 "M1", P2 null join to "M1", "M1",
        /// null. After the null is dropped and duplicates are merged, this gives ["M1"].
        /// </summary>
        private static List<string> GetBarcodes(List<ChequeSale> chequeSales, Item currentItem)
        {
            return currentItem.Modifiers
                .Join(chequeSales, modifier => modifier.ProductId, sale => sale.ProductId, (modifier, sale) => sale.CommodityMark)
                .Where(x => x != null)
                .Distinct()
                .ToList();
        }
    }
}
