/*
 * Checks lookupInfo against hrd_countries.xml, loaded from the test run's base directory. One part
 * maps a frequency in hertz to a band name, and the other maps a call sign to a country name or an
 * explanatory message.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace WSJT_X_HrdLogLookup.Tests
{
    public class LookupInfoTests
    {
        private readonly lookupInfo lookup = new lookupInfo();

        public LookupInfoTests()
        {
            // MainWindow loads the file named by the countryListHRD setting the same way.
            lookup.xmlcountryListHRD = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hrd_countries.xml"));
        }

        [Fact]
        public void FrequenciesGiveTheirBandEdgesIncludedAndOutOfBandOtherwise()
        {
            Assert.Equal("20m", lookup.getBand(14074000));
            Assert.Equal("2190m", lookup.getBand(136000));
            // Both band edges, 14000000 and 14350000 Hz, count as inside 20m, while one hertz
            // above the top edge gives OOB, as do zero and negative input.
            Assert.Equal("20m", lookup.getBand(14000000));
            Assert.Equal("20m", lookup.getBand(14350000));
            Assert.Equal("70cm", lookup.getBand(450000000));

            Assert.Equal("OOB", lookup.getBand(14350001));
            Assert.Equal("OOB", lookup.getBand(0));
            Assert.Equal("OOB", lookup.getBand(-1));
        }

        [Fact]
        public void CountryOfACallComesFromCallsignArrlPrefixOrPrefixList()
        {
            // KG4AB also matches the prefix lists of two countries.
            Assert.Equal("Guantanamo Bay", lookup.getCountryFromCall("kg4ab"));
            // The prefix before a slash decides the country, so OZ/DL1ABC is Denmark even though
            // DL1ABC alone is Germany.
            Assert.Equal("Denmark", lookup.getCountryFromCall("OZ/DL1ABC"));
            Assert.Equal("Germany", lookup.getCountryFromCall("DL1ABC"));
            Assert.Equal("ITU Headquarters", lookup.getCountryFromCall("4U1ITU"));
        }

        [Fact]
        public void DeletedPortableAmbiguousAndUnknownCalls()
        {
            Assert.Equal("Germany", lookup.getCountryFromCall("Y21AB"));
            // The trailing /P on the prefixed call is not resolved and gives the not-found text.
            Assert.Equal("No Country found for this call", lookup.getCountryFromCall("OZ/DL1ABC/P"));
            // When more than one country matches, the result is a note naming the call and each
            // match.
            Assert.Equal("Note that 2 or more countries found for: PY0FA - Brazil - Fernando de Noronha", lookup.getCountryFromCall("PY0FA"));
            Assert.Equal("No Country found for this call", lookup.getCountryFromCall("XX9XX"));
        }
    }
}
