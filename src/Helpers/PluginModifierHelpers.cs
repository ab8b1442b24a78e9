/*
 * Turns an order's root items into Item values, each holding a product id and modifier product
 * ids. A product item yields one Item, and a compound item yields its primary component plus its
 * secondary one when present. A service item yields one Item with no modifiers, and any other kind
 * throws. Only modifiers whose product has a non-null OuterEconomicActivityNomenclatureCode with
 * IsMarked set are kept. All results are produced lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.DallaTra.Models;
using Resto.Front.Api.DallaTra.Resourses;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.DallaTra.Helpers
{
    internal static class PluginModifierHelpers
    {
        /// <summary>
        /// Nothing runs until the caller enumerates. Each enumeration reads order.Items again and
        /// creates new Items.
        /// </summary>
        internal static IEnumerable<Item> GetOrderItems(IOrder order) =>
            order.Items.SelectMany(CreateOrderItems);

        /// <summary>
        /// This is an iterator, so the NotSupportedException surfaces during enumeration, not when
        /// the method is called.
        /// </summary>
        private static IEnumerable<Item> CreateOrderItems(IOrderRootItem orderItem)
        {
            switch (orderItem)
            {
                case IOrderProductItem productItem:
                    yield return CreateProductItem(productItem);
                    break;
                case IOrderCompoundItem compoundItem:
                    yield return CreateCompoundPrimaryItem(compoundItem);
                    // A compound item with no secondary component stops after its primary Item, so
                    // it yields one Item instead of two.
                    if (compoundItem.SecondaryComponent == null) yield break;
                    yield return CreateCompoundSecondaryItem(compoundItem);
                    break;
                case IOrderServiceItem serviceItem:
                    yield return CreateServiceItem(serviceItem);
                    break;
                default:
                    throw new NotSupportedException(orderItem.GetType().Name + " " + Resource.NotSupported + ".");
            }
        }

        private static Item CreateProductItem(IOrderProductItem productItem)
        {
            // Take a product with three modifiers, of which only one has a marked code. The
            // resulting Item carries just that one Modifier.
            var mod = productItem.AssignedModifiers
                .Where(x => x.Product.OuterEconomicActivityNomenclatureCode != null &&
                            x.Product.OuterEconomicActivityNomenclatureCode.IsMarked)
                .SelectMany(CreateModifier)
                .ToList();

            return CreateItem(productItem.Product.Id, mod);
        }

        private static Item CreateCompoundPrimaryItem(IOrderCompoundItem compoundItem)
        {
            var primaryComponent = compoundItem.PrimaryComponent;

            // Common modifiers are attached only to the primary component's Item, after its own
            // modifiers, so they are not repeated on the secondary Item.
            var mod = primaryComponent.Modifiers
                .Concat(compoundItem.CommonModifiers)
                .Where(x => x.Product.OuterEconomicActivityNomenclatureCode != null &&
                            x.Product.OuterEconomicActivityNomenclatureCode.IsMarked)
                .SelectMany(CreateModifier)
                .ToList();
            return CreateItem(primaryComponent.Product.Id, mod);
        }

        private static Item CreateCompoundSecondaryItem(IOrderCompoundItem compoundItem)
        {
            var compoundItemSecondaryComponent = compoundItem.SecondaryComponent;
            var mod = compoundItemSecondaryComponent.Modifiers
                .Where(x => x.Product.OuterEconomicActivityNomenclatureCode != null &&
                            x.Product.OuterEconomicActivityNomenclatureCode.IsMarked)
                .SelectMany(CreateModifier)
                .ToList();
            return CreateItem(compoundItemSecondaryComponent.Product.Id, mod);
        }

        /// <summary>
        /// A service item uses its own Id rather than a product's id, and gets an empty modifier
        /// list.
        /// </summary>
        private static Item CreateServiceItem(IOrderServiceItem serviceItem) =>
            CreateItem(serviceItem.Id, new List<Modifier>());

        /// <summary>
        /// Yields exactly one Modifier per modifier item, so SelectMany maps the filtered modifiers
        /// one to one.
        /// </summary>
        private static IEnumerable<Modifier> CreateModifier(IOrderModifierItem mod)
        {
            yield return new Modifier(mod.Product.Id);
        }

        private static Item CreateItem(Guid ProductId, List<Modifier> mod) => new(ProductId, mod);
    }
}
