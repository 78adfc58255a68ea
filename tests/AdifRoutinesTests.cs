/*
 * Checks that getAdifItem finds a field in an ADIF line by its tag name, in either case, and
 * returns its value. It also checks that a missing field, a zero-length value, an empty line or a
 * non-numeric length gives empty text.
 */
using Xunit;

namespace WSJT_X_HrdLogLookup.Tests
{
    public class AdifRoutinesTests
    {
        private const string wsjtxLine = "<call:5>K1ABC <gridsquare:4>FN42 <mode:3>FT8 <rst_sent:3>-10 <rst_rcvd:3>-12 "
            + "<qso_date:8>20190115 <time_on:6>123456 <qso_date_off:8>20190115 <time_off:6>123612 <band:3>20m "
            + "<freq:9>14.075123 <station_callsign:5>W1XYZ <my_gridsquare:4>FN31 <comment:0> <eor>";

        private readonly adifRoutines adif = new adifRoutines();

        [Fact]
        public void ItemsAreReadFromAWsjtxLogLine()
        {
            Assert.Equal("K1ABC", adif.getAdifItem("CALL", wsjtxLine));
            // The line holds 20m but the result is 20M, so the value comes back upper-cased; the
            // comment case below shows that spaces are removed as well.
            Assert.Equal("20M", adif.getAdifItem("band", wsjtxLine));
            Assert.Equal("FT8", adif.getAdifItem("MODE", wsjtxLine));

            // A value with spaces, followed by another tag, is cut out at its declared length.
            Assert.Equal("TNXFERQSO", adif.getAdifItem("COMMENT", "<comment:11>tnx fer QSO <name:4>John <eor>"));
        }

        [Fact]
        public void MissingEmptyOrBrokenItemsGiveEmptyText()
        {
            Assert.Equal("", adif.getAdifItem("NAME", wsjtxLine));
            Assert.Equal("", adif.getAdifItem("COMMENT", wsjtxLine));
            Assert.Equal("", adif.getAdifItem("CALL", ""));
            Assert.Equal("", adif.getAdifItem("CALL", "<call:x>K1ABC"));
        }
    }
}
