/*
 * Checks the two dateAndTime conversions that turn a day number into yyyyMMdd date text and a
 * seconds-of-day count into HHmm time text.
 */
using Xunit;

namespace WSJT_X_HrdLogLookup.Tests
{
    public class DateAndTimeTests
    {
        private readonly dateAndTime DT = new dateAndTime();

        [Fact]
        public void QsoLoggedDayNumberAndTimeBecomeTheDateAndTimeSentToHrd()
        {
            // MainWindow.DataReceived passes the day number as a whole number and the time as
            // milliseconds divided by 1000.
            Assert.Equal("20190115", DT.ConvertJulianToDateTime(2458499));
            // A leap day and a year end cover month and year rollover.
            Assert.Equal("20240229", DT.ConvertJulianToDateTime(2460370));
            Assert.Equal("20240704", DT.ConvertJulianToDateTime(2460496));
            Assert.Equal("20231231", DT.ConvertJulianToDateTime(2460310));

            // 45296789 ms becomes 45296 s, which is 12:34:56; the seconds are dropped, giving
            // 1234.
            Assert.Equal("1234", DT.ConvertJulianTimeToString(45296789 / 1000));
            Assert.Equal("0000", DT.ConvertJulianTimeToString(0));
            Assert.Equal("2359", DT.ConvertJulianTimeToString(86399));
        }
    }
}
