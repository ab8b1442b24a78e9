/*
 * Turns an XElement's direct child elements into a list of their trimmed text, logs that list as
 * indented JSON, and returns it.
 */
using System.Collections.Generic;
using Resto.Front.Api.DallaTra.Extensions;
using Newtonsoft.Json;
using System.Xml.Linq;

namespace Resto.Front.Api.DallaTra.Helpers
{
    internal static class PrintHelpers
    {
        internal static List<string> GetTextLines(XElement xElement)
        {
            return ParseTextLines(xElement);
        }
        private static List<string> ParseTextLines(XElement xElement)
        {
            List<string> _textLines = new List<string>();

            // Only direct children become entries, but Value joins all nested text: <d><l> a
            // </l><l><b>x</b>y</l></d> gives ["a", "xy"].
            foreach (XElement el in xElement.Elements())
            {
                _textLines.Add(el.Value.Trim());
            }
            
            PluginContext.Log.Info(JsonConvert.SerializeObject(_textLines, Formatting.Indented));
            return _textLines;
        }
    }
}
