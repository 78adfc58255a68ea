/*
 * Listens on a UDP port for datagrams from the decoder program and checks each CQ call decoded
 * from them against the HRD database log and a local ADIF file. DataReceived runs on the socket
 * callback thread. It reads the operating frequency into QRG, takes logged-QSO fields and
 * optionally writes them to the database, then hands the printable text to doCheck. doCheck
 * marshals its work onto the UI thread, where it builds one shared paragraph of worked-band and
 * new-country lines and raises audio or e-mail alerts. A one-second timer acts once a minute: it
 * reopens the socket when datagrams stop and moves "calling station" lines to the
 * not-worked-countries window before clearing the main box. Settings are read through xmlConfig at
 * each use, and window and checkbox state is written back as it changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace WSJT_X_HrdLogLookup
{
    public partial class MainWindow : Window
    {
        #region Variables

        public const string AssemblyFileVersion = WSJT_X_HrdLogLookupVersion.AssemblyInfo.AssemblyFileVersion;
        public static string txtBoxNotWorkedContriesSave = string.Empty;
        /// <summary>
        /// Used only for date and time strings: the QSO logging fields, the not-worked list and the
        /// log-check title suffix.
        /// </summary>
        private dateAndTime DT = new dateAndTime();
        private xmlConfiguration xmlConfig = new xmlConfiguration();
        private lookupInfo lookup = new lookupInfo();
        private logToHRD logToHrd = new logToHRD();
        private adifRoutines adif = new adifRoutines();
        private notWorkedCountryListWin NWCL = new notWorkedCountryListWin();
        private Email eMail = new Email();
        /// <summary>
        /// File name combined with the ALL.TXT.FolderName setting when "calling station" lines are
        /// saved.
        /// </summary>
        private string NWCLfile = "NWCL.TXT";
        /// <summary>
        /// ADIF file name combined with the ALL.TXT.FolderName setting. It is read only when
        /// AddQSOtoHrdLog is "false".
        /// </summary>
        private string adifLogFile = "wsjtx_log.adi";
        /// <summary>
        /// Set by doCheck when a new country, or a country new on this band, is found. The same
        /// call cleans it up when it decides whether to play the audio alert.
        /// </summary>
        private bool newCountryHeard = false;
        /// <summary>
        /// Counts minute marks that passed without a datagram containing "WSJT-X". DataReceived
        /// resets it to 0, and the timer reopens the socket once it exceeds 1.
        /// </summary>
        private int chkForUDPdataCnt = 0;
        private DispatcherTimer checkDataTimer = new DispatcherTimer();
        /// <summary>
        /// True after MyCall has been seen once and the alert has played. This stops repeat alerts
        /// until a QSO is logged or the checkbox is ticked again.
        /// </summary>
        private bool alertOnMyCallDoneOnFirstHeard = false;
        /// <summary>
        /// One paragraph receives every result line. The timer empties the text box each minute,
        /// but the paragraph's own inlines keep growing.
        /// </summary>
        private Paragraph para = new Paragraph();
        private FlowDocument msgFlowDoc = new FlowDocument();
        /// <summary>
        /// Static flag set whenever an audio alert starts. doCheck plays a new-country alert only
        /// while the flag is false.
        /// </summary>
        public static bool AudioAlertOnNewCountryActive = false;
        private MorseConverter cw = new MorseConverter();
        private configure conf = new configure();
        /// <summary>
        /// Second of each minute at which the timer does its housekeeping.
        /// </summary>
        private short clrMainWinSec = 40;
        private UdpClient udpClient;
        /// <summary>
        /// -1 means no datagram has arrived since the socket was (re)opened. 0 means the first one
        /// arrived but no frequency is known yet. A positive value is the frequency that formatFrq
        /// treats as Hz.
        /// </summary>
        private int QRG = -1;
        /// <summary>
        /// Suffix that doCheck sets after each log check. The next status datagram adds it to the
        /// title.
        /// </summary>
        private string logCheckDoneTime = string.Empty;
        private string titleText = "WSJT-X HRD log lookup v" + AssemblyFileVersion + " by ELDADEX";

        #endregion

        public MainWindow()
        {
            // A second copy of the process is ended before any UI or socket is created. This keeps
            // a second instance from competing for the same UDP port.
            string procName = Process.GetCurrentProcess().ProcessName;
            if (Process.GetProcessesByName(procName).Length > 1)
            {
                MessageBox.Show("I am already running...", procName, MessageBoxButton.OK, MessageBoxImage.Hand);
                Process.GetCurrentProcess().Kill();
            }

            InitializeComponent();
            this.logToHrd.hrdPort = 7826;
            // chkConfig and initMainWinPos run before the settings path is assigned a few lines
            // below, so they depend on whatever path xmlConfig already holds.
            this.conf.chkConfig();
            this.initMainWinPos();
            this.Title = this.titleText + " - Waiting for heartbeat message from WSJT-X";
            this.xmlConfig.xmlConfigFile = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\settings.xml";
            // The country list is loaded once here. The path comes from settings, so an unreadable
            // file stops the constructor with an exception.
            this.lookup.xmlcountryListHRD = XDocument.Load(this.xmlConfig.ReadValueFromXML("countryListHRD"));
            // Clears any design-time text from the rich text box and makes it display-only.
            this.txtBoxQSO.SelectAll();
            this.txtBoxQSO.Selection.Text = "";
            this.txtBoxQSO.IsReadOnly = true;
            if (this.xmlConfig.ReadValueFromXML("NWCLvisible") == "true")
                this.NWCL.Show();
            else
                this.NWCL.Hide();

            if (this.xmlConfig.ReadValueFromXML("chkBoxWhenNewCountryChecked") == "true")
                this.chkBoxWhenNewCountry.IsChecked = true;
            else
                this.chkBoxWhenNewCountry.IsChecked = false;

            // The alert-on-my-call checkbox is offered only when MyCall is set. Otherwise it is
            // hidden, unchecked and stored as "false", so the doCheck alert cannot fire without a
            // call to match.
            if (this.xmlConfig.ReadValueFromXML("MyCall") != string.Empty)
            {
                this.chkBoxAlertOnMyCall.Visibility = Visibility.Visible;
                if (this.xmlConfig.ReadValueFromXML("AlertOnMyCall") == "true")
                    this.chkBoxAlertOnMyCall.IsChecked = true;
                else
                    this.chkBoxAlertOnMyCall.IsChecked = false;
            }
            else
            {
                this.chkBoxAlertOnMyCall.Visibility = Visibility.Hidden;
                this.chkBoxAlertOnMyCall.IsChecked = false;
                this.xmlConfig.WriteValueToXML("AlertOnMyCall", "false");
            }
            // The socket is opened last, after the settings, checkboxes and timer are ready.
            // Datagrams handled on the callback thread therefore find the UI fully set up.
            this.chkLogAccess();
            this.setupTimers();
            this.startRxUDP();
            if (this.xmlConfig.ReadValueFromXML("CheckForNewRelease") == "true")
                this.lookup.chkForNewVersion();
         }

        private void startRxUDP()
        {
            IPEndPoint ipToListen = new IPEndPoint(IPAddress.Parse(this.xmlConfig.ReadValueFromXML("IPAdr")), 0);
            try
            {
                // Closing the old client makes its pending callback throw ObjectDisposedException,
                // which DataReceived catches to end the old chain. QRG returns to -1 so the fixed
                // request is sent again on the next datagram.
                if (this.udpClient != null)
                {
                    this.udpClient.Close();
                    QRG = -1;
                }
                // A port already bound by another program, or a UDPPort that is not a number,
                // lands in the catch, which ends the process.
                this.udpClient = new UdpClient(int.Parse(this.xmlConfig.ReadValueFromXML("UDPPort")));
                UdpState udpState = new UdpState(this.udpClient, ipToListen);
                this.udpClient.BeginReceive(new AsyncCallback(this.DataReceived), udpState);
            }
            catch (Exception ex)
            {
                MessageBox.Show("This program is using UDP to communicate with WSJT-X. Another program is already accessing WSJT-X. The error message is:\r\n\n" + ex.Message + "\r\n\nThe program will terminate now!", "UDP error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Returns the index of the first run of three zero bytes at or after startPos, or -1. The
        /// loop stops at Length - 3, so a run ending at the last byte is not found. For example,
        /// the bytes 5,0,0,0,7 searched from 0 give 1.
        /// </summary>
        private int indexOf000(byte[] bArr, int startPos)
        {
            if (startPos < 0) return -1;
            for (int i = startPos; i < bArr.Length - 3; i++)
            {
                if (bArr[i] == 0 && bArr[i + 1] == 0 && bArr[i + 2] == 0)
                    return i;
            }
            return -1;
        }
        private void DataReceived(IAsyncResult ar)
        {
           
            // UdpState carries the client and the allowed endpoint from startRxUDP through each
            // BeginReceive to this callback.
            UdpClient client = ((UdpState)ar.AsyncState).client;
            IPEndPoint allowedEndPoint = ((UdpState)ar.AsyncState).endPoint;
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            if (client.Client != null)
            {
                byte[] receiveMsg;
                try
                {
                    receiveMsg = client.EndReceive(ar, ref remoteEndPoint);
                }
                catch (ObjectDisposedException)
                {
                    // startRxUDP closed this socket for a new one; its callback chain ends here.
                    return;
                }
          
                // A datagram is accepted only from the configured address and port. IPAddress.Any
                // or port 0 in the settings accepts any sender on that part.
                bool addressAllowed = allowedEndPoint.Address.Equals(remoteEndPoint.Address) || allowedEndPoint.Address.Equals(IPAddress.Any);
                bool portAllowed = allowedEndPoint.Port.Equals(remoteEndPoint.Port)|| allowedEndPoint.Port.Equals(0);
                
                if (addressAllowed && portAllowed)
                {
                    // 30 bytes is the minimum needed to read the type byte at index 11 and the
                    // frequency bytes up to index 29.
                    if (receiveMsg.Length >= 30)
                    {
                        if (receiveMsg[11] == 1) // status message
                        {
                            // The four bytes are reversed before BitConverter reads them. A value
                            // sent most-significant byte first is therefore decoded correctly on a
                            // little-endian machine.
                            byte[] frequencyBytes = new byte[] { receiveMsg[29], receiveMsg[28], receiveMsg[27], receiveMsg[26] };

                            QRG = BitConverter.ToInt32(frequencyBytes, 0);
                            Dispatcher.Invoke(new Action(() => {
                                // Title is a UI property, so it is set through Dispatcher.Invoke
                                // from this callback thread.
                                Title = titleText + " - QRG: " + formatFrq(QRG, "", true) + logCheckDoneTime;
                            }));

                        }
                        // This branch reads fixed offsets up to index 47 for loggedCall, so the
                        // message must be at least 48 bytes long.
                        if (receiveMsg[11] == 5 && receiveMsg.Length >= 48) // QSO logged message
                        {
                            int startIdx = 30;
                            int nextStart = 0;
                            string logCall = String.Empty, logGridsquare=String.Empty, logMode=String.Empty, logRstSent=String.Empty, logRstRcvd = String.Empty, 
                                logMsg1=string.Empty, logName = string.Empty, logComment= string.Empty;
                            int counter = 1;
                            string logDateOff = string.Empty, logTimeOff =string.Empty;
                            // Bytes 22..29 and then 30..33 are reversed the same way to get a
                            // 64-bit date value and a 32-bit time value. The time is divided by
                            // 1000 with integer division before conversion.
                            long logJulianDateOff = BitConverter.ToInt64(new byte[] { receiveMsg[29], 
                                    receiveMsg[28], receiveMsg[27], receiveMsg[26], receiveMsg[25], 
                                    receiveMsg[24], receiveMsg[23], receiveMsg[22] }, 0);
                            byte[] timeOffBytes = new byte[] { receiveMsg[33], receiveMsg[32], receiveMsg[31], receiveMsg[30] };
                            logDateOff = DT.ConvertJulianToDateTime(logJulianDateOff);
                            int logTimeOffInt = BitConverter.ToInt32(timeOffBytes, 0);
                            logTimeOff = DT.ConvertJulianTimeToString(logTimeOffInt / 1000);

                            // Walks up to ten string fields. Each is located by a run of three
                            // zero bytes, with the next byte taken as a one-byte length, so a
                            // field longer than 255 bytes is misread. Fields 1, 2 and 4 to 9 are
                            // kept, while fields 3 and 10 are passed over. Zero-length fields and
                            // fields that would run past the buffer are skipped.
                            while (counter < 11)
                            {
                                nextStart = indexOf000(receiveMsg, startIdx);
                                startIdx = nextStart;
                                if (nextStart != -1)
                                {
                                    startIdx = nextStart + 3;
                                    int lOctetsLength = receiveMsg[startIdx];
                                    // This bounds check keeps GetString from reading past the end
                                    // of the datagram.
                                    if (lOctetsLength > 0 && startIdx + 1 + lOctetsLength <= receiveMsg.Length)
                                    {
                                        switch (counter)
                                        {
                                            case 1:
                                                logCall = Encoding.UTF8.GetString(receiveMsg, startIdx + 1, lOctetsLength);
                                                break;
                                            case 2:
                                                logGridsquare = Encoding.UTF8.GetString(receiveMsg, startIdx + 1, lOctetsLength);
                                                break;
                                            case 4:
                                                logMode = Encoding.UTF8.GetString(receiveMsg, startIdx + 1, lOctetsLength);
                                                break;
                                            case 5:
                                                logRstSent = Encoding.UTF8.GetString(receiveMsg, startIdx + 1, lOctetsLength);
                                                break;
                                            case 6:
                                                logRstRcvd = Encoding.UTF8.GetString(receiveMsg, startIdx + 1, lOctetsLength);
                                                break;
                                            case 7:
                                                logMsg1 = Encoding.UTF8.GetString(receiveMsg, startIdx + 1, lOctetsLength);
                                                break;
                                            case 8:
                                                logComment = Encoding.UTF8.GetString(receiveMsg, startIdx + 1, lOctetsLength);
                                                break;
                                            case 9:
                                                logName = Encoding.UTF8.GetString(receiveMsg, startIdx + 1, lOctetsLength);
                                                break;

                                        }
                                    }
                                }
                                // Steps past the length byte so the next search starts inside or
                                // after the current field.
                                startIdx++;
                                counter++;
                            }

                            // The retry loop runs on the socket callback thread. BeginReceive is
                            // re-armed only further down, so no new datagram is read while a retry
                            // dialog is open.
                            if (this.xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == "true")
                            {
                                bool qsoAdded = false;
                                do
                                {
                                    qsoAdded = this.logToHrd.addQSOtoHrdLog(logCall, logTimeOff, logDateOff,
                                        this.xmlConfig.ReadValueFromXML("MyLocator"),
                                        logGridsquare,
                                        logMode,
                                        logRstSent,
                                        logRstRcvd,
                                        this.lookup.getBand(QRG),
                                        QRG.ToString(), this.lookup.getCountryFromCall(logCall),
                                        this.xmlConfig.ReadValueFromXML("MyCall"),
                                        logComment, logName);
                                    if (qsoAdded)
                                    {
                                        Dispatcher.Invoke(new Action(() => {

                                            txtBoxQSO.AppendText("QSO with " + logCall + " logged to HRD logbook");
                                        }));
                                    }
                                    else if (MessageBox.Show("Could not add QSO to HRD Log!\r\n"
                                            + "Please make sure that the HRD log program is started\r\nRetry?",
                                         "Error accessing HRD Log", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                                    {
                                        // Answering No ends the loop by treating the QSO as
                                        // handled, and then warns that it was not stored.
                                        qsoAdded = true;
                                        MessageBox.Show("The QSO with " + logCall + " is NOT added to your HRD Logbook!", "Logging to HRD log fails", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    }
                                } while (!qsoAdded);
                            }

                            // After a logged QSO, the next time MyCall is heard it may raise the
                            // audio alert again.
                            alertOnMyCallDoneOnFirstHeard = false;

                            string loggedCall = string.Empty;
                            // Builds a call from bytes 39..47, keeping only characters between 33
                            // and 127. This name is used in the message shown when database
                            // logging is off.
                            for (int i = 39; i <= 47; i++)
                                if (receiveMsg[i] > 32 && receiveMsg[i] < 128)
                                    loggedCall = loggedCall + Convert.ToChar(receiveMsg[i]);

                            Dispatcher.Invoke(new Action(() => {
                                if (this.xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") != "true")
                                    txtBoxQSO.AppendText("QSO with " + loggedCall + " logged");

                                // If the setting still says the alert is wanted, the checkbox that
                                // doCheck unticked is ticked again.
                                if (this.xmlConfig.ReadValueFromXML("AlertOnMyCall") == "true")
                                {
                                    this.chkBoxAlertOnMyCall.IsChecked = true;
                                    txtBoxQSO.AppendText(" and \"Audio alert on my call\" reactivated");
                                }
                                txtBoxQSO.AppendText("\r");
                            }));
                        }
                    }

                    // Every accepted datagram, status and logged-QSO ones included, is reduced to
                    // its printable ASCII bytes (32..127). Texts longer than 7 characters go to
                    // doCheck, which searches them for CQ patterns.
                    StringBuilder tx = new StringBuilder();
                    foreach (Byte b in receiveMsg)
                        if (b > 31 && b < 128)
                            tx.Append(Convert.ToChar(b));

                    if (tx.Length > 7)
                        doCheck(tx.ToString());

                    // Any datagram whose text contains "WSJT-X" counts as proof of life for the
                    // minute timer.
                    if (tx.ToString().IndexOf("WSJT-X") >= 0)
                        this.chkForUDPdataCnt = 0;
                }
                // The next receive is armed only after this datagram is fully handled, so
                // callbacks on one socket never overlap.
                if (client.Client != null)
                    client.BeginReceive(new AsyncCallback(this.DataReceived), ar.AsyncState);
      
                // Runs once per socket: the first datagram after startRxUDP finds QRG at -1. The
                // fixed request is sent back to that datagram's sender. Connect makes that sender
                // the default destination, so Send needs no endpoint.
                if (this.QRG == -1)
                {
                    this.QRG = 0;
                    Dispatcher.Invoke(new Action(() => {
                        Title = this.titleText + " - Processing WSJT-X Band Activity window, it may take a moment...";
                    }));
                    byte[] sendBytes = new byte[] { 173, 188, 203, 218, 0, 0, 0, 2, 0, 0, 0, 7, 0, 0, 0, 6, 87, 83, 74, 84, 45, 88};
                    client.Connect(remoteEndPoint);
                    client.Send(sendBytes, sendBytes.Length);
                }

            }
        }

        private void initMainWinPos()
        {
            // When the window was saved maximized, the stored coordinates are not applied.
            if (this.xmlConfig.ReadValueFromXML("isMainWinMaximized") == "true")
                this.WindowState = WindowState.Maximized;
            else
            {
                try
                {
                    // Convert.ToInt16 throws on text that is not a number or is outside
                    // -32768..32767. The empty catch then skips the remaining assignments and
                    // keeps the XAML defaults. A top or left beyond the primary screen size is
                    // reset to 10; for example, a top of 5000 on a 1080-pixel screen becomes 10.
                    int tmp = Convert.ToInt16(this.xmlConfig.ReadValueFromXML("mainWinTop"));
                    if (Math.Abs(tmp) > SystemParameters.PrimaryScreenHeight)
                        tmp = 10;
                    this.Top = tmp;
                    tmp = Convert.ToInt16(this.xmlConfig.ReadValueFromXML("mainWinLeft"));
                    if (Math.Abs(tmp) > SystemParameters.PrimaryScreenWidth)
                        tmp = 10;
                    this.Left = tmp;
                    this.Width = Convert.ToInt16(this.xmlConfig.ReadValueFromXML("mainWinWidth"));
                    this.Height = Convert.ToInt16(this.xmlConfig.ReadValueFromXML("mainWinHeight"));
                }
                catch
                {
                }
            }
        }

        private void setupTimers()
        {
            this.checkDataTimer.Tick += new EventHandler(checkDataTimer_Tick);
            // A one-second tick lets the handler check for the exact second it acts on.
            this.checkDataTimer.Interval = new TimeSpan(0, 0, 1);
            this.checkDataTimer.Start();
        }

        private void checkDataTimer_Tick(object sender, EventArgs e)
        {
            var currentSec = DateTime.Now.Second;

            // The timer ticks every second, but this block runs once a minute, at second
            // clrMainWinSec (40). It does nothing until the first datagram has arrived.
            if (QRG != -1 && currentSec == clrMainWinSec)
            {
                // Counts minute marks. If no datagram with "WSJT-X" reset the counter, the second
                // minute mark reaches 2 and reopens the socket. Silence of about one to two
                // minutes therefore triggers a reconnect.
                this.chkForUDPdataCnt++;
                if (this.chkForUDPdataCnt > 1)
                {
                    this.chkForUDPdataCnt = 0;
                    Title = titleText + " - Connection to WSJT-X lost! Reconnecting...";
                    this.startRxUDP();
                }

                // SelectAll is used to read the text box's whole text as a string.
                txtBoxQSO.SelectAll();
                if (txtBoxQSO.Selection.Text != "")
                {
                    using (StringReader reader = new StringReader(txtBoxQSO.Selection.Text))
                    {
                        string textLine = string.Empty;
                        while ((textLine = reader.ReadLine()) != null)
                        {
                            // Picks out the new-country lines that doCheck wrote. IndexOf > 0
                            // works because those lines begin with "The country: ".
                            if (textLine.IndexOf("calling station: ") > 0)
                            {
                                string UTCdateTime = DT.getUTCnow();
                                // Each line is stamped with the current UTC time and the current
                                // frequency before it is added to the not-worked list.
                                this.NWCL.txtBoxNotWorkedContries.AppendText(UTCdateTime + " UTC: " + textLine + " - QRG: " + this.formatFrq(QRG, "", true) + "\r");
                                this.NWCL.txtBoxNotWorkedContries.ScrollToEnd();
                                if (this.chkBoxWhenNewCountry.IsChecked == true)
                                {
                                    // The line is appended to the file only when saving is enabled
                                    // and the folder exists. Otherwise it goes only to the window.
                                    if (this.xmlConfig.ReadValueFromXML("SaveNWCL") == "true"
                                        && Directory.Exists(this.xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")))
                                        File.AppendAllText(common.addBackSlash(this.xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")) + this.NWCLfile,
                                            UTCdateTime + " UTC: " + textLine + " - QRG: " + this.formatFrq(QRG, "", true) + "\r\n");

                                    this.NWCL.Show();
                                    this.NWCL.Activate();
                                }
                            }
                        }
                    }
                    // The main text box is emptied after its lines have been checked, once a
                    // minute.
                    this.txtBoxQSO.SelectAll();
                    this.txtBoxQSO.Selection.Text = "";
                }
            }
        }

        private void chkLogAccess()
        {
            // Runs only when a database source name is configured. The named table is checked to
            // confirm that the source is an HRD log.
            if (this.xmlConfig.ReadValueFromXML("HRDDSN") != string.Empty
                && !this.lookup.doesTableExist("TABLE_HRD_CONTACTS_V01", this.xmlConfig.ReadValueFromXML("HRDDSN"), this.xmlConfig.ReadValueFromXML("HRDDSNUSER"), this.xmlConfig.ReadValueFromXML("HRDDSNPW")))
                MessageBox.Show("Database is not a Hamradio Deluxe log!\nPlease choose another!", "Configuration error!", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Returns true once any ADIF line has a CALL whose country matches and a BAND equal,
        /// ignoring case, to the band of frequency. The file is read anew on every call. It is
        /// consulted only when AddQSOtoHrdLog is exactly "false"; otherwise the result is false.
        /// </summary>
        public bool isCountryWorkedOnThisBandAdifFile(int frequency, string country)
        {
            if (this.xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == "false"
                && File.Exists(common.addBackSlash(this.xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")) + this.adifLogFile))
            {
                // Each line is treated as one record, so a record split across lines is not
                // matched.
                string[] adiflogfile = File.ReadAllLines(common.addBackSlash(this.xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")) + this.adifLogFile);

                foreach (string adifLine in adiflogfile)
                {
                    string AdifWorkedCall = adif.getAdifItem("CALL", adifLine);
                    if (AdifWorkedCall != string.Empty)
                    {
                        string AdifWorkedCountry = this.lookup.getCountryFromCall(AdifWorkedCall);
                        string AdifWorkedBand = this.adif.getAdifItem("BAND", adifLine);
                        if (this.lookup.getBand(frequency) == AdifWorkedBand.ToLower() && country == AdifWorkedCountry)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same file conditions as isCountryWorkedOnThisBandAdifFile, but any band counts. The
        /// first line whose call maps to countryToLookup returns true.
        /// </summary>
        public bool countryWorkedAdifFileLog(string countryToLookup)
        {
            if (this.xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == "false"
                && File.Exists(common.addBackSlash(this.xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")) + this.adifLogFile))
            {
                string[] adiflogfile = File.ReadAllLines(common.addBackSlash(this.xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")) + this.adifLogFile);
                foreach (string adifLine in adiflogfile)
                {
                    string AdifWorkedCall = this.adif.getAdifItem("CALL", adifLine);
                    if (AdifWorkedCall != string.Empty && countryToLookup == this.lookup.getCountryFromCall(AdifWorkedCall))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This returns the same "mode¤band" lines that chkHRD_Log returns, each ended by a line
        /// break, so doCheck can split both results the same way.
        /// </summary>
        private string lookUpCallInLocalAdifLog(string callToLookup)
        {
            // Stays empty when database logging is on or the file is missing. doCheck then depends
            // on the database result alone.
            string LocalAdifLogWorkedCallOnTheseModeAndBand = string.Empty;
            if (this.xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == "false"
                && File.Exists(common.addBackSlash(this.xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")) + this.adifLogFile))
            {
                string[] adiflogfile = File.ReadAllLines(common.addBackSlash(this.xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")) + this.adifLogFile);
                var inLogStrings = new StringBuilder();

                foreach (string adifLine in adiflogfile)
                {
                    // Calls are compared ignoring case. Each matching record adds a line, for
                    // example "FT8¤20m" followed by a line break.
                    if (adif.getAdifItem("CALL", adifLine).ToLower() == callToLookup.ToLower())
                    {
                        inLogStrings.Append(adif.getAdifItem("MODE", adifLine));
                        inLogStrings.Append('¤');
                        inLogStrings.Append(adif.getAdifItem("BAND", adifLine));
                        inLogStrings.Append(Environment.NewLine);
                        LocalAdifLogWorkedCallOnTheseModeAndBand = inLogStrings.ToString();
                    }
                }
            }
            return LocalAdifLogWorkedCallOnTheseModeAndBand;
        }

        private void doCheck(string cqline)
        {
            // Nothing is checked until a status datagram has set a positive frequency. The band
            // and band-worked checks need it.
            if (QRG > 0)
            {
                StringBuilder str = new StringBuilder();

                if (cqline != null || cqline != string.Empty)
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Runs of three and then two spaces are collapsed so the call can be cut
                        // out at the next single space.
                        string cqlineTemp = cqline.Replace("   ", " ");
                        cqlineTemp = cqlineTemp.Replace("  ", " ");

                        if (this.chkBoxAlertOnMyCall.IsChecked == true && this.alertOnMyCallDoneOnFirstHeard == false)
                        {
                            string MyCall = this.xmlConfig.ReadValueFromXML("MyCall");

                            // Only the first hearing of MyCall plays the alert. The checkbox is
                            // unticked so further decodes stay silent until a logged QSO ticks it
                            // again.
                            if (MyCall != string.Empty && cqlineTemp.IndexOf(MyCall) != -1)
                            {
                                this.alertOnMyCallDoneOnFirstHeard = true;
                                this.chkBoxAlertOnMyCall.IsChecked = false;
                                this.txtBoxQSO.AppendText("\"Audio alert on my call\" disabled! Will be reactivated after QSO is logged");
                                this.doAudioAlert("QRV");
                            }
                        }

                        // find out what type of CQ (to avoid problems with "CQ" in locator etc
                        string cqType = string.Empty;
                        if (cqlineTemp.IndexOf("CQ") >= 0)
                        {
                            // IndexOf > 0 requires a character in front of CQ, here "#" or "@",
                            // and a CQ inside a locator does not match these patterns. The DX
                            // forms are tested before plain "#CQ " and "@CQ ". Otherwise "#CQ DX
                            // AA1AA" would match "#CQ " and take "DX" as the call.
                            if (cqlineTemp.IndexOf("#CQ DX ") > 0)
                                cqType = "#CQ DX ";
                            else if (cqlineTemp.IndexOf("@CQ DX ") > 0)
                                cqType = "@CQ DX ";
                            else if (cqlineTemp.IndexOf("#CQDX ") > 0)
                                cqType = "#CQDX ";
                            else if (cqlineTemp.IndexOf("@CQDX ") > 0)
                                cqType = "@CQDX ";
                            else if (cqlineTemp.IndexOf("@CQ ") > 0)
                                cqType = "@CQ ";
                            else if (cqlineTemp.IndexOf("#CQ ") > 0)
                                cqType = "#CQ ";
                        }

                        if (cqType != string.Empty)
                        {
                            // call is located after the CQ itself
                            var idx = cqlineTemp.ToUpper().IndexOf(cqType) + cqType.Length;
                            var spaceIdx = cqlineTemp.IndexOf(' ', idx);
                            if (spaceIdx < 0) spaceIdx = cqlineTemp.Length;
                            string call = cqlineTemp.Substring(idx, spaceIdx - idx).Trim();

                            // Both lookups return "mode¤band" lines. They are joined unless they
                            // are identical text, which also covers both being empty.
                            string LookUpInHrdLog = this.lookup.chkHRD_Log(call);
                            string LookUpInLocalAdifLog = this.lookUpCallInLocalAdifLog(call);
                            if (LookUpInHrdLog != LookUpInLocalAdifLog)
                                LookUpInHrdLog = LookUpInHrdLog + LookUpInLocalAdifLog;

                            string bandList = string.Empty;
                            string countryTxt = string.Empty;
                            string country = string.Empty;
                            bool worked = false;
                            using (StringReader reader = new StringReader(LookUpInHrdLog))
                            {
                                string textLine = string.Empty;
                                while ((textLine = reader.ReadLine()) != null)
                                {
                                    string[] modeAndBand = textLine.Split('¤');
                                    // A band whose text already occurs in bandList is skipped, so
                                    // the first mode seen for a band is the one shown. The check
                                    // is case-sensitive, while entries are stored lowercase.
                                    if (bandList.IndexOf(modeAndBand[1]) == -1)
                                    {

                                        // worked marks whether the call was logged on the band of
                                        // the current frequency. That case is printed in bold.
                                        if (this.lookup.getBand(QRG) == modeAndBand[1].ToLower())
                                            worked = true;

                                        str.Clear();
                                        str.Append(modeAndBand[1].ToLower());
                                        str.Append('(');
                                        str.Append(modeAndBand[0]);
                                        str.Append("), ");
                                        var bL = str.ToString();
                                        if (bandList.IndexOf(bL) == -1)
                                            bandList = bandList + bL;
                                    }
                                }
                            }


                            // A call must contain a digit and must not be digits only. Other text
                            // is reported as an invalid call.
                            if (Regex.IsMatch(call, "\\d") && !Regex.IsMatch(call, "^[0-9]+$"))
                            {
                                country = this.lookup.getCountryFromCall(call);
                                if (bandList != string.Empty)
                                {
                                    if (worked)
                                    {
                                        // The Substring drops the trailing ", " from the last
                                        // entry. For example, "20m(FT8), 40m(FT4), " becomes
                                        // "20m(FT8), 40m(FT4)".
                                        para.Inlines.Add(new Bold(new Run((call.ToUpper() + " worked on: " + bandList.Substring(0, bandList.Length - 2) + "\r"))));
                                        worked = false;
                                    }
                                    else
                                        para.Inlines.Add((call.ToUpper() + " worked on: " + bandList.Substring(0, bandList.Length - 2) + "\r"));
                                }
                                // A country is reported as new only when this call was never
                                // logged and neither the ADIF file nor the database has any
                                // contact from its country.
                                if (bandList == string.Empty && !(this.countryWorkedAdifFileLog(country) || this.lookup.countryWorkedHRDLog(country)))
                                {
                                    countryTxt = "The country: " + country + " (calling station: " + call.ToUpper() + ") is not logged\r";
                                    this.newCountryHeard = true;

                                    if (this.xmlConfig.ReadValueFromXML("eMailAlert") == "true")
                                    {
                                        // The e-mail is sent on a background thread so the UI
                                        // thread is not held by the SMTP exchange. Any result
                                        // other than "1" is shown as an error from that thread.
                                        new Thread(() =>
                                        {
                                            Thread.CurrentThread.IsBackground = true;
                                            // An empty port leaves 0, which SendEmail reports as an error.
                                            int.TryParse(this.xmlConfig.ReadValueFromXML("SMTP-ServerPort"), out int smtpPort);
                                            string sendMailResult = this.eMail.SendEmail(this.xmlConfig.ReadValueFromXML("E-MailRecpAdr"), "WSJT-X decoded a new country, " + country, "The country: " + country + " (calling station: " + call.ToUpper() + ", QRG: " + this.lookup.getBand(QRG) + ") is not logged", this.xmlConfig.ReadValueFromXML("E-MailSenderAdr"), this.xmlConfig.ReadValueFromXML("SMTP-ServerUserName"), this.xmlConfig.ReadValueFromXML("SMTP-ServerPW"), this.xmlConfig.ReadValueFromXML("SMTP-ServerName"), smtpPort);
                                            if (sendMailResult != "1")
                                                MessageBox.Show("Error sending e-mail\r\n" + sendMailResult, "Please verify your configuration", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        }).Start();
                                    }
                                }

                                // The band check runs only when no new-country line was produced.
                                // A country already reported as new is not reported again as new
                                // on this band.
                                if (countryTxt == string.Empty && this.xmlConfig.ReadValueFromXML("chkNewBandCountry") == "true")
                                {
                                    if (!(this.isCountryWorkedOnThisBandAdifFile(QRG, country) || this.lookup.isCountryWorkedOnThisBandHRD(QRG, country)))
                                    {
                                        countryTxt = "The country: " + country + " (calling station: " + call.ToUpper() + ") is not logged on " + this.lookup.getBand(QRG) + "\r";
                                        this.newCountryHeard = true;
                                        if (this.xmlConfig.ReadValueFromXML("eMailAlertActiveBand") == "true")
                                        {
                                            new Thread(() =>
                                            {
                                                Thread.CurrentThread.IsBackground = true;
                                                int.TryParse(this.xmlConfig.ReadValueFromXML("SMTP-ServerPort"), out int smtpPort);
                                                string sendMailResult = this.eMail.SendEmail(this.xmlConfig.ReadValueFromXML("E-MailRecpAdr"),
                                                    "WSJT-X decoded a new country on " + this.lookup.getBand(QRG) + ", " + country,
                                                    countryTxt,
                                                    this.xmlConfig.ReadValueFromXML("E-MailSenderAdr"), this.xmlConfig.ReadValueFromXML("SMTP-ServerUserName"), this.xmlConfig.ReadValueFromXML("SMTP-ServerPW"), this.xmlConfig.ReadValueFromXML("SMTP-ServerName"), smtpPort);
                                                if (sendMailResult != "1")
                                                    MessageBox.Show("Error sending e-mail\r\n" + sendMailResult, "Please verify your configuration", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            }).Start();
                                        }
                                    }
                                }

                                if (countryTxt != string.Empty)
                                    para.Inlines.Add(new Bold(new Run(countryTxt)));
                            }
                            else
                                para.Inlines.Add("The call: " + call + " is not valid!\r");

                            // The paragraph is attached to the document and the document is
                            // assigned to the text box. This makes the new lines visible, and the
                            // box then scrolls to the end.
                            this.msgFlowDoc.Blocks.Add(para);
                            this.txtBoxQSO.Document = this.msgFlowDoc;
                            this.txtBoxQSO.ScrollToEnd();

                            // The flag is cleared before the audio check, so each decode sets it
                            // afresh. The alert is skipped while AudioAlertOnNewCountryActive is
                            // already true.
                            if (this.newCountryHeard)
                            {
                                this.newCountryHeard = false;
                                if (this.xmlConfig.ReadValueFromXML("AudioAlertOnNewCountry") == "true" && !AudioAlertOnNewCountryActive)
                                {
                                    AudioAlertOnNewCountryActive = true;
                                    this.doAudioAlert("QRZ");
                                }
                            }
                            // Characters 11 to 15 of the UTC string become the "Log check done"
                            // suffix. The title shows it on the next status datagram.
                            logCheckDoneTime = " / " + DT.getUTCnow().Substring(11, 5) + " UTC: Log check done";
                        }
                    }));
            }
        }

        private void doAudioAlert(string alert)
        {
            // Sets the shared flag for both alert kinds, so a new-country alert is skipped after
            // any alert has started. Playback runs on a background thread so the UI is not blocked
            // and process exit is not held up.
            AudioAlertOnNewCountryActive = true;
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                this.cw.sendCWtoSpeaker(alert);
            }).Start();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The text box is sized to the window minus 60 pixels of height and 17 of width. Sizes
            // at or below those margins leave it unchanged.
            int tbSize = 60;

            if (e.NewSize.Height > tbSize)
                this.txtBoxQSO.Height = e.NewSize.Height - tbSize;

            if (e.NewSize.Width > 30d)
                this.txtBoxQSO.Width = e.NewSize.Width - 17d;

            // Position and size are saved on every resize, so the last state is on disk even
            // though closing kills the process.
            this.saveMainWinPos();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Killing the process also ends the socket callbacks and the background alert and
            // e-mail threads.
            Process.GetCurrentProcess().Kill();
        }

        private void btnShowNotorkedContriesWin_Click(object sender, RoutedEventArgs e)
        {
            // The window's visibility is toggled and stored, so the constructor restores it at the
            // next start.
            if (this.NWCL.IsVisible)
            {
                this.NWCL.Hide();
                this.xmlConfig.WriteValueToXML("NWCLvisible", "false");
            }
            else
            {
                this.NWCL.Show();
                this.NWCL.Activate();
                this.xmlConfig.WriteValueToXML("NWCLvisible", "true");
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Sure you want to exit the program?", "Program exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Kill follows Shutdown so the process also ends while non-UI threads are still
                // running.
                Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();
            }
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal. After it closes, the MyCall checkbox visibility and the
            // database check are redone to match the new settings.
            configure configWindow = new configure();
            configWindow.ShowDialog();
            configWindow.Activate();
            if (this.xmlConfig.ReadValueFromXML("MyCall") != string.Empty)
                this.chkBoxAlertOnMyCall.Visibility = Visibility.Visible;
            else
                this.chkBoxAlertOnMyCall.Visibility = Visibility.Hidden;

            this.chkLogAccess();
        }

        private void saveMainWinPos()
        {
            // A maximized window stores only the flag, so the last normal-state coordinates stay
            // on disk for the next restore.
            if (this.WindowState == WindowState.Maximized)
                this.xmlConfig.WriteValueToXML("isMainWinMaximized", "true");
            else
            {
                this.xmlConfig.WriteValueToXML("isMainWinMaximized", "false");
                this.xmlConfig.WriteValueToXML("mainWinTop", ((int)this.Top).ToString());
                this.xmlConfig.WriteValueToXML("mainWinLeft", ((int)this.Left).ToString());
                this.xmlConfig.WriteValueToXML("mainWinWidth", ((int)this.Width).ToString());
                this.xmlConfig.WriteValueToXML("mainWinHeight", ((int)this.Height).ToString());
            }
        }

        private void WSJT_X_HRD_log_lookup_LocationChanged(object sender, EventArgs e)
        {
            this.saveMainWinPos();
        }

        private void chkBoxWhenNewCountry_Checked(object sender, RoutedEventArgs e)
        {
            this.xmlConfig.WriteValueToXML("chkBoxWhenNewCountryChecked", "true");
        }

        private void chkBoxWhenNewCountry_Unchecked(object sender, RoutedEventArgs e)
        {
            this.xmlConfig.WriteValueToXML("chkBoxWhenNewCountryChecked", "false");
        }

        private void WSJT_X_HRD_log_lookup_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Answering No sets Cancel and keeps the window open. Answering Yes ends the process.
            if (MessageBox.Show("Sure you want to exit the program?", "Program exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
                Process.GetCurrentProcess().Kill();

            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Inserts the decimal separator six digits from the right and a space three digits from
        /// the right. 14074000 gives "14.074 000 MHz" and 7074000 gives "7.074 000". A value with
        /// fewer than seven digits gets one leading zero, so 474200 gives "0.474 200". An empty
        /// decimalSep uses the current culture's separator. A negative value such as -1 makes
        /// Insert throw, and "--" is returned.
        /// </summary>
        private string formatFrq(int frequency, string decimalSep, bool AddMHz)
        {
            try
            {
                string decSep = decimalSep;
                if (decSep == "")
                    decSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

                string formattedFrq = frequency.ToString();
                if (formattedFrq.Length < 7)
                    formattedFrq = formattedFrq.Insert(0, "0");
                formattedFrq = formattedFrq.Insert(formattedFrq.Length - 6, decSep);
                formattedFrq = formattedFrq.Insert(formattedFrq.Length - 3, " ");

                if (AddMHz)
                    return formattedFrq + " MHz";
                else
                    return formattedFrq;
            }
            catch
            {
                return "--";
            }
        }

        private void chkBoxAlertOnMyCall_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkBoxAlertOnMyCall_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void chkBoxAlertOnMyCall_Click(object sender, RoutedEventArgs e)
        {
            // Ticking the box again clears the "already alerted" flag, so the next decode
            // containing MyCall alerts again.
            if ((bool)this.chkBoxAlertOnMyCall.IsChecked)
            {
                this.alertOnMyCallDoneOnFirstHeard = false;
                this.xmlConfig.WriteValueToXML("AlertOnMyCall", "true");
            }
            else
                this.xmlConfig.WriteValueToXML("AlertOnMyCall", "false");
        }

        }
}
