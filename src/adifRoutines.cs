/*
 * Reads single field values out of an upper-cased ADIF record line and formats the QSO time and
 * date fields through a dateAndTime helper. getAdifItem finds the first "<NAME" tag, reads the
 * length written between ':' and '>', and cuts that many characters after '>'. A missing tag, an
 * empty line or any parsing exception gives an empty string.
 */
using System;

namespace WSJT_X_HrdLogLookup
{
    class adifRoutines
    {
        #region Declarations

        dateAndTime DT = new dateAndTime();

        #endregion
        #region Functions

        public string getAdifItem(string adifPart, string adifLine)
        {
            try
            {
                if (adifLine != String.Empty)
                {
                    adifLine = adifLine.ToUpper();
                    adifPart = adifPart.ToUpper();

                    int ParameterStart = adifLine.IndexOf("<" + adifPart, 0);
                    if (ParameterStart != -1)
                    {
                        // In "<CALL:5>K1ABC", ValueSizeStart points at '5', ValueStart at '>', so
                        // ValueSize is 5 and the value is "K1ABC".
                        int ValueSizeStart = adifLine.IndexOf(":", ParameterStart) + 1;
                        int ValueStart = adifLine.IndexOf(">", ValueSizeStart);
                        // A non-numeric length, or a length running past the line end, throws and
                        // ends in the catch below as an empty string.
                        int ValueSize = Convert.ToInt16(adifLine.Substring(ValueSizeStart, ValueStart - ValueSizeStart));
                        if (ValueSize == 0)
                        {
                            return "";
                        }
                        else
                        {
                            // The value is cut out at its declared length, spaces counted, and
                            // then its spaces are stripped, so it comes back without them.
                            return adifLine.Substring(ValueStart + 1, ValueSize).Replace(" ", string.Empty);
                        }
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
                else
                {
                    return String.Empty;
                }
            }
            catch
            {
                return String.Empty;
            }
        }
        /// <summary>
        /// Passes "" to formatTime when TIME_ON is absent, and maps a null result to "".
        /// </summary>
        string getQSOtime_ON(string adifLine)
        {
            string temp = DT.formatTime(getAdifItem("TIME_ON", adifLine));
            if (temp == null) { temp = ""; }
            return temp;
        }
        string getQSOdate(string adifLine)
        {
            string temp = DT.formatDate(getAdifItem("QSO_DATE", adifLine));
            if (temp == null) { temp = ""; }
            return temp;
        }

        #endregion
    }
}
