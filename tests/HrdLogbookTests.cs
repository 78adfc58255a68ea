/*
 * Tests check HRD logbook access two ways: lookupInfo.doesTableExist probes the ODBC DSN for the
 * contacts table, and logToHRD uses the TCP interface to read a version string and add QSOs. One
 * test then reads the added row back over ODBC to check how its fields were stored.
 */
using System;
using System.Data.Odbc;
using Xunit;

namespace WSJT_X_HrdLogLookup.Tests
{
    /// <summary>
    /// Runs against the HRD stand-ins that stubs/start.sh starts: the DSN HRDLOG (ODBCINI) and
    /// the TCP interface on port 7826, the port that MainWindow sets.
    /// </summary>
    public class HrdLogbookTests
    {
        private const string dsn = "HRDLOG";
        private const string user = "hrd";
        private const string password = "hrdpass";
        /// <summary>
        /// xUnit builds a new class instance for each test, so the port change in the last test
        /// does not reach the others.
        /// </summary>
        private readonly logToHRD logToHrd = new logToHRD { hrdPort = 7826 };
        private readonly lookupInfo lookup = new lookupInfo();

        [Fact]
        public void TestLogFindsTheHrdTableThroughTheDsn()
        {
            Assert.True(lookup.doesTableExist("TABLE_HRD_CONTACTS_V01", dsn, user, password));
            Assert.Equal("HRD Logbook stand-in version 1.0", logToHrd.chkHrdLogVersion());
        }

        [Fact]
        public void WrongPasswordOrTableIsNoHrdLog()
        {
            // A bad password or a missing table must give false rather than throw.
            Assert.False(lookup.doesTableExist("TABLE_HRD_CONTACTS_V01", dsn, user, "wrong"));
            Assert.False(lookup.doesTableExist("TABLE_NO_CONTACTS", dsn, user, password));
        }

        [Fact]
        public void LoggedQsoIsAddedToTheHrdLog()
        {
            // A fresh call such as "T1A2B3C4D" makes the read-back match only the row this run
            // inserted.
            string call = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

            Assert.True(logToHrd.addQSOtoHrdLog(call, "1234", "20190115", "JO65", "FN42", "FT8", "-10", "-12", "20m", "14074000", "Germany", "OZ1XYZ", "", ""));

            using (OdbcConnection conn = new OdbcConnection($"DSN={dsn};uid={user};pwd={password}"))
            {
                OdbcCommand cmd = new OdbcCommand("SELECT COL_BAND, COL_MODE, COL_TIME_ON, COL_TIME_OFF, COL_GRIDSQUARE, COL_MY_GRIDSQUARE FROM TABLE_HRD_CONTACTS_V01 WHERE COL_CALL = ?", conn);
                cmd.Parameters.AddWithValue("@call", call);
                conn.Open();
                using (OdbcDataReader row = cmd.ExecuteReader())
                {
                    Assert.True(row.Read());
                    Assert.Equal("20m", row["COL_BAND"]);
                    Assert.Equal("FT8", row["COL_MODE"]);
                    // Time "1234" and date "20190115" combine to 12:34 on 15 January 2019, stored
                    // as both the start and end time.
                    Assert.Equal(new DateTime(2019, 1, 15, 12, 34, 0), row["COL_TIME_ON"]);
                    Assert.Equal(new DateTime(2019, 1, 15, 12, 34, 0), row["COL_TIME_OFF"]);
                    Assert.Equal("FN42", row["COL_GRIDSQUARE"]);
                    // The fourth argument is the own grid and the fifth is the other station's.
                    Assert.Equal("JO65", row["COL_MY_GRIDSQUARE"]);
                }
            }
        }

        [Fact]
        public void QsoIsNotAddedWithNothingListening()
        {
            // With nothing listening on this port, adding a QSO must return false and the version
            // check must return text starting with "error".
            logToHrd.hrdPort = FreePort.Get();
            Assert.False(logToHrd.addQSOtoHrdLog("DL1ABC", "1234", "20190115", "JO65", "JO62", "FT8", "-10", "-12", "20m", "14074000", "Germany", "OZ1XYZ", "", ""));
            Assert.StartsWith("error", logToHrd.chkHrdLogVersion());
        }
    }
}
