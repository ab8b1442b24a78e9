/*
 * Supplies the host with the cash register driver: a factory whose code doubles as its name and
 * description, a prebuilt default settings object, and a Create method that wraps the given
 * settings in a BelsaViaCashRegister for one device. The defaults are assembled once, in the
 * constructor. They combine the reflected static fields of BelsaViaSettings with a font width, a
 * protocol-version choice, eight payment types and sixteen tax items. Labels come from the
 * resource manager in the culture current at construction, so later culture changes do not reach
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.DallaTra.BelsaViaCashRegister;
using Resto.Front.Api.DallaTra.Helpers;
using Resto.Front.Api.DallaTra.Resourses;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Settings;
using Resto.Front.Api.Devices;

namespace Resto.Front.Api.DallaTra
{
    internal sealed class BelsaViaFactory : ICashRegisterFactory
    {
        private const string CashRegisterName = "BelsaVia Cash Register Driver";
        /// <summary>
        /// Number of tax items GetTaxes generates, with ids "1" to "16".
        /// </summary>
        private const int TaxesCount = 16;
        /// <summary>
        /// Number of payment types GetPaymentTypes generates, with ids "1" to "8".
        /// </summary>
        private const int PaymentTypesCount = 8;

        public BelsaViaFactory()
        {
            // Built once here, and the property returns this same object on every read.
            this.DefaultDeviceSettings = this.InitDefaultDeviceSettings();
        }

        public DeviceSettings DefaultDeviceSettings { get; }

        public string FactoryCode
        {
            get
            {
                return CashRegisterName;
            }
        }

        public string Description
        {
            get
            {
                return FactoryCode;
            }
        }

        /// <summary>
        /// deviceId is passed through unchanged, and a null settings object is rejected before any
        /// driver object exists.
        /// </summary>
        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            return new BelsaViaCashRegister.BelsaViaCashRegister(deviceId, settings);
        }

        private CashRegisterSettings InitDefaultDeviceSettings()
        {
            // Font0Width starts at 42 characters per row and is limited to the range 10 to 100.
            const int defaultSymbolsPerRow = 42;
            const int maxSymbolPerRow = 100;
            const int minSymbolPerRow = 10;

            List<FiscalRegisterPaymentType> payment_types = GetPaymentTypes();
            List<FiscalRegisterTaxItem> tax_types = GetTaxes();

            // Settings takes every public static field of BelsaViaSettings by reflection and casts
            // it to DeviceSetting. Each field's Name is what BelsaViaSettings later looks settings
            // up by.
            var defaultSettings = new CashRegisterSettings()
            {
                FactoryCode = this.FactoryCode,
                Description = this.Description,
                FriendlyName = this.FactoryCode,
                Settings = new List<DeviceSetting>(typeof(BelsaViaSettings).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Select(info => (DeviceSetting)info.GetValue(null))),

                Font0Width = new DeviceNumberSetting()
                {
                    Name = "Font0Width",
                    Value = defaultSymbolsPerRow,
                    Label = Resource.ResourceManager.GetString("SymbolsPerRowString", CultureInfo.CurrentCulture),
                    MaxValue = maxSymbolPerRow,
                    MinValue = minSymbolPerRow,
                    SettingKind = DeviceNumberSettingKind.SimpleInteger,
                },

                OfdProtocolVersion = new DeviceCustomEnumSetting()
                {
                    Name = "OfdProtocolVersion",
                    Label = Resource.ResourceManager.GetString("OfdString", CultureInfo.CurrentCulture),
                    Values = new List<DeviceCustomEnumSettingValue>()
                    {
                        new DeviceCustomEnumSettingValue
                        {
                            Name = string.Empty,
                            IsDefault = true,
                            Label = Resource.ResourceManager.GetString("OfdString", CultureInfo.CurrentCulture)
                        }
                    }
                },

                FiscalRegisterPaymentTypes = payment_types,
                FiscalRegisterTaxItems = tax_types
            };

            return defaultSettings;
        }

        /// <summary>
        /// Numbers payment types from 1 to PaymentTypesCount and uses the number as both Id and
        /// Name, so with 8 the list holds "1" through "8".
        /// </summary>
        private List<FiscalRegisterPaymentType> GetPaymentTypes()
        {
            var payment_types = new List<FiscalRegisterPaymentType>();
            for (int i = 1; i <= PaymentTypesCount; i++)
            {
                payment_types.Add(
                    new FiscalRegisterPaymentType()
                    {
                        Id = i.ToString(),
                        Name = i.ToString()
                    }
                    );
            }
            return payment_types;
        }

        /// <summary>
        /// Builds one tax item for each number from 1 to TaxesCount. Each item is included, not
        /// editable and has a code of 0. Its text key is the localized tax category string with the
        /// number appended, so item 3 gets that string followed by "3".
        /// </summary>
        private List<FiscalRegisterTaxItem> GetTaxes()
        {
            var tax_types = new List<FiscalRegisterTaxItem>();
            for (int i = 1; i <= TaxesCount; i++)
            {
                    tax_types.Add(
                    new FiscalRegisterTaxItem(
                            id: i.ToString(),
                            isIncluded: true,
                            isEditable: false,
                            codeTax: 0M,
                            textKeyString: string.Concat(Resource.ResourceManager.GetString("TaxCategoryString", CultureInfo.CurrentCulture), i.ToString()))
                                 );
            }
            return tax_types;
        }
    }
}
