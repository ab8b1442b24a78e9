/*
 * Describes the driver's device settings in two ways. Static default DeviceSetting objects make up
 * the default list, and an instance wrapper looks up a setting by Name in a given
 * CashRegisterSettings. Each instance property passes its own name through nameof, so it finds the
 * default whose Name string equals that property name; for example, BelsaViaCOMBaudRate finds
 * DefaultListCOMBaudRate. Renaming a property or a default's Name without the other makes the
 * lookup return null. The defaults cover connection type, cashier-name printing, COM port and baud
 * rate, protocol, IP address and port, and a bank-card receipt option.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.DallaTra.Helpers;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Settings;
using Resto.Front.Api.DallaTra.Resourses;

namespace Resto.Front.Api.DallaTra
{
    /// <summary>
    /// Модель с настройками драйвера ККМ.
    /// </summary>
    internal sealed class BelsaViaSettings
    {
        /// <summary>
        /// Wraps one device's settings. The public static Default fields below are collected by
        /// reflection in BelsaViaFactory as the default list, so each one must be a DeviceSetting.
        /// Their labels are resolved once, at type initialization, in the culture current then.
        /// </summary>
        private readonly CashRegisterSettings deviceSettings;
        
        public BelsaViaSettings(CashRegisterSettings settings)
        {
            // Every lookup reads this settings object at call time.
            this.deviceSettings = settings;
        }
        
        /// <summary>
        /// Passes the tax items straight through. The factory's defaults fill this with sixteen
        /// included, non-editable items.
        /// </summary>
        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems => this.deviceSettings.FiscalRegisterTaxItems;

        /// <summary>
        /// Returns the first setting whose Name matches, or null when none does. If the match is a
        /// different setting type, the cast throws InvalidCastException.
        /// </summary>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            return (T)this.deviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }
        /// <summary>
        /// Finds DefaultDeviceConnectionChoiceSetting, the choice between COM and TCP/IP, with COM
        /// as the default.
        /// </summary>
        public DeviceCustomEnumSetting DeviceConnectionChoiceSetting => this.GetSetting<DeviceCustomEnumSetting>(nameof(DeviceConnectionChoiceSetting));
        /// <summary>
        /// Finds DefaultPrintCashierName, whose Name is "PrintCashierName".
        /// </summary>
        public DeviceBooleanSetting PrintCashierName => this.GetSetting<DeviceBooleanSetting>(nameof(PrintCashierName));
        /// <summary>
        /// Finds DefaultComPortSetting, a whole number from 0 to 99. BelsaViaIPPort below finds
        /// DefaultBelsaViaIPPortSetting, which ranges from 0 to 65535.
        /// </summary>
        public DeviceNumberSetting ComPortSetting => this.GetSetting<DeviceNumberSetting>(nameof(ComPortSetting));
        /// <summary>
        /// Finds DefaultListCOMBaudRate. The property name, not the field name, must equal the
        /// setting's Name.
        /// </summary>
        public DeviceCustomEnumSetting BelsaViaCOMBaudRate => this.GetSetting<DeviceCustomEnumSetting>(nameof(BelsaViaCOMBaudRate));
        /// <summary>
        /// Finds DefaultListBelsaViaProtocols, whose values come from PluginDefaultHelpers.
        /// </summary>
        public DeviceCustomEnumSetting BelsaViaProtocols => this.GetSetting<DeviceCustomEnumSetting>(nameof(BelsaViaProtocols));
        /// <summary>
        /// Finds DefaultBelsaViaIPAddressSetting, a text of at most 50 characters that starts
        /// empty.
        /// </summary>
        public DeviceStringSetting BelsaViaIPAddress => this.GetSetting<DeviceStringSetting>(nameof(BelsaViaIPAddress));
        /// <summary>
        /// Finds DefaultBankCardWithDetails, a text setting that starts empty.
        /// </summary>
        public DeviceStringSetting BankCardWithDetails => this.GetSetting<DeviceStringSetting>(nameof(BankCardWithDetails));
        public DeviceNumberSetting BelsaViaIPPort => this.GetSetting<DeviceNumberSetting>(nameof(BelsaViaIPPort));

        /// <summary>
        /// Выбор подключения устройства.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultDeviceConnectionChoiceSetting = new DeviceCustomEnumSetting
        {
            Name = "DeviceConnectionChoiceSetting",
            Label = Resource.ResourceManager.GetString("ConnectionTypeString", CultureInfo.CurrentCulture),            
            IsList = false,
            Values = new List<DeviceCustomEnumSettingValue>
           {
                new DeviceCustomEnumSettingValue { Name = "COM", IsDefault = true, Label = "COM" },
                new DeviceCustomEnumSettingValue { Name = "TCP/IP", IsDefault = false, Label = "TCP/IP" }
            }
        };
        /// <summary>
        /// Печать имени кассира.
        /// </summary>
        public static readonly DeviceBooleanSetting DefaultPrintCashierName = new DeviceBooleanSetting
        {
            Name = "PrintCashierName",
            Label = Resource.PrintCashierName,
            Value = true,
        };

        /// <summary>
        /// These limits are private, so the factory's reflection over public static fields skips
        /// them. A public constant here would be collected too and would fail the cast to
        /// DeviceSetting.
        /// </summary>
        private const int MaxComPortNumber = 99;
        private const int MaxIpPortNumber = 65535;
        /// <summary>
        /// Номер порта для подключения к устройству.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultComPortSetting = new DeviceNumberSetting
        {
            Name = "ComPortSetting",
            Label = Resource.ResourceManager.GetString("COMPortNumberString", CultureInfo.CurrentCulture),
            MinValue = 0,
            MaxValue = MaxComPortNumber,
            SettingKind = DeviceNumberSettingKind.SimpleInteger,
        };
        /// <summary>
        /// Скорость порта для подключения к устройству.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultListCOMBaudRate = new DeviceCustomEnumSetting
        {
            Name = "BelsaViaCOMBaudRate",
            Label = Resource.ResourceManager.GetString("BaudRateString", CultureInfo.CurrentCulture),
            IsList = true,
            Values = PluginDefaultHelpers.GetBaudrates()
        };
        /// <summary>
        /// Протокол работы с устройством.
        /// </summary>
        public static readonly DeviceCustomEnumSetting DefaultListBelsaViaProtocols = new DeviceCustomEnumSetting
        {
            Name = "BelsaViaProtocols",
            Label = Resource.ResourceManager.GetString("FCRModelString", CultureInfo.CurrentCulture),
            IsList = true,
            Values = PluginDefaultHelpers.GetBelsaViaProtocols()
        };
        /// <summary>
        /// IP адрес устройства.
        /// </summary>
        public static readonly DeviceStringSetting DefaultBelsaViaIPAddressSetting = new DeviceStringSetting
        {
            Name = "BelsaViaIPAddress",
            Label = Resource.ResourceManager.GetString("IPAddressString", CultureInfo.CurrentCulture),
            Value = "",
            MaxLength = 50
        };
        /// <summary>
        /// Распечатывать товарный чек оплаты по банковской карте.
        /// </summary>
        public static readonly DeviceStringSetting DefaultBankCardWithDetails = new DeviceStringSetting
        {
            Name = "BankCardWithDetails",
            Label = Resource.BankCardWithDetails,
            Value = "",
        };
        /// <summary>
        /// IP порт устройства.
        /// </summary>
        public static readonly DeviceNumberSetting DefaultBelsaViaIPPortSetting = new DeviceNumberSetting
        {
            Name = "BelsaViaIPPort",
            Label = Resource.ResourceManager.GetString("IPPortString", CultureInfo.CurrentCulture),
            MinValue = 0,
            MaxValue = MaxIpPortNumber,
            SettingKind = DeviceNumberSettingKind.SimpleInteger
        };
    }
}
