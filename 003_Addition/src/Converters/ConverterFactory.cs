/*
 * Builds the content converters in a fixed order: the current-version converter first, then the
 * 1.2-to-2.5, 1.1-to-1.2 and 1.0-to-1.1 steps. Each call returns new instances.
 */
using System.Collections.Generic;
using mivaVel.ContentConverter;

namespace Converters
{
    public static class ConverterFactory
    {
        public static List<IConverter> CreateConverters()
        {
            List<IConverter> converters = new List<IConverter>();
            converters.Add(new CurrentVersion());
            converters.Add(new Converter12To25());
            converters.Add(new Converter11To12());
            converters.Add(new Converter10To11());
            return converters;
        }
    }
}
