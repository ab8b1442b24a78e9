/*
 * Carries card payment details as a positional record with value equality over all nine fields.
 * Each property is redeclared as internal with a private setter. The JsonProperty attribute makes
 * Json.NET read and write these non-public members under their own names.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.DallaTra.Models
{
    internal sealed record PaymentCard(decimal PaymentAmount,
        string AcquirerId,
        string TerminalId,
        double CommissionAmount,
        string OperationName,
        string CardNumber,
        string PaymentSystem,
        string AuthorizationCode,
        string TransactionRrn
    )
    {
        /// <summary>
        /// The initializer copies the constructor parameter, so this redeclaration replaces the
        /// public property the record would otherwise generate.
        /// </summary>
        [JsonProperty(nameof(PaymentAmount))]
        internal decimal PaymentAmount { get; private set; } = PaymentAmount;

        [JsonProperty(nameof(AcquirerId))]
        internal string AcquirerId { get; private set; } = AcquirerId;

        [JsonProperty(nameof(TerminalId))]
        internal string TerminalId { get; private set; } = TerminalId;

        /// <summary>
        /// CommissionAmount is a double while PaymentAmount is a decimal, so any arithmetic
        /// combining them needs an explicit conversion.
        /// </summary>
        [JsonProperty(nameof(CommissionAmount))]
        internal double CommissionAmount { get; private set; } = CommissionAmount;

        [JsonProperty(nameof(OperationName))]
        internal string OperationName { get; private set; } = OperationName;

        [JsonProperty(nameof(CardNumber))]
        internal string CardNumber { get; private set; } = CardNumber;

        [JsonProperty(nameof(PaymentSystem))]
        internal string PaymentSystem { get; private set; } = PaymentSystem;

        [JsonProperty(nameof(AuthorizationCode))]
        internal string AuthorizationCode { get; private set; } = AuthorizationCode;

        [JsonProperty(nameof(TransactionRrn))]
        internal string TransactionRrn { get; private set; } = TransactionRrn;
    }
}
