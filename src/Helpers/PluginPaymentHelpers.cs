/*
 * Builds a PaymentCard for a card payment on an order, reading it from one of two sources chosen
 * by the payment type name. For the Expirenza type it parses the printed slip markup as XML, turns
 * each labelled line into a lowercased label-to-value dictionary, and fills each card field
 * through a list of label aliases. For other types it reads the card as JSON from the payment's
 * additional data. Both paths first need the order to have a payment of the named type with
 * non-null additional data.
 */
using Newtonsoft.Json;
using Resto.Front.Api.DallaTra.Extensions;
using Resto.Front.Api.DallaTra.Models;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Resto.Front.Api.DallaTra.Helpers
{
    using PaymentCard = Models.PaymentCard;

    internal sealed class PluginPaymentHelpers
    {
        internal static ILog _log = PluginContext.Log;

        /// <summary>
        /// Compared case-insensitively with the payment type name to choose slip parsing over JSON
        /// data.
        /// </summary>
        internal const string PaymentTypeExpirenza = "Expirenza";

        /// <summary>
        /// Aliases per PaymentCard field, tried in list order, with the first one found on the slip
        /// winning. Slip labels keep their separator, so an alias only matches when it also ends
        /// with the ':' or '№' the slip line uses.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _mapping = new Dictionary<string, List<string>>
        {
            { "AcquirerId",       new List<string> { "Ідентифікатор Еквайра", "еквайер:", "Ідентифікатор Еквайра:" } },
            { "TerminalId",       new List<string> { "Термінал", "термінал:", "ТЕРМIНАЛ:", "Термінал №" }},
            { "OperationName",    new List<string> { "Вид операції", "вид операції:" }},
            { "CommissionAmount", new List<string> { "комісія:" }},
            { "CardNumber",       new List<string> { "ЕПЗ", "епз:" }},
            { "PaymentSystem",    new List<string> { "ПЛАТІЖНА СИСТЕМА", "пс:", "платіжна система:" }},
            { "AuthorizationCode",new List<string> { "Код авторизації", "код. авт:", "код авторизації:" }},
            { "TransactionRrn",   new List<string> { "RRN:", "rrn:" }}
        };

        internal static PaymentCard GetPaymentCards(decimal sum, Guid orderId, string cardPaymentName, Document expirenzaTextAfterCheque)
        {
            _log.StartMethod();
            var orderCard = PluginContext.Operations.TryGetOrderById(orderId);
            // The first payment whose type name equals cardPaymentName is used; a missing order or
            // no such payment also ends in the null return below.
            var customData = orderCard?.Payments.FirstOrDefault(x => x?.Type?.Name == cardPaymentName)?.AdditionalData;
            if (customData == null)
            {
                _log.DebugError("paymentItem is null");
                return null;
            }

            PaymentCard paymentCard;
            // The Expirenza path still needs customData to be non-null, and
            // expirenzaTextAfterCheque must be non-null with well-formed XML markup, since
            // XElement.Parse throws otherwise.
            if (cardPaymentName.Equals(PaymentTypeExpirenza, StringComparison.OrdinalIgnoreCase))
                paymentCard = GetExpirenzaPaymentCard(sum, expirenzaTextAfterCheque.Markup.ToString());
            else
                paymentCard = GetPaymentCard(customData);

            _log.FinishMethod("paymentCard is", paymentCard);
            return paymentCard;
        }

        private static PaymentCard GetExpirenzaPaymentCard(decimal sum, string data)
        {
            _log.StartMethod();
            var dict = GetSlipValuesByLabel(XElement.Parse(data));
            var paymentCard = GetPayment(sum, dict);
            _log.FinishMethod("paymentCard", paymentCard);
            return paymentCard;
        }

        private static PaymentCard GetPaymentCard(object customData)
        {
            _log.StartMethod("customData is", customData);
            // customData is round-tripped through JSON to map it onto
            // CardPaymentItemAdditionalData, whose CustomData string itself holds the card as
            // JSON, so it is deserialized a second time.
            var paymentCardItemAdditionalData = JsonConvert.DeserializeObject<CardPaymentItemAdditionalData>(JsonConvert.SerializeObject(customData));
            var paymentCard = JsonConvert.DeserializeObject<PaymentCard>(paymentCardItemAdditionalData.CustomData);
            _log.FinishMethod("paymentCard", paymentCard);
            return paymentCard;
        }

        private static PaymentCard GetPayment(decimal sum, Dictionary<string, string> paymentDetails)
        {
            _log.StartMethod();
            // Labels absent from the slip give empty strings, so a missing commission becomes 0
            // and missing text fields stay empty rather than null.
            var commission = ParseCommission(GetValueFromRawData(paymentDetails, "CommissionAmount"));
            var paymentCard = new PaymentCard(
                sum,
                GetValueFromRawData(paymentDetails, "AcquirerId"),
                GetValueFromRawData(paymentDetails, "TerminalId"),
                commission,
                GetValueFromRawData(paymentDetails, "OperationName"),
                GetValueFromRawData(paymentDetails, "CardNumber"),
                GetValueFromRawData(paymentDetails, "PaymentSystem"),
                GetValueFromRawData(paymentDetails, "AuthorizationCode"),
                GetValueFromRawData(paymentDetails, "TransactionRrn"));
            _log.FinishMethod("paymentCard", paymentCard);
            return paymentCard;
        }

        /// <summary>
        /// Keeps digits and dots only, a comma separator read as a dot, so "12.50 UAH" and "12,50"
        /// give 12.5. Unparseable text gives 0.
        /// </summary>
        private static double ParseCommission(string commission)
        {
            var digits = new List<char>();
            digits.AddRange(commission.Replace(',', '.').Where(c => char.IsDigit(c) || c == '.'));
            var digit = new string(digits.ToArray());
            if (digit.EndsWith(".")) digit = digit.TrimEnd('.');
            // Text with more than one dot, such as "1.234.50", fails to parse and returns 0.
            if (double.TryParse(digit, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }
            return 0;
        }

        private static string GetValueFromRawData(Dictionary<string, string> rawData, string mappingKey)
        {
            if (_mapping.TryGetValue(mappingKey, out var keys))
            {
                foreach (var key in keys)
                {
                    // Lowercasing matches the lowercased keys built by GetSlipValuesByLabel: alias
                    // "RRN:" becomes "rrn:", which a slip line "RRN: 123456" yields as its key.
                    var normalizedKey = key.ToLowerInvariant();
                    if (rawData.TryGetValue(normalizedKey, out var value))
                    {
                        return value;
                    }
                }
            }

            // Returned when the mapping key is unknown or none of its aliases appear on the slip.
            return string.Empty;
        }

        private static Dictionary<string, string> GetSlipValuesByLabel(XElement receiptSlip)
        {
            _log.StartMethod();
            if (receiptSlip == null)
            {
                return new Dictionary<string, string>();
            }

            var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Only the root's direct child nodes are read, each taken as one slip line.
            var nodes = receiptSlip.Nodes();

            foreach (var node in nodes)
            {
                var nodeStr = FormatText(node.ToString());
                // The first ':' or '№' splits label from value, so later colons, as in a time,
                // stay in the value.
                var idx = nodeStr.IndexOfAny(new[] { ':', '№' });
                // Skips lines with no separator (index -1) and labels shorter than two characters.
                if (idx < 2)
                    continue;
                // The label keeps its separator: "Термінал № 7" gives key "термінал №" and value
                // "7".
                var sides = new[] { nodeStr.Substring(0, idx + 1), nodeStr.Substring(idx + 1) };
                var key = sides[0].Trim().ToLower();
                var value = sides[1].Trim();
                // A repeated label overwrites the earlier value.
                dictionary[key] = value;
            }
            _log.FinishMethod();
            return dictionary;
        }

        /// <summary>
        /// Strips every tag starting with a letter or '/', so "&lt;b&gt;rrn: 1&lt;/b&gt;" becomes
        /// "rrn: 1", then trims trailing whitespace.
        /// </summary>
        public static string FormatText(string line) => Regex.Replace(line, "<[a-zA-Z/].*?>", string.Empty).TrimEnd();
    }
}
