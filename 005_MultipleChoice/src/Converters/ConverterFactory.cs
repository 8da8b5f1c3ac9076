using System.Collections.Generic;
using System.Linq;

namespace Converters
{
    /// <summary>
    /// Creates the converters from oldest to newest
    /// </summary>
    public static class ConverterFactory
    {
        /// <summary>
        /// Create the converters
        /// </summary>
        /// <returns>the converter set</returns>
        public static List<mivaVel.ContentConverter.IConverter> CreateConverters()
        {
            List<mivaVel.ContentConverter.IConverter> converters =
                new List<mivaVel.ContentConverter.IConverter>();

            // The latest version should be at the front
            converters.Add(new CurrentVersion());
            converters.Add(new Converter12To25());
            converters.Add(new Converter11To12());
            converters.Add(new Converter10To11());
            converters.Add(new Converter00To10());

            return converters;
        }
    }
}
