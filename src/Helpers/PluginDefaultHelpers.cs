/*
 * Builds option lists for device settings from two enums. Each list has one entry per enum member:
 * Name holds the member's integer value as text and Label holds its member name. Both methods
 * build a new list on every call.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.DallaTra.BelsaViaTypes;
using Resto.Front.Api.Data.Device.Settings;

namespace Resto.Front.Api.DallaTra.Helpers
{
    internal class PluginDefaultHelpers
    {
        /// <summary>
        /// Each label drops the first three characters of the member name, so every member name
        /// must be at least three characters long or Substring throws.
        /// </summary>
        internal static List<DeviceCustomEnumSettingValue> GetBaudrates()
        {
            var baudrates = new List<DeviceCustomEnumSettingValue>();
            // Enum.GetValues returns members sorted by their numeric value, so the list follows
            // that order rather than declaration order.
            foreach (int value in Enum.GetValues(typeof(BaudRate)))
            {
                var enumText = Enum.GetName(typeof(BaudRate), value);
                baudrates.Add(new DeviceCustomEnumSettingValue()
                {
                    Label = enumText?.Substring(3),
                    Name = value.ToString()
                });
            }

            return baudrates;
        }
        
        
        /// <summary>
        /// Works the same way as GetBaudrates, except the label keeps the full member name.
        /// </summary>
        internal static List<DeviceCustomEnumSettingValue> GetBelsaViaProtocols()
        {
            var protocols = new List<DeviceCustomEnumSettingValue>();
            foreach (int value in Enum.GetValues(typeof(EProtocolType)))
            {
                var enumText = Enum.GetName(typeof(EProtocolType), value);
                protocols.Add(new DeviceCustomEnumSettingValue()
                {
                    Label = enumText,
                    Name = value.ToString()
                });
            }

            return protocols;
        }
    }
}
