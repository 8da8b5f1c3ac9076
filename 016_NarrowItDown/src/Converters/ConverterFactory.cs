/*
 * Builds a new list holding one instance each of four content converter types, in a fixed order,
 * on every call.
 */
using System.Collections.Generic;
using mivaVel.ContentConverter;

namespace Converters {
  public static class ConverterFactory {
    public static List<IConverter> CreateConverters() {
      return new List<IConverter>() { new CurrentVersion(),
                                      new Converter13To25(),
                                      new Converter12To25(),
                                      new Converter11To12() };
    }
  }
}
