using System.Collections.Generic;
using mivaVel.ContentConverter;

namespace Converters
{
    public static class ConverterFactory
    {
        /// <summary>
        /// Creates a list of converters, this list will
        /// be used to generate the conversion chain.
        /// </summary>
        /// <returns>The list of converters.</returns>
        public static List< IConverter > CreateConverters()
        {
            // Order gives the conversion chain: the current version is listed first, then each
            // step from the newest back to 1.0.
            return new List< IConverter >()
            {
                new CurrentVersion( "2.5" ),
                new SimpleConverter( "1.3", "2.5" ),
                new SimpleConverter( "1.2", "1.3" ),
                new Converter11To12(),
                new Converter10To11()
            };
        }
    }
}
