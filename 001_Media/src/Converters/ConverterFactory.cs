/*
 * Builds a fresh converter list on each call: the current-version check first, then converters
 * ordered from the newest source version to the oldest.
 */
using System;
using System.Collections.Generic;
using mivaVel.ContentConverter;

namespace Converters
{
  /// <summary>
  /// Converter factory.
  /// </summary>
  public static class ConverterFactory
  {
    /// <summary>
    /// Create converters
    /// </summary>
    static public List<IConverter> CreateConverters()
    {
      return new List<IConverter>() {
        new CurrentVersion(),
        new Converter12To25(),
        new Converter11To12(),
        new Converter10To11()
      };
    }
  }
}
