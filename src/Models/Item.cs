/*
 * An order line reduced to a product id and its modifiers. The list is held by reference, so every
 * copy of the struct shares it.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.DallaTra.Models
{
    internal struct Item
    {
        public Item(Guid productId, List<Modifier> modifiers)
        {
            ProductId = productId;
            Modifiers = modifiers;
        }

        public Guid ProductId { get; private set; }
        public List<Modifier> Modifiers { get; private set; }
    }
}
