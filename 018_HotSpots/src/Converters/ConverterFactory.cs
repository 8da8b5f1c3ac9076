/*
 * Builds the list of converters, starting with the current-version entry and followed by
 * converters from the newest source version to the oldest.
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
            // Each shown entry accepts a different version string through CheckVersion.
            converters.Add(new CurrentVersion());
            converters.Add(new Converter12To25());
            converters.Add(new Converter11To12());
            converters.Add(new Converter10To11());
            return converters;
        }
    }
}
