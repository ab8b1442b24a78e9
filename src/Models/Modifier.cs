/*
 * Holds only a modifier's product id. A default instance has Guid.Empty.
 */
using System;

namespace Resto.Front.Api.DallaTra.Models
{
    internal struct Modifier
    {
        public Modifier(Guid productId)
        {
            ProductId = productId;
        }

        public Guid ProductId { get; private set; }
    }
}
