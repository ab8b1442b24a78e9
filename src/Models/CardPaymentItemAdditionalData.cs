/*
 * Maps the JSON keys CardNumber and CustomData to two nullable strings via Newtonsoft.Json
 * attributes.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.DallaTra.Models;

internal sealed class CardPaymentItemAdditionalData
{
    [JsonProperty("CardNumber")]
    public string? CardNumber { get; set; }

    [JsonProperty("CustomData")]
    public string? CustomData { get; set; }
}
