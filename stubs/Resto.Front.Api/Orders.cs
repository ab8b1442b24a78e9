// Stand-in for the POS terminal's plug-in API: the orders and payments the terminal holds, plain classes
// the host fills (see PluginContext.cs).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        IEnumerable<IOrderRootItem> Items { get; }
        IEnumerable<Payment> Payments { get; }
    }

    public interface IOrderRootItem
    {
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        Product Product { get; }
        IEnumerable<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        OrderCompoundItemComponent PrimaryComponent { get; }
        OrderCompoundItemComponent SecondaryComponent { get; }
        IEnumerable<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        Guid Id { get; }
    }

    public interface IOrderModifierItem
    {
        Product Product { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; }
        public IEnumerable<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
        public IEnumerable<Payment> Payments { get; set; } = new List<Payment>();
    }

    public class OrderProductItem : IOrderProductItem
    {
        public Product Product { get; set; }
        public IEnumerable<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class OrderCompoundItem : IOrderCompoundItem
    {
        public OrderCompoundItemComponent PrimaryComponent { get; set; }
        public OrderCompoundItemComponent SecondaryComponent { get; set; }
        public IEnumerable<IOrderModifierItem> CommonModifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class OrderCompoundItemComponent
    {
        public Product Product { get; set; }
        public IEnumerable<IOrderModifierItem> Modifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class OrderServiceItem : IOrderServiceItem
    {
        public Guid Id { get; set; }
    }

    public class OrderModifierItem : IOrderModifierItem
    {
        public Product Product { get; set; }
    }

    public class Product
    {
        public Guid Id { get; set; }
        public NomenclatureCode OuterEconomicActivityNomenclatureCode { get; set; }
    }

    public class NomenclatureCode
    {
        public bool IsMarked { get; set; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public class Payment
    {
        public PaymentType Type { get; set; }
        public object AdditionalData { get; set; }
    }

    public class PaymentType
    {
        public string Name { get; set; }
    }
}
