/*
 * Checks that xmlConfiguration reads and writes single settings in an XML file. Each test works on
 * its own temporary file, written in the constructor and deleted in Dispose.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace WSJT_X_HrdLogLookup.Tests
{
    public class XmlConfigurationTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the files apart, since xUnit creates a fresh class
        /// instance for each test.
        /// </summary>
        private readonly string settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "-settings.xml");
        private readonly xmlConfiguration xmlConfig = new xmlConfiguration();

        public XmlConfigurationTests()
        {
            File.WriteAllText(settingsFile, "<settings><HRDDSN>HRDLOG</HRDDSN><UDPPort>2237</UDPPort></settings>");
            xmlConfig.xmlConfigFile = settingsFile;
        }

        public void Dispose()
        {
            File.Delete(settingsFile);
        }

        [Fact]
        public void SettingsAreReadWrittenAndCreated()
        {
            Assert.Equal("HRDLOG", xmlConfig.ReadValueFromXML("HRDDSN"));

            // Writing an existing key replaces its value, and writing a new key adds an element;
            // both return true. The file is reloaded below to confirm that the changes reached
            // disk and that other keys were kept.
            Assert.True(xmlConfig.WriteValueToXML("UDPPort", "2238"));
            Assert.True(xmlConfig.WriteValueToXML("MyCall", "OZ1ABC"));

            Assert.Equal("2238", xmlConfig.ReadValueFromXML("UDPPort"));
            Assert.Equal("OZ1ABC", xmlConfig.ReadValueFromXML("MyCall"));
            XElement settings = XDocument.Load(settingsFile).Root;
            Assert.Equal("OZ1ABC", (string)settings.Element("MyCall"));
            Assert.Equal("HRDLOG", (string)settings.Element("HRDDSN"));
        }

        [Fact]
        public void MissingKeyOrFileGivesEmptyText()
        {
            Assert.Equal("", xmlConfig.ReadValueFromXML("SMTP-ServerName"));

            // A missing file gives empty text, just as a missing key does.
            xmlConfig.xmlConfigFile = settingsFile + ".missing";
            Assert.Equal("", xmlConfig.ReadValueFromXML("HRDDSN"));
        }
    }
}
