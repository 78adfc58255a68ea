/*
 * Answers lookups for a contact: the country of a callsign from an XML list the caller assigns to
 * xmlcountryListHRD, and the band a frequency lies in. It also lists a call's logged contacts and
 * checks whether a country, or a country on a band, is in a logbook reached over ODBC. The three
 * query methods each read the DSN, user and password from xmlConfiguration and show a message box
 * on error. doesTableExist takes its settings as arguments and fails silently. The class also
 * lists ODBC source names from the registry and offers a download page when another version is
 * reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace WSJT_X_HrdLogLookup
{
    class lookupInfo
    {
        /// <summary>
        /// Settings source. The query methods read the DSN, user and password on every call, so
        /// changed settings apply without recreating this object.
        /// </summary>
        private xmlConfiguration xmlConfig = new xmlConfiguration();
        private dateAndTime DT = new dateAndTime();

        /// <summary>
        /// Must be assigned before getCountryFromCall runs, since that method reads it without a
        /// null check.
        /// </summary>
        private XDocument _xmlcountryListHRD;

        /// <summary>
        /// used to lookup countrydata offline
        /// </summary>
        public XDocument xmlcountryListHRD
        {
            get { return _xmlcountryListHRD; }
            set { _xmlcountryListHRD = value; }
        }


        /// <summary>
        /// return country from a callsign
        /// </summary>
        /// <param name="call"></param>
        /// <returns></returns>
        public string getCountryFromCall(string call)
        {
            // 14082018. converted regex to Net
            // https ://www.hrdlog.net/docs/downloads/pdf/DXCC-Analyzer_Process_-_Jan152019.pdf
            // abbreviations https://www.hrdlog.net/docs/downloads/pdf/DXCC_ENTITIES_Spec_-_Jan152019.pdf

            // first lookup if callsign can be found in the list
            foreach (var item in _xmlcountryListHRD.Descendants("item"))
            {
                if (item != null)
                {
                	// Stage one: an exact, case-insensitive match on the Callsign attribute of any
                	// item anywhere in the document returns that item's Country at once.
                	string itemCallsign = (string)item.Attribute("Callsign");
                	
                		if (itemCallsign != null)
					{
                	
                   	if(itemCallsign.ToUpper() == call.ToUpper())
						{                	
							
                    	return (string)item.Attribute("Country");
					}
                   	
                   	}
                   	
                }
            }


            // check call for "/" and use first part to check in ARRL_Prefix 

            if (call.IndexOf("/")  > 0)
            {               
                // Calls containing "/P" anywhere skip this stage. For others, the part before the
                // first slash must equal an ARRLPrefix exactly; for example, "W1AW/4" is looked up
                // as "W1AW". A call starting with "/" never reaches here, since IndexOf must be
                // above 0.
                if (call.ToUpper().IndexOf("/P") == -1)
                {
                    
                    string partCall = call.Substring(0, call.IndexOf("/"));
                    foreach (var item2 in _xmlcountryListHRD.Descendants("item"))
                    {
                        if (item2 != null)
						{
                        	
	                        string item2Call = (string)item2.Attribute("ARRLPrefix");
	                        
	                        if (item2Call != null)
							{
							
							
	                        	if(item2Call.ToUpper() == partCall.ToUpper())
								{
	                        	return (string)item2.Attribute("Country");
								}
	                        }                        
                        }
                    }
                }
            }

            // Stage three: each PrefixList is split on "|" into alternatives that must match the
            // whole call, so "A|B" becomes "^A$|^B$". The alternatives act as regex patterns, not
            // literal text, and every Countries001 item that matches is kept.
            IEnumerable<string> result =
                // do first search
                 from x in _xmlcountryListHRD.Root.Elements("Countries001").Elements("item")
                 // Create and apply exclusive pipe Regex operator.
                 let exp = x.Attribute("PrefixList").Value
                 let reg = new Regex($"^{exp.Replace("|", "$|^")}$", RegexOptions.IgnoreCase)
                 where reg.IsMatch(call)
                 select x.Attribute("Country").Value;

            // if match not found lookup in Non DXCCCountries
            if (result.Count() == 0)
            {
                // The query is lazy: Count() above runs it, and the loop below runs it again. Only
                // when the DXCC items give nothing are NonDXCCCountries001 items searched the same
                // way.
                result =
                    // do second search
                    from x in _xmlcountryListHRD.Root.Elements("NonDXCCCountries001").Elements("item")
                    // Create and apply exclusive pipe Regex operator.
                    let exp = x.Attribute("PrefixList").Value
                    let reg = new Regex($"^{exp.Replace("|", "$|^")}$", RegexOptions.IgnoreCase)
                    where reg.IsMatch(call)
                    select x.Attribute("Country").Value;
            }
            // Joins the matches with " - ", skipping any marked "[deleted]". If every match is
            // deleted, the count stays 0 and the no-country text is returned.
            int allCountries = 0;
            string finalCountry = string.Empty;
            foreach (var element in result)
            {
                // do not use deleted
                if (element.IndexOf("[deleted]") == -1)
                {
                    allCountries++;
                    if (allCountries > 1)
                    {
                        finalCountry = finalCountry + " - ";
                    }
                    finalCountry = finalCountry + element;
                }
            }

            if (allCountries > 0)
            {
                if (allCountries == 1) { return finalCountry; }
                // For example, matches "A" and "B" for call X give "Note that 2 or more countries
                // found for: X - A - B".
                return "Note that 2 or more countries found for: " + call + " - " + finalCountry;
            }
            return "No Country found for this call";
        }


        public string getBand(int frequency)
        {
            // Each row is an inclusive lower and upper bound, in the same order as bandsArr. Both
            // arrays must keep the same length and order.
            int[,] fArr = new int[18, 2] {
                { 136000, 137000 },
                { 472000, 479000 },
                { 501000, 504000 },
                { 1800000, 2000000 },
                { 3500000, 4000000 },
                { 5102000, 5406500 },
                { 7000000, 7300000 },
                { 10000000, 10150000 },
                { 14000000, 14350000 },
                { 18068000, 18168000 },
                { 21000000, 21450000 },
                { 24890000, 24990000 },
                { 28000000, 29700000 },
                { 50000000, 54000000 },
                { 70000000, 71000000 },
                { 144000000, 148000000 },
                { 222000000, 225000000 },
                { 420000000, 450000000 } };

            string[] bandsArr = new string[18] { "2190m", "630m", "560m", "160m", "80m", "60m", "40m", "30m", "20m", "17m", "15m", "12m", "10m", "6m", "4m", "2m", "1.25m", "70cm" };

            // The first range that holds the frequency wins. For example, 14074000 gives "20m",
            // and 7300000 still gives "40m" because bounds are inclusive. 6000000 falls in no
            // range and gives "OOB".
            for (int index = 0; index < bandsArr.Count(); index++)
            {
                if (frequency >= fArr[index, 0] && frequency <= fArr[index, 1]) { return bandsArr[index]; }
            }

            return "OOB";
        }

        /******************************************************************************************************************************************************
		 * HRD Section
		 ******************************************************************************************************************************************************/

        public bool doesTableExist(string tableName, string HRD_DSN, string HRD_Username, string HRD_Password)
        {

            // The DSN comes first, then optional uid and pwd parts; an empty user or password
            // leaves its part out, so a DSN alone gives "DSN=name".
            string hrdConn = "DSN=" + HRD_DSN;

            if (HRD_Username != string.Empty)
            {
                hrdConn = hrdConn + ";uid=" + HRD_Username;
            }

            if (HRD_Password != string.Empty)
            {
                hrdConn = hrdConn + ";pwd=" + HRD_Password;
            }

            string query = $"SELECT count(*) from {tableName}";

            // Any exception, from a bad DSN or a missing table alike, is swallowed, so the method
            // answers false.
            try
            {
                using (OdbcConnection hrdconn = new OdbcConnection(hrdConn))
                {
                    OdbcCommand hrdcmd = new OdbcCommand(query, hrdconn);

                    hrdconn.Open();

                    // The count succeeds on an existing table, empty or not.
                    if (Convert.ToInt32(hrdcmd.ExecuteScalar()) >= 0)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        public bool isCountryWorkedOnThisBandHRD(int frequency, string country)
        {
            string HRD_DSN = xmlConfig.ReadValueFromXML("HRDDSN");
            string HRD_Username = xmlConfig.ReadValueFromXML("HRDDSNUSER");
            string HRD_Password = xmlConfig.ReadValueFromXML("HRDDSNPW");

            string hrdConn = "DSN=" + HRD_DSN;

            if (HRD_Username != string.Empty)
            {
                hrdConn = hrdConn + ";uid=" + HRD_Username;
            }

            if (HRD_Password != string.Empty)
            {
                hrdConn = hrdConn + ";pwd=" + HRD_Password;
            }

            // ODBC parameters are positional: the first ? takes the first added value, so the band
            // must be added before the country. The @ names play no part in matching.
            string hrdquery = @"                            
				select 
					COUNT(*)
				from 
					TABLE_HRD_CONTACTS_V01 
				where 
					COL_BAND = ?
				and
					COL_COUNTRY = ?";

            try
            {
                using (OdbcConnection hrdconn = new OdbcConnection(hrdConn))
                {
                    OdbcCommand hrdcmd = new OdbcCommand(hrdquery, hrdconn);
                    // getBand turns the frequency into the label compared with COL_BAND. An
                    // out-of-band frequency is sent as "OOB".
                    hrdcmd.Parameters.AddWithValue("@band", getBand(frequency));
                    // A null country is sent as an empty string.
                    hrdcmd.Parameters.AddWithValue("@country", country ?? string.Empty);

                    hrdconn.Open();

                    if (Convert.ToInt32(hrdcmd.ExecuteScalar()) > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error goes to a message box, and the method then answers false, the same as
                // no match.
                MessageBox.Show("An error occured trying to open HRD Logbook\n\nSystem message:\n" + ex.Message + "\n\nPlease click Setup and verify settings", "Error!");
            }

            return false;
        }

        public string chkHRD_Log(string callToLookUp)
        {
            string HRD_DSN = xmlConfig.ReadValueFromXML("HRDDSN");
            string HRD_Username = xmlConfig.ReadValueFromXML("HRDDSNUSER");
            string HRD_Password = xmlConfig.ReadValueFromXML("HRDDSNPW");

            string hrdConn = "DSN=" + HRD_DSN;

            if (HRD_Username != string.Empty)
            {
                hrdConn = hrdConn + ";uid=" + HRD_Username;
            }

            if (HRD_Password != string.Empty)
            {
                hrdConn = hrdConn + ";pwd=" + HRD_Password;
            }

            string result = string.Empty;

            string hrdquery = string.Empty;


            // The date parts and end time come from COL_TIME_OFF, the start time from COL_TIME_ON.
            // Rows come back sorted by band.
            hrdquery = @"                            
				select 
					DAY(COL_TIME_OFF) AS COL_TIME_OFF_day,
					MONTH(COL_TIME_OFF) AS COL_TIME_OFF_month,  
					YEAR(COL_TIME_OFF) AS COL_TIME_OFF_year,  
					MINUTE(COL_TIME_ON) AS COL_TIME_ON_minute,
					HOUR(COL_TIME_ON) AS COL_TIME_ON_hour,
					MINUTE(COL_TIME_OFF) AS COL_TIME_OFF_minute,
					HOUR(COL_TIME_OFF) AS COL_TIME_OFF_hour,
					COL_BAND, 
					COL_CALL, 
					COL_MODE, 
					COL_FREQ, 
					COL_RST_SENT, 
					COL_RST_RCVD, 
					COL_GRIDSQUARE
				from 
					TABLE_HRD_CONTACTS_V01 
				where 
					COL_CALL = ?
				order by
					COL_BAND";

            using (OdbcConnection hrdconn = new OdbcConnection(hrdConn))
            {
                try
                {
                    hrdconn.Open();
                    OdbcDataAdapter da1 = new OdbcDataAdapter(hrdquery, hrdconn);
                    // The query's only ? takes the call. A null call is sent as an empty string.
                    da1.SelectCommand.Parameters.AddWithValue("@call", callToLookUp ?? string.Empty);
                    DataTable dt1 = new DataTable();

                    da1.Fill(dt1);

                    StringBuilder sb = new StringBuilder();

                    foreach (DataRow row in dt1.Rows)
                    {
                        // This field always holds "--"; the actual gridsquare is written later
                        // from COL_GRIDSQUARE.
                        string grid = "--";
                        sb.Clear();
                        sb.Append(row["COL_TIME_OFF_year"].ToString());
                        sb.Append('-');
                        // Month, day, hour and minute are padded to two digits, so month 3 and day
                        // 7 give "2019-03-07". A database null prints as empty and pads to "00".
                        sb.Append(row["COL_TIME_OFF_month"].ToString().PadLeft(2, '0'));
                        sb.Append('-');
                        sb.Append(row["COL_TIME_OFF_day"].ToString().PadLeft(2, '0'));

                        string col_time_off_Ymd=sb.ToString();

                        sb.Clear();
                        sb.Append(row["COL_TIME_ON_hour"].ToString().PadLeft(2, '0'));
                        sb.Append(':');
                        sb.Append(row["COL_TIME_ON_minute"].ToString().PadLeft(2, '0'));

                        string coltimeon = sb.ToString();

                        sb.Clear();
                        sb.Append(row["COL_TIME_OFF_hour"].ToString().PadLeft(2, '0'));
                        sb.Append(':');
                        sb.Append( row["COL_TIME_OFF_minute"].ToString().PadLeft(2, '0'));

                        string col_time_off_off = sb.ToString();

                        // Each contact becomes one line of ten fields split by '¤': mode,
                        // upper-case band, date off, time on, time off, "--", RST sent, RST
                        // received, gridsquare and a DateTime.
                        sb.Clear();
                        sb.Append(row["COL_MODE"].ToString());
                        sb.Append('¤');
                        sb.Append(row["COL_BAND"].ToString().ToUpper());
                        sb.Append('¤');
                        sb.Append(col_time_off_Ymd);
                        sb.Append('¤');
                        sb.Append(coltimeon);
                        sb.Append('¤');
                        sb.Append(col_time_off_off);
                        sb.Append('¤');
                        sb.Append(grid);
                        sb.Append('¤');
                        sb.Append(row["COL_RST_SENT"]);
                        sb.Append('¤');
                        sb.Append(row["COL_RST_RCVD"]);
                        sb.Append('¤');
                        sb.Append(row["COL_GRIDSQUARE"]);
                        sb.Append('¤');
                        // strToDT joins the date off with the time on. A null result appends
                        // nothing, so the line ends in '¤'; otherwise the DateTime is written in
                        // the current culture's format.
                        sb.Append(DT.strToDT(col_time_off_Ymd, coltimeon));
                        sb.Append(Environment.NewLine);

                        // Lines accumulate in result, so a call with no contacts, or a failed
                        // query, gives an empty string.
                        result = result + sb.ToString();
                    }
                       
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occured trying to open HRD Logbook\n\nSystem message:\n" + ex.Message + "\n\nPlease click Setup and verify settings", "Error!");
                }
            }
            return result;

        }

        public bool countryWorkedHRDLog(string country)
        {
            string HRD_DSN = xmlConfig.ReadValueFromXML("HRDDSN");
            string HRD_Username = xmlConfig.ReadValueFromXML("HRDDSNUSER");
            string HRD_Password = xmlConfig.ReadValueFromXML("HRDDSNPW");

            // Stays false; only the early return below answers true.
            bool result = false;

            string hrdConn = "DSN=" + HRD_DSN;

            if (HRD_Username != string.Empty)
            {
                hrdConn = hrdConn + ";uid=" + HRD_Username;
            }

            if (HRD_Password != string.Empty)
            {
                hrdConn = hrdConn + ";pwd=" + HRD_Password;
            }

            string hrdquery = string.Empty;

            hrdquery = @"
							select	
								COUNT(*)
                        from 
	                        TABLE_HRD_CONTACTS_V01 
		                where 
			                COL_COUNTRY = ?";

            try
            {
                using (OdbcConnection hrdconn = new OdbcConnection(hrdConn))
                {
                    OdbcCommand hrdcmd = new OdbcCommand(hrdquery, hrdconn);
                    hrdcmd.Parameters.AddWithValue("@country", country ?? string.Empty);

                    hrdconn.Open();

                    if (Convert.ToInt32(hrdcmd.ExecuteScalar()) > 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured trying to open HRD Logbook\n\nSystem message:\n" + ex.Message + "\n\nPlease click Setup and verify settings", "Error!");
            }
            return result;
        }

        /// <summary>
        /// Keys are DSN names kept in sorted order. The values are unused and left null.
        /// </summary>
        public SortedList listAllDSN()
        {
            SortedList DSNitems = new SortedList();
            /*
			32-bit App/User DSN: HKey_Current_User\Software\ODBC\ODBC.INI\ODBC Data Sources
			32-bit App/System DSN: HKey_Local_Machine\Software\ODBC\ODBC.INI\ODBC Sources
			64-bit App/User DSN: HKey_Current_User\Software\Wow6432Node\ODBC\ODBC.INI\ODBC Data Sources
			64-bit App/System DSN: HKey_Local_Machine\Software\Wow6432Node\ODBC\ODBC.INI\ODBC Sources
			 */
            try
            {
                // user
                // The key is opened by its whole path, so no parent key is left open. OpenSubKey
                // returns null for a missing key, so a missing user key does not skip the machine
                // list.
                RegistryKey reg = Registry.CurrentUser.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources");
                if (reg != null)
                {
                    // Value names within one key are unique, so these Adds cannot collide.
                    foreach (var itemName in reg.GetValueNames())
                    {
                        DSNitems.Add(itemName, null);
                    }
                }
                reg?.Close();
                // System
                reg = Registry.LocalMachine.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources");
                if (reg != null)
                {
                    foreach (var itemName in reg.GetValueNames())
                    {
                        // A system DSN named like a user DSN makes Add throw. The catch skips it,
                        // so each name appears once.
                        try
                        {
                            DSNitems.Add(itemName, null);
                        }
                        catch
                        {
                        }
                    }
                }
                reg?.Close();
            }
            catch
            {
                // ignored
            }
            // An exception while reading either key ends the scan, and the names gathered so far
            // are still returned.
            return DSNitems;
        }

        /// <summary>
        /// Any difference from the built-in version counts as newer, including an older one; an
        /// empty value from getFinalVersion (no answer) announces nothing.
        /// </summary>
        public void chkForNewVersion()
        {
            string currentVersion = WSJT_X_HrdLogLookupVersion.AssemblyInfo.AssemblyFileVersion;
            // check to see if we has a new version
            misc m = new misc();

            string finalVersion = m.getFinalVersion();
            if (finalVersion != string.Empty && finalVersion != currentVersion)
            {
                // Only a Yes answer opens the download page. The title calls getFinalVersion a
                // second time rather than reusing finalVersion.
                if (MessageBox.Show("Do You want to go to the download page?", "New version is available (" + m.getFinalVersion() + ")", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Process.Start("http://downloads.example/util/WSJT-X_HRD_log_lookup/");
                }

            }
        }




    }

}
