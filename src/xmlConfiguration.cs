/*
 * Reads and writes named child elements of a root settings element in one XML file, using XPath
 * paths of the form /settings/name. The file path lives in a static field, so xmlConfigFile must
 * be set before any other call, and every instance then uses that same file. Errors never escape:
 * failed reads give false or an empty string, and a failed write gives false.
 */
using System.Linq;
using System.Xml.XPath;
using System.Xml;
using System.Xml.Linq;

namespace WSJT_X_HrdLogLookup
{
    public class xmlConfiguration
    {
        /// <summary>
        /// Static, so a path set through one instance is seen by all instances.
        /// </summary>
        private static string _xmlConfigFile;

        public string xmlConfigFile
        {
            get { return _xmlConfigFile; }
            set { _xmlConfigFile = value; }
        } //xmlConfigFile

        public bool xmlConfigSettingsTagExists()
        {
            try
            {
                // XDocument.Element only checks the root, so this is true only when the root
                // element itself is named settings. A missing or malformed file lands in the catch
                // and gives false.
                if (XDocument.Load(_xmlConfigFile).Element("settings") == null)
                    return false;
                else
                    return true;
            }
            catch
            {
                return false;
            } //catch
        } //xmlConfigSettingsTagExists

        public string ReadValueFromXML(string pstrValueToRead)
        {
            try
            {
                XmlReaderSettings mySettings = new XmlReaderSettings();
                // With no resolver, external DTDs and entities are not fetched while reading.
                mySettings.XmlResolver = null;

                XPathDocument myXDoc;
                using (XmlReader myReader = XmlReader.Create(_xmlConfigFile, mySettings))
                {
                    myXDoc = new XPathDocument(myReader);
                }
                XPathNavigator myXDocNav = myXDoc.CreateNavigator();

                // The argument is inserted into the XPath text as is: "theme" selects
                // /settings/theme. An invalid expression throws and ends up as an empty result.
                XPathExpression settingExpr = myXDocNav.Compile("/settings/" + pstrValueToRead);
                XPathNodeIterator settingIterator = myXDocNav.Select(settingExpr);

                while (settingIterator.MoveNext())
                {
                    // Only the first match is returned. Value is the combined text of the node and
                    // all its descendants.
                    return settingIterator.Current.Value;
                }

                // A missing element and an element with empty text give the same result.
                return string.Empty;
            } //try
            catch
            {
                return string.Empty;
            } //catch
        } //ReadValueFromXML

        public bool WriteValueToXML(string pstrValueToRead, string pstrValueToWrite)
        {
            try
            {
                string strFilePath;

                strFilePath = _xmlConfigFile;

                XmlTextReader objXMLReader = new XmlTextReader(strFilePath);
                objXMLReader.XmlResolver = null;
                XmlDocument objXMLDoc = new XmlDocument();
                objXMLDoc.XmlResolver = null;
                try
                {
                    objXMLDoc.Load(objXMLReader);
                }
                finally
                {
                    // The reader is closed before Save so the same file can be overwritten, and
                    // also when a malformed file makes Load throw.
                    objXMLReader.Close();
                }

                XmlNode nodeActualValue = objXMLDoc.DocumentElement.SelectSingleNode("/settings/" + pstrValueToRead);

                // Node does not exist   
                if (nodeActualValue == null)
                {
                    // Create Element node from xml string
                    XmlTextReader readerTemp = new XmlTextReader(new System.IO.StringReader("<" + pstrValueToRead + "></" + pstrValueToRead + ">"));
                    XmlNode elementTemp = objXMLDoc.ReadNode(readerTemp);

                    // Add Child node
                    objXMLDoc.DocumentElement.AppendChild(elementTemp);

                    // Set node value
                    elementTemp.InnerText = pstrValueToWrite;
                    nodeActualValue = elementTemp;
                }
                else
                {
                    nodeActualValue.InnerText = pstrValueToWrite;
                }

                // Save XML document
                objXMLDoc.Save(strFilePath);

                return true;
            } //try
            catch
            {
                return false;
            } //catch
        } //WriteValueToXML
    } //class xmlConfiguration
}
