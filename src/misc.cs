/*
 * Fetches the latest released version string over HTTP. getFinalVersion calls requestHTTP for the
 * raw response, then takes the text between the begin and end tags. Both methods return an empty
 * string instead of throwing when anything fails.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace WSJT_X_HrdLogLookup
{
    public class misc
    {
        private string versionTextToFindBeginTag = "CurrentVersionBegin:";
        private string versionTextToFindendTag = ":CurrentVersionEnd";

        public string getFinalVersion()
        {
            string myCurrentVersion = requestHTTP("http://updates.example/util/WSJT-X_HRD_log_lookup/getVersion.aspx?version=final").Trim();

            // For the answer "CurrentVersionBegin:2.1:CurrentVersionEnd", the 20-character begin
            // tag gives startText 20, and the end tag at index 23 gives a length of 3, so the
            // method returns "2.1".
            int startText = myCurrentVersion.IndexOf(versionTextToFindBeginTag) + versionTextToFindBeginTag.Length;
            int endText = myCurrentVersion.IndexOf(versionTextToFindendTag) - startText;
            // An unreachable server or an answer without both tags gives no version.
            if (myCurrentVersion.IndexOf(versionTextToFindBeginTag) < 0 || endText < 0)
                return string.Empty;
            return myCurrentVersion.Substring(startText, endText).Trim();
        } //getFinalVersion

        /// <summary>
        /// Any exception, such as an unreachable host or an HTTP error status, is swallowed and
        /// returns an empty string, the same result as an empty body.
        /// </summary>
        static private string requestHTTP(string URL)
        {
            try
            {
                StringBuilder myStringBuilder = new StringBuilder();

                byte[] myReadBuffer = new byte[1024];
                Stream myFileStream = WebRequest.Create(URL).GetResponse().GetResponseStream();

                string myString = null;
                int bytes = 0;
                do
                {
                    // Read returns 0 only at the end of the stream, which ends the loop.
                    bytes = myFileStream.Read(myReadBuffer, 0, myReadBuffer.Length);
                    if (bytes != 0)
                    {
                        // ASCII is one byte per character, so decoding each chunk separately never
                        // splits a character across chunks.
                        myString = Encoding.ASCII.GetString(myReadBuffer, 0, bytes);
                        myStringBuilder.Append(myString);
                    }
                }
                while (bytes > 0);
                // Closing the stream also closes the response and frees its connection.
                myFileStream.Close();

                //return HTML result
                return myStringBuilder.ToString();
            } //try
            catch
            {
                return string.Empty;
            } //catch
        } //requestHTTP
    } //class misc


}
