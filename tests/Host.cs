using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Interop.DriverFprnM45;
using Resto.Front.Api;
using Resto.Front.Api.DallaTra;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Settings;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Devices;
using Xunit;
using Register = Resto.Front.Api.DallaTra.BelsaViaCashRegister.BelsaViaCashRegister;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelsaVia.Tests
{
    /// <summary>The terminal's part: the plug-in API is set up once, before any plug-in code runs.</summary>
    public abstract class HostTest
    {
        protected static readonly ConsoleLog Log = new ConsoleLog();
        protected static readonly OperationService Operations = new OperationService();

        static HostTest()
        {
            var culture = CultureInfo.GetCultureInfo("uk-UA");
            Operations.HostTerminalSettings = new HostTerminalSettings { Culture = culture, UICulture = culture };
            PluginContext.Log = Log;
            PluginContext.Operations = Operations;
            PluginContext.Notifications = new Notifications();
        }

        /// <summary>Connection and printing settings as the terminal hands them in, one choice selected in each list.</summary>
        protected static CashRegisterSettings Settings(string connection = "COM", string ipAddress = "", bool printCashier = true, string cardsWithDetails = "", bool autorun = true) =>
            new CashRegisterSettings
            {
                FriendlyName = "BelsaVia",
                Autorun = autorun,
                Settings = new List<DeviceSetting>
                {
                    Choice("DeviceConnectionChoiceSetting", connection),
                    Choice("BelsaViaCOMBaudRate", "2"),
                    Choice("BelsaViaProtocols", "100"),
                    new DeviceNumberSetting { Name = "ComPortSetting", Value = 3 },
                    new DeviceStringSetting { Name = "BelsaViaIPAddress", Value = ipAddress },
                    new DeviceNumberSetting { Name = "BelsaViaIPPort", Value = 5000 },
                    new DeviceBooleanSetting { Name = "PrintCashierName", Value = printCashier },
                    new DeviceStringSetting { Name = "BankCardWithDetails", Value = cardsWithDetails },
                },
            };

        private static DeviceCustomEnumSetting Choice(string name, string value) => new DeviceCustomEnumSetting
        {
            Name = name,
            Values = new List<DeviceCustomEnumSettingValue> { new DeviceCustomEnumSettingValue { Name = value, IsDefault = true } },
        };

        /// <summary>
        /// A register from the factory, started as far as this machine goes (the driver's activation fails), then handed
        /// the driver stand-in where the activated driver would stand, connected by its own OpenDevice and set STARTED.
        /// </summary>
        protected static (ICashRegister Register, FprnM45 Printer) StartedRegister(CashRegisterSettings settings = null, FailingDriver driver = null)
        {
            var register = (Register)new BelsaViaFactory().Create(Guid.NewGuid(), settings ?? Settings());
            register.Start();
            var printer = driver?.Printer ?? new FprnM45();
            typeof(Register).GetField("FP", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(register, (object)driver ?? printer);
            typeof(Register).GetMethod("OpenDevice", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(register, null);
            typeof(Register).GetProperty("State").SetValue(register, State.STARTED);
            return (register, printer);
        }

        protected static Document Document(params object[] lines) => new Document { Markup = new XElement("doc", lines) };
    }

    /// <summary>
    /// The driver stand-in with one command that fails: it answers false, or throws as the driver of a printer that has
    /// gone away. Every other command and property reaches the stand-in.
    /// </summary>
    public class FailingDriver : DynamicObject
    {
        public readonly FprnM45 Printer = new FprnM45();
        private readonly string command;
        private readonly bool throws;

        public FailingDriver(string command, bool throws = false) => (this.command, this.throws) = (command, throws);

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            if (binder.Name == command && throws) throw new COMException("The device does not answer");
            result = binder.Name == command ? false : typeof(FprnM45).GetMethod(binder.Name).Invoke(Printer, args);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = typeof(FprnM45).GetProperty(binder.Name).GetValue(Printer);
            return true;
        }
    }
}
