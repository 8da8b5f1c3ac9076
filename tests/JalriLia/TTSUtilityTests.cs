/*
 * Checks how TTSUtility rewrites currency amounts as words for speech. The overload with a ref
 * counter rewrites every amount it finds in running text and adds one to the counter for each
 * rewrite. The two-argument overload converts a single amount for a named currency.
 */
using JalriLia;
using Xunit;

namespace Tests.JalriLia
{
    public class TTSUtilityTests
    {
        [Fact]
        public void CurrencyAmountsInTextAreSpoken()
        {
            int changes = 0;
            // The context is "Euro", yet the "R$" amount is still spoken as reais, so each
            // amount's own symbol decides the currency. Zero cents ("2,00") give no cents clause,
            // and each of the 2 amounts raises the counter by 1.
            string spoken = TTSUtility.ReplaceCurrencyValuesWithTTSFriendlyString("Euro", "1,50€ each, R$ 2,00 in all", ref changes);
            Assert.Equal("1 euro and 50 cent each, 2 reais in all", spoken);
            Assert.Equal(2, changes);
            // The ".30" becomes "3 jiao" rather than 30 of a smaller unit.
            Assert.Equal("12 yuan 3 jiao", TTSUtility.GetTTSFriendlyString("China", "¥12.30"));
        }

        [Fact]
        public void RussianTextKeepsItsCyrillicLetters()
        {
            // \u0440 is the Cyrillic letter that looks like a Latin p.
            int changes = 0;
            string spoken = TTSUtility.ReplaceCurrencyValuesWithTTSFriendlyString("Ruble", "Цена 5,00\u0440. за \u0440убашку", ref changes);
            Assert.Equal("Цена 5 rubles за \u0440убашку", spoken);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void DollarsArePesosOnlyForMexicanCurrency()
        {
            bool modified = false;
            // Without a currency context a bare "$" amount is returned untouched, with the flag
            // still false.
            Assert.Equal("$5.25", TTSUtility.GetTTSFriendlyString("$5.25", ref modified));
            Assert.False(modified);
            Assert.Equal("5 pesos and 25 centavos", TTSUtility.GetTTSFriendlyString("MXN", "$5.25"));
        }
    }
}
