/*
 * Turns compact date and time text into dash and colon forms, checks those forms, gives the
 * current UTC time, and converts seconds and day numbers into time and date text. The parsers
 * catch every exception and answer null or false, so callers test the result instead of catching.
 * No format provider is passed, so the current culture applies.
 */
using System;

namespace WSJT_X_HrdLogLookup
{
    class dateAndTime
    {
        /// <summary>
        /// Needs exactly eight digits: "20190214" gives "2019-02-14". A wrong length, an impossible
        /// date such as "20190230", or null is caught and gives null.
        /// </summary>
        public string formatDate(string strDate)
        {
            //converts nnnnnnnn to yyyy-MM-dd
            string format = "yyyyMMdd";
            try
            {
                DateTime result = DateTime.ParseExact(strDate, format, null);
                return result.ToString("yyyy-MM-dd");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only the first four characters are parsed, so "123045" gives "12:30". Text shorter than
        /// four characters makes Substring throw, and that, null, or an hour above 23 gives null.
        /// </summary>
        public string formatTime(string strTime)
        {
            //converts nnnn to HH:mm
            string format = "HHmm";
            try
            {
                DateTime result = DateTime.ParseExact(strTime.Substring(0, 4), format, null);
                return result.ToString("HH:mm");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Joins the parts with a space and parses with current-culture rules. chkHRD_Log passes
        /// "yyyy-MM-dd" and "HH:mm" text here. Unparsable input gives null.
        /// </summary>
        public DateTime? strToDT(string strDate, string strTime)
        {
            try
            {
                return Convert.ToDateTime(strDate + " " + strTime);
            }
            catch
            {
                return null;
            }
        }

        public bool isValidDate(string strDate)
        {
        	string format = "yyyy-MM-dd";

        	try
        	{
        		DateTime result = DateTime.ParseExact(strDate, format, null);
        		return true;
        	}
        	catch
        	{
        		return false;
        	}
        
        }

        public bool IsValidTime(string strTime)
        {
            string format = "HH:mm";
            try
            {
                DateTime result = DateTime.ParseExact(strTime, format, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The current UTC time as "yyyy-MM-dd HH:mm".
        /// </summary>
        public string getUTCnow()
        {
        	TimeZone zone = TimeZone.CurrentTimeZone;
        	return zone.ToUniversalTime(DateTime.Now).ToString("yyyy-MM-dd HH:mm");
            
        }

        /// <summary>
        /// Whole hours, then the minutes left over, each padded to two digits: 3725 gives hours 1
        /// and minutes 62 - 60 = 2, so "0102". 86400 or more gives hours of 24 and up.
        /// </summary>
        public string ConvertJulianTimeToString(int secondsSinceMidnight)
        {
            int hours, minutes = 0;

            hours = secondsSinceMidnight / 3600;
            minutes = (secondsSinceMidnight / 60) - (hours * 60);

            return $"{hours:00}{minutes:00}";
        }

        /// <summary>
        /// Takes the whole day and turns it into a Gregorian date. For example, 2451545 gives e 15,
        /// H 2453082, Y 6715, J 14 and D 1, so M is 1, the year is 2000 and the result is
        /// "20000101".
        /// </summary>
        public string ConvertJulianToDateTime(double julianDate)
        {
            //https://en.wikipedia.org/wiki/Julian_day
            double julian = Math.Floor(julianDate + 0.5);
            DateTime dt;

            int Y, M, D;
            double I, J, F;
            double e = Math.Floor((julian - 1867216.25) / 36524.25);
            double f = Math.Floor(e / 4);
            double H = julian + 1 + e - f + 1524;
            Y = Convert.ToInt32(Math.Floor((H - 122.1) / 365.25));
            I = Math.Floor(365.25 * Y);
            J = Math.Floor((H - I) / 30.6001);
            F = Math.Floor(30.6001 * J);
            D = Convert.ToInt32(H - I - F);


            if (J > 13)
                M = Convert.ToInt32(J - 13);
            else
                M = Convert.ToInt32(J - 1);

            if (M == 1 || M == 2)
                Y = Y - 4715;
            else
                Y = Y - 4716;

            dt = new DateTime(Y, M, D);

            return dt.ToString("yyyyMMdd");
        }

        /// <summary>
        /// Five digits give two year digits, six give three, and the last three digits are the day
        /// of the year, counted from 1900. For example, 119032 gives 2019 plus 31 days,
        /// "01-02-2019". Other lengths give an empty string.
        /// </summary>
        public string Convert_JDEDate_To_GregorianDate(int jdeDateInt)
        {
            string jdeDateString = jdeDateInt.ToString();
            String strDay = string.Empty;
            String strYear = string.Empty;

            if (jdeDateString.Length == 5) { strYear = jdeDateString.Substring(0, 2); }
            else
            {
                if (jdeDateString.Length == 6) { strYear = jdeDateString.Substring(0, 3); }
                else { return string.Empty; }
            }

            strDay = jdeDateString.Substring(jdeDateString.Length - 3, 3);

            DateTime ds = DateTime.Parse("1 Jan 1900");
            ds = ds.AddYears(Convert.ToInt16(strYear));
            ds = ds.AddDays(Convert.ToInt16(strDay) - 1);
            return ds.ToString("dd-MM-yyyy");
        }


    }
}
