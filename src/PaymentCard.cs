/// <summary>
/// Record holding one card payment's amount, acquirer and terminal IDs, commission, operation name,
/// card number, payment system, authorization code and TransactionRrn.
/// </summary>
internal sealed record PaymentCard(decimal PaymentAmount, string AcquirerId, string TerminalId, double CommissionAmount, string OperationName, string CardNumber, string PaymentSystem, string AuthorizationCode, string TransactionRrn)
{
    /// <summary>
    /// Each positional parameter is redeclared as an internal property with a private setter, so
    /// code outside the record can read these values but not reassign them.
    /// </summary>
    internal decimal PaymentAmount { get; private set; } = PaymentAmount;

    internal string AcquirerId { get; private set; } = AcquirerId;

    internal string TerminalId { get; private set; } = TerminalId;

    internal double CommissionAmount { get; private set; } = CommissionAmount;

    internal string OperationName { get; private set; } = OperationName;

    internal string CardNumber { get; private set; } = CardNumber;

    internal string PaymentSystem { get; private set; } = PaymentSystem;

    internal string AuthorizationCode { get; private set; } = AuthorizationCode;

    internal string TransactionRrn { get; private set; } = TransactionRrn;
}
