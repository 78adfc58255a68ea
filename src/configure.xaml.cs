/*
 * A settings window that loads stored settings from settings.xml, beside the entry assembly, into
 * its controls, and writes them all back on save. Each change handler compares its control with
 * the value xmlConfig returns for the same key and sets configChanged when they differ, so closing
 * can ask whether to save. Saving writes every control, clears configChanged and runs chkConfig.
 * chkConfig checks the key settings and sets configOk. When the instance running it is not the
 * active window, each failed check opens a new configure dialog modally and tests again after it
 * closes; otherwise it shows one error and clears configOk. The window's position and size are
 * written back on every move and resize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using WSJT_X_HrdLogLookup;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Timers;
using System.Windows.Interop;
using System.Reflection;
using System.Windows.Forms;


namespace WSJT_X_HrdLogLookup
{
    /// <summary>
    /// Interaction logic for configure.xaml
    /// </summary>
    public partial class configure : Window
    {
        /// <summary>
        /// Every handler in this class reads its key through xmlConfig at the moment it runs, so a
        /// change counts as one only if it differs from what the store holds at that time.
        /// </summary>
        xmlConfiguration xmlConfig = new xmlConfiguration();
		lookupInfo lookup = new lookupInfo();
        logToHRD logToHrd = new logToHRD();
		Email email = new Email();
        /// <summary>
        /// DSNSelected stays empty until the combo box raises SelectionChanged. saveConfiguration
        /// writes HRDDSN only when DSNSelected is not empty, so an untouched combo box keeps the
        /// stored log.
        /// </summary>
        string DSNSelected = string.Empty;
		/// <summary>
		/// Set by the change handlers and the browse buttons. It is cleared by saveConfiguration,
		/// by btnSaveAndClose and by a No answer; Window_Closing prompts only while it is true.
		/// </summary>
		bool configChanged = false;
		/// <summary>
		/// chkConfig sets this to true first, and a failed check on the active window sets it to
		/// false. exitHandlingWithCancel closes after Yes only if it is still true.
		/// </summary>
		bool configOk = false;
		string HRDdefaultCountryDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\HRDLLC\\HRD Logbook";
        /// <summary>
        /// Smaller stored heights and widths are raised to these values. Larger ones are used as
        /// stored.
        /// </summary>
        int winMinimumHeight = 686;
        int winMinimumWidth = 656;

		public configure()
        {
            InitializeComponent();

            // Set here before the test button calls chkHrdLogVersion on the same logToHrd
            // instance.
            logToHrd.hrdPort = 7826;

            lblCountryFile.ToolTip = "Double click here to insert the URL";
			// The ALL.TXT box can only be filled by Browse or by the default folder found below.
			// The country file box stays editable so a URL can be typed in.
			txtBoxALL_TXT.IsReadOnly = true;
			txtBoxHrdCountryFile.IsReadOnly = false;

			// CharacterCasing affects typed characters only. Stored MyCall and MyLocator values
			// loaded below are shown exactly as stored.
			txtBoxMyCall.CharacterCasing=System.Windows.Controls.CharacterCasing.Upper;
			txtBoxMyLocator.CharacterCasing=System.Windows.Controls.CharacterCasing.Upper;

			// The path must be set before any ReadValueFromXML or WriteValueToXML call, because
			// every call below and in chkConfig uses it.
			xmlConfig.xmlConfigFile = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\settings.xml";

			#region config screen size

			//Get last top, left, height and width
			try
			{
				// A value Convert.ToInt16 cannot parse, such as non-digits or a number outside
				// -32768..32767, throws. The catch then skips this and every later assignment in
				// the block, so the window keeps its default bounds. Math.Abs also resets large
				// negative values: a top of -2000 on a 1080-pixel-high primary screen becomes 10.
				int value = Convert.ToInt16(xmlConfig.ReadValueFromXML("configWinTop"));
				if (Math.Abs(value) > SystemParameters.PrimaryScreenHeight)
					value = 10; // if the form will be outside screen then reset to top left cornet
				Top = value;
				value = Convert.ToInt16(xmlConfig.ReadValueFromXML("configWinLeft"));
				if (Math.Abs(value) > SystemParameters.PrimaryScreenWidth)
					value = 10; // if the form will be outside screen then reset to top left cornet
				Left = value;
				value = Convert.ToInt16(xmlConfig.ReadValueFromXML("configWinHeight"));
				// Height and width get only a lower bound. A stored 300 becomes 686, while 2000 is
				// kept.
				if (value < winMinimumHeight)
					value = winMinimumHeight; // if the form will be "out of touch" - use minum height 
				Height = value;
				value = Convert.ToInt16(xmlConfig.ReadValueFromXML("configWinWidth"));
				if (value < winMinimumWidth)
                    value = winMinimumWidth; // if the form will be "out of touch" - use minum widt
                Width = value;
			}
			catch
			{
				// do nothing
			}

			#endregion

			//if the path to ALL.txt is not in localconfiguration we try to find it in local application data
			if (xmlConfig.ReadValueFromXML("ALL.TXT.FolderName") != string.Empty)
			{
				txtBoxALL_TXT.Text = xmlConfig.ReadValueFromXML("ALL.TXT.FolderName");
			}
			else
			{
				// Fallback is the WSJT-X folder under LocalApplicationData. If it exists it is
				// shown and marked as a change, so closing will offer to save it. If not, the box
				// stays empty.
				string newPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\WSJT-X";
				if (Directory.Exists(newPath))
				{
					txtBoxALL_TXT.Text = newPath;
					configChanged = true; // just to let the user know that his/her configuration have been changed
				}
			}

			if (xmlConfig.ReadValueFromXML("countryListHRD") != string.Empty)
			{
				txtBoxHrdCountryFile.Text = xmlConfig.ReadValueFromXML("countryListHRD");
			}

			// The username and password are loaded only when a DSN is stored and the stored
			// username is not empty.
			if (xmlConfig.ReadValueFromXML("HRDDSN") != string.Empty)
			{
				lblActiveLogName.Content = xmlConfig.ReadValueFromXML("HRDDSN");
				if (xmlConfig.ReadValueFromXML("HRDDSNUSER") != string.Empty)
				{
					txtBoxUsername.Text = xmlConfig.ReadValueFromXML("HRDDSNUSER");
					txtBoxPassword.Text = xmlConfig.ReadValueFromXML("HRDDSNPW");
				}
			}

			//invoke method for filling combobox with avail HRD DSN from ODBC
			fillComboBoxChooseHRD_DSN();

			if (xmlConfig.ReadValueFromXML("MyCall")!=string.Empty)
			{
				txtBoxMyCall.Text = xmlConfig.ReadValueFromXML("MyCall");
			}

			if (xmlConfig.ReadValueFromXML("MyLocator") != string.Empty)
			{
				txtBoxMyLocator.Text = xmlConfig.ReadValueFromXML("MyLocator");
			}

			// Each check box is checked only for the exact string "true". Any other stored value,
			// including an empty one, leaves it unchecked.
			if (xmlConfig.ReadValueFromXML("CheckForNewRelease") == "true")
			{
				chkBoxCheckForNewRelease.IsChecked = true;
			}
			else
			{
				chkBoxCheckForNewRelease.IsChecked = false;
			}

			if (xmlConfig.ReadValueFromXML("chkNewBandCountry") == "true")
			{
				chkBoxNewBandCountry.IsChecked = true;
			}
			else
			{
				chkBoxNewBandCountry.IsChecked = false;
			}

			if (xmlConfig.ReadValueFromXML("SaveNWCL") == "true")
			{
				chkBoxSaveNWCL.IsChecked = true;
			}
			else
			{
				chkBoxSaveNWCL.IsChecked = false;
			}

			if (xmlConfig.ReadValueFromXML("AudioAlertOnNewCountry") == "true")
			{
				chkBoxAudioAlertOnNewCountry.IsChecked = true;
			}
			else
			{
				chkBoxAudioAlertOnNewCountry.IsChecked = false;
			}

			if (xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == "true")
			{
				// Adding QSOs is shown as enabled only if MyCall and MyLocator are both stored as
				// well. This is the same rule the MyCall and MyLocator TextChanged handlers
				// enforce.
				if (xmlConfig.ReadValueFromXML("MyCall") == "" || xmlConfig.ReadValueFromXML("MyLocator") == "")
					chkBoxAddQSOtoHrdLog.IsChecked = false;
				else
					chkBoxAddQSOtoHrdLog.IsChecked = true;
			}
			else
			{
				chkBoxAddQSOtoHrdLog.IsChecked = false;
			}
			
			if (xmlConfig.ReadValueFromXML("IPAdr") != string.Empty)
			{
				txtBoxIPAdr.Text = xmlConfig.ReadValueFromXML("IPAdr");
			}
			else
			{
                // These defaults appear in the boxes but reach the XML file only when the
                // configuration is saved.
                txtBoxIPAdr.Text = "127.0.0.1";
			}
			if (xmlConfig.ReadValueFromXML("UDPPort") != string.Empty)
			{
				txtBoxPort.Text = xmlConfig.ReadValueFromXML("UDPPort");
			}
			else
			{
                txtBoxPort.Text = "2237";
			}

			// The SMTP and e-mail fields keep whatever the XAML gives them when no value is
			// stored.
			if (xmlConfig.ReadValueFromXML("SMTP-ServerName") != string.Empty)
			{
				txtBox_SMTP_Srv.Text = xmlConfig.ReadValueFromXML("SMTP-ServerName");
			}

			if (xmlConfig.ReadValueFromXML("SMTP-ServerPort") != string.Empty)
			{
				txtBox_SMTP_Port.Text = xmlConfig.ReadValueFromXML("SMTP-ServerPort");
			}

			if (xmlConfig.ReadValueFromXML("SMTP-ServerUserName") != string.Empty)
			{
				txtBox_SMTP_UserName.Text = xmlConfig.ReadValueFromXML("SMTP-ServerUserName");
			}

			if (xmlConfig.ReadValueFromXML("SMTP-ServerPW") != string.Empty)
			{
				txtBox_SMTP_PW.Text = xmlConfig.ReadValueFromXML("SMTP-ServerPW");
			}

			if (xmlConfig.ReadValueFromXML("E-MailSenderAdr") != string.Empty)
			{
				txtBox_Sender_email.Text = xmlConfig.ReadValueFromXML("E-MailSenderAdr");
			}

			if (xmlConfig.ReadValueFromXML("E-MailRecpAdr") != string.Empty)
			{
				txtBox_Recp_email.Text = xmlConfig.ReadValueFromXML("E-MailRecpAdr");
			}

			if (xmlConfig.ReadValueFromXML("eMailAlert") == "true")
			{
				chkEnableMail.IsChecked = true;
			}
			else
			{
				chkEnableMail.IsChecked = false;
			}

			if (xmlConfig.ReadValueFromXML("eMailAlertActiveBand") == "true")
			{
				chkEnableMailActiveBand.IsChecked = true;
			}
			else
			{
				chkEnableMailActiveBand.IsChecked = false;
			}

		}

		#region config screen size

		/// <summary>
		/// Bounds are stored only in the Normal state, so maximized or minimized sizes never
		/// overwrite the last normal bounds. Fractional positions are truncated by the int cast.
		/// Write errors are swallowed.
		/// </summary>
		private void saveConfigWinPos()
		{
			try
			{
				if (this.WindowState == System.Windows.WindowState.Normal)
				{
					xmlConfig.WriteValueToXML("configWinTop", ((int)this.Top).ToString());
					xmlConfig.WriteValueToXML("configWinLeft", ((int)this.Left).ToString());
					xmlConfig.WriteValueToXML("configWinWidth", ((int)this.Width).ToString());
					xmlConfig.WriteValueToXML("configWinHeight", ((int)this.Height).ToString());
				}
			}
			catch
			{
				// do nothing
			}
        }
        #endregion

        private void btnBrowseALL_TXT_Click(object sender, RoutedEventArgs e)
		{
			// The box changes only on OK. Setting Text also raises txtBoxALL_TXT_TextChanged,
			// which compares it with the stored folder.
			System.Windows.Forms.FolderBrowserDialog folderBrowserALL_TXT = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowserALL_TXT.ShowNewFolderButton = true;
			if (folderBrowserALL_TXT.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				txtBoxALL_TXT.Text = folderBrowserALL_TXT.SelectedPath;
				configChanged = true; // just to let the user know that his/her configuration have been changed
			}
		}

		private void btnBrowseHrdCountryFile_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog fileBrowserCountry = new System.Windows.Forms.OpenFileDialog();
			// The HRD Logbook folder under ApplicationData is offered as the start folder only
			// when it exists. Otherwise the dialog's own default is used.
			if (Directory.Exists(HRDdefaultCountryDir))
				fileBrowserCountry.InitialDirectory = HRDdefaultCountryDir;
			if (fileBrowserCountry.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				txtBoxHrdCountryFile.Text = fileBrowserCountry.FileName;
				configChanged = true; // just to let the user know that his/her configuration have been changed
			}
		}

		/// <summary>
		/// Asks whether to save the pending edits. Returns true only for Cancel, which tells
		/// Window_Closing to keep the window open. No clears configChanged before Close so that
		/// Window_Closing does not ask a second time. Yes closes only if chkConfig left configOk
		/// set, that is when the saved configuration passed every check.
		/// </summary>
		bool exitHandlingWithCancel()
		{
			try
			{
				MessageBoxResult msgboxExit = System.Windows.MessageBox.Show("Do You want to save changes?", "Configuration not saved!", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
				if (msgboxExit == MessageBoxResult.No)
				{
					configChanged = false;
					this.Close();
				}
				if (msgboxExit == MessageBoxResult.Yes)
				{
					saveConfiguration();
					if (configOk)
					{
						this.Close();
					}
				}
				if (msgboxExit == MessageBoxResult.Cancel)
				{
					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}
		
        /// <summary>
        /// The return value is ignored here. On Cancel nothing closes the window, and on Yes or No
        /// exitHandlingWithCancel calls Close itself.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			if (configChanged)
			{
				exitHandlingWithCancel();
			}
			else
			{
				this.Close();
			}
		}

		/// <summary>
		/// Flags are written as the strings "true" and "false", matching the exact comparisons in
		/// the constructor and handlers. configChanged is cleared before chkConfig, which then sets
		/// configOk and may show error messages for the values just written.
		/// </summary>
		void saveConfiguration()
		{
			xmlConfig.WriteValueToXML("ALL.TXT.FolderName", txtBoxALL_TXT.Text);
			xmlConfig.WriteValueToXML("countryListHRD", txtBoxHrdCountryFile.Text);
			if (DSNSelected != string.Empty)
			{
				xmlConfig.WriteValueToXML("HRDDSN", DSNSelected);
			}
			xmlConfig.WriteValueToXML("HRDDSNUSER", txtBoxUsername.Text);
			xmlConfig.WriteValueToXML("HRDDSNPW", txtBoxPassword.Text);
			xmlConfig.WriteValueToXML("MyCall",txtBoxMyCall.Text);
			xmlConfig.WriteValueToXML("MyLocator",txtBoxMyLocator.Text);
			if (chkBoxSaveNWCL.IsChecked == true)
			{
				xmlConfig.WriteValueToXML("SaveNWCL", "true");
			}
			else
			{
				xmlConfig.WriteValueToXML("SaveNWCL","false");
			}
			if (chkBoxAudioAlertOnNewCountry.IsChecked == true)
			{
				xmlConfig.WriteValueToXML("AudioAlertOnNewCountry", "true");
			}
			else
			{
				xmlConfig.WriteValueToXML("AudioAlertOnNewCountry", "false");
			}
			// IP and port are trimmed so that IPAddress.TryParse and int.Parse in chkConfig get
			// the bare value. The other text fields are stored as typed.
			xmlConfig.WriteValueToXML("IPAdr",txtBoxIPAdr.Text.Trim());
			xmlConfig.WriteValueToXML("UDPPort",txtBoxPort.Text.Trim());
			if (chkBoxCheckForNewRelease.IsChecked == true)
			{
				xmlConfig.WriteValueToXML("CheckForNewRelease","true");
			}
			else
			{
				xmlConfig.WriteValueToXML("CheckForNewRelease","false");
			}
			if (chkBoxNewBandCountry.IsChecked == true)
			{
				xmlConfig.WriteValueToXML("chkNewBandCountry","true");
			}
			else
			{
				xmlConfig.WriteValueToXML("chkNewBandCountry","false");
			}
			if (chkBoxAddQSOtoHrdLog.IsChecked == true)
			{
				xmlConfig.WriteValueToXML("AddQSOtoHrdLog","true");
			}
			else
			{
				xmlConfig.WriteValueToXML("AddQSOtoHrdLog","false");
			}
			xmlConfig.WriteValueToXML("SMTP-ServerName", txtBox_SMTP_Srv.Text);
			xmlConfig.WriteValueToXML("SMTP-ServerPort", txtBox_SMTP_Port.Text);
			xmlConfig.WriteValueToXML("SMTP-ServerUserName", txtBox_SMTP_UserName.Text);
			xmlConfig.WriteValueToXML("SMTP-ServerPW", txtBox_SMTP_PW.Text);
			xmlConfig.WriteValueToXML("E-MailSenderAdr", txtBox_Sender_email.Text);
			xmlConfig.WriteValueToXML("E-MailRecpAdr", txtBox_Recp_email.Text);
			if (chkEnableMail.IsChecked == true)
			{
				xmlConfig.WriteValueToXML("eMailAlert", "true");
			}
			else
			{
				xmlConfig.WriteValueToXML("eMailAlert", "false");
			}
			if (chkEnableMailActiveBand.IsChecked == true)
			{
				xmlConfig.WriteValueToXML("eMailAlertActiveBand", "true");
			}
			else
			{
				xmlConfig.WriteValueToXML("eMailAlertActiveBand", "false");
			}
			configChanged = false;
			chkConfig();
		}

        private void btnSaveAndClose_Click(object sender, RoutedEventArgs e)
		{
			// The window closes whatever chkConfig finds. Clearing configChanged here means
			// Window_Closing does not prompt a second time.
			configChanged = false;
			saveConfiguration();
			this.Close();
		}

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A Cancel answer cancels the close and keeps the edits on screen. Yes and No leave
            // e.Cancel unset.
            if (configChanged)
            {
                if (exitHandlingWithCancel() == true)
                { // exit handling with cancel
                    e.Cancel = true;
                }
            }
        }

        private void wpfConfigureMain_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This fires repeatedly while the window is resized, and each call writes the four
            // bounds again.
            saveConfigWinPos();
        }

        private void wpfConfigureMain_LocationChanged(object sender, EventArgs e)
        {
            saveConfigWinPos();
        }

		private void btnExitProgram_Click(object sender, RoutedEventArgs e)
		{
			if (System.Windows.MessageBox.Show("Sure you want to exit the program?", "Program exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Shutdown is requested and the current process is then killed.
				System.Windows.Application.Current.Shutdown();
				System.Diagnostics.Process.GetCurrentProcess().Kill();
			}
		}

		/// <summary>
		/// listAllDSN returns a SortedList whose keys are the DSN names, so they are added in
		/// sorted key order. If the stored HRDDSN is among them it becomes the selection. The
		/// SelectionChanged handler then gets a name equal to the stored one and marks no change. A
		/// stored name missing from the list leaves nothing selected.
		/// </summary>
		private void fillComboBoxChooseHRD_DSN()
		{
			System.Collections.SortedList odbcList = new System.Collections.SortedList();
			//get all (User and System) ODBC DSN's
			odbcList = lookup.listAllDSN();
			//add each DSN to combo box
			foreach (string name in odbcList.Keys)
			{
				comboBoxChooseHRD_DSN.Items.Add(name);
			}
			//select active HRD log
			if (xmlConfig.ReadValueFromXML("HRDDSN") != string.Empty)
			{
				comboBoxChooseHRD_DSN.SelectedItem = xmlConfig.ReadValueFromXML("HRDDSN");
			}

		}

		private void comboBoxChooseHRD_DSN_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			DSNSelected = comboBoxChooseHRD_DSN.SelectedValue.ToString();
			// Picking a different log marks a change. Picking the stored one again does not clear
			// an earlier change.
			if (DSNSelected != xmlConfig.ReadValueFromXML("HRDDSN"))
			{
				configChanged = true;
			}
		}

		private void txtBoxUsername_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtBoxUsername.Text != xmlConfig.ReadValueFromXML("HRDDSNUSER"))
			{
				configChanged = true; // just to let the user know that his/her configuration have been changed
			}
		}

		private void txtBoxPassword_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtBoxPassword.Text != xmlConfig.ReadValueFromXML("HRDDSNPW"))
			{
				configChanged = true; // just to let the user know that his/her configuration have been changed
			}
		}

		private void txtBoxALL_TXT_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtBoxALL_TXT.Text != xmlConfig.ReadValueFromXML("ALL.TXT.FolderName"))
			{
				configChanged = true; // text box is read only. So the only way of updating text box is by pressing the Browse button and thus selecting a new folder
			}
		}

		private void txtBoxHrdCountryFile_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtBoxHrdCountryFile.Text != xmlConfig.ReadValueFromXML("countryListHRD"))
			{
				configChanged = true;
			}
		}

		private void lblCountryFile2_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The fixed URL is written into the box. chkConfig accepts any country-list value that
			// common.isLocalPath does not treat as local without checking that it exists.
			txtBoxHrdCountryFile.Text = "http://www.hrdsoftwarellc.com/hrdxmlcountries/LogbookCountryDataEx.xml";
			if (txtBoxHrdCountryFile.Text != xmlConfig.ReadValueFromXML("countryListHRD"))
			{
				configChanged = true;
			}
		}

		/// <summary>
		/// Each Checked/Unchecked pair marks a change when the new state differs from the stored
		/// flag, or when no flag is stored at all.
		/// </summary>
		private void chkBoxSaveNWCL_Checked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("SaveNWCL") == "false" || xmlConfig.ReadValueFromXML("SaveNWCL") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void chkBoxSaveNWCL_Unchecked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("SaveNWCL") == "true" || xmlConfig.ReadValueFromXML("SaveNWCL") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void chkBoxAudioAlertOnNewCountry_Checked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("AudioAlertOnNewCountry") == "false" || xmlConfig.ReadValueFromXML("AudioAlertOnNewCountry") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void chkBoxAudioAlertOnNewCountry_Unchecked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("AudioAlertOnNewCountry") == "true" || xmlConfig.ReadValueFromXML("AudioAlertOnNewCountry") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void txtBoxIPAdr_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtBoxIPAdr.Text != xmlConfig.ReadValueFromXML("IPAdr"))
			{
				configChanged = true;
			}
		}

		private void txtBoxPort_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtBoxPort.Text != xmlConfig.ReadValueFromXML("UDPPort"))
			{
				configChanged = true;
			}
		}

		/// <summary>
		/// Checks crusial conifiguration
		/// </summary>
		public void chkConfig()
		{
			bool chkPortOk = false;
			bool chkIPOk = false;
			configOk = true;
			//check for xml config file
			if (!File.Exists(xmlConfig.xmlConfigFile) || (!xmlConfig.xmlConfigSettingsTagExists()))
			{
				// File.CreateText creates the file or overwrites it, so a file lacking the
				// settings tag is replaced by an empty settings element. The welcome dialog opens
				// only when this instance is not the active window.
				System.Windows.MessageBox.Show("It seems like it's the first time you run this program. Some configuration needs to be taken care of.\r\nYou will be send to the configuration page", "Welcome to WSJT-X HRD log lookup", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
				using (StreamWriter xmlConfigFile = File.CreateText(xmlConfig.xmlConfigFile))
				{
					xmlConfigFile.WriteLine(@"<settings>");
					xmlConfigFile.WriteLine(@"</settings>");
				}
				if (!this.IsActive)
				{
					configure configForm = new configure();
					configForm.ShowDialog();
					configForm.Activate();
				}
			}
			// The loop reads the settings again on each pass. When this instance is not active, it
			// ends only once SaveNWCL is off or the ALL.TXT.FolderName folder exists, with each
			// pass opening another modal dialog. On the active window it reports once and breaks.
			while (xmlConfig.ReadValueFromXML("SaveNWCL") == "true" && Directory.Exists(xmlConfig.ReadValueFromXML("ALL.TXT.FolderName")) == false)
			{
				if (!this.IsActive)
				{
					System.Windows.MessageBox.Show("Configuration incomplete, path to \"NWCL.TXT\" file incorrect or missing!\r\nYou will be send to the configuration page", "Configuration needs attention", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					configure configForm = new configure();
					configForm.ShowDialog();
					configForm.Activate();
				}
				else
				{
					System.Windows.MessageBox.Show("Configuration incomplete, path to \"NWCL.TXT\" file incorrect or missing!", "Configuration error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					configOk = false;
					break;
				}
			}
			// This runs once unless a dialog was opened, in which case continue tests the saved
			// value again. An empty value fails. A non-empty value that is not an existing file
			// fails only when common.isLocalPath returns true.
			while (true)
			{
				if (xmlConfig.ReadValueFromXML("countryListHRD") == string.Empty)
				{
					if (!this.IsActive)
					{
						System.Windows.MessageBox.Show("Configuration incomplete, path or URL to HRD CountryFile is missing or incorrect!\r\nYou will be send to the configuration page", "Configuration needs attention", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
						configure configForm = new configure();
						configForm.ShowDialog();
						configForm.Activate();
						continue;
					}
					else
					{
						System.Windows.MessageBox.Show("Configuration incomplete, path or URL to HRD CountryFile is missing or incorrect!", "Configuration error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
						configOk = false;
					}
				}
				else
				{
					bool localCtyOk = File.Exists(xmlConfig.ReadValueFromXML("countryListHRD"));
					if (!localCtyOk)
					{
						if (common.isLocalPath(xmlConfig.ReadValueFromXML("countryListHRD")))
						{
							if (!this.IsActive)
							{
								System.Windows.MessageBox.Show("Configuration incomplete, path or URL to HRD CountryFile is missing or incorrect!\r\nYou will be send to the configuration page", "Configuration needs attention", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
								configure configForm = new configure();
								configForm.ShowDialog();
								configForm.Activate();
								continue;
							}
							else
							{
								System.Windows.MessageBox.Show("Configuration incomplete, path or URL to HRD CountryFile is missing or incorrect!", "Configuration error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
								configOk = false;
							}
						}
					}
				}
				break;
			}
			// Same pattern as the folder check: keep opening the dialog until a log is stored, or
			// report once on the active window.
			while (xmlConfig.ReadValueFromXML("HRDDSN") == string.Empty)
			{
				if (!this.IsActive)
				{
					System.Windows.MessageBox.Show("Configuration incomplete, no HRD Log has been selected!\r\nYou will be send to the configuration page", "Configuration needs attention", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					configure configForm = new configure();
					configForm.ShowDialog();
					configForm.Activate();
				}
				else
				{
					System.Windows.MessageBox.Show("Configuration incomplete, no HRD Log has been selected!", "Configuration error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					configOk = false;
					break;
				}
			}
			// Only ports 1 through 65535 pass. For example, "0" and "70000" are thrown into the
			// catch by the range check, and "abc" by int.Parse. When the port is missing, the
			// message shows 0 because Port has not been assigned yet.
			while (!chkPortOk)
			{
				int Port = 0;
				if (xmlConfig.ReadValueFromXML("UDPPort") != string.Empty)
				{
					try
					{
						Port = int.Parse(xmlConfig.ReadValueFromXML("UDPPort"));
						if (Port <= 65535 && Port > 0)
						{
							chkPortOk = true;
						}
						else
						{
							throw new Exception();
						}
					}
					catch
					{
						configOk = false;
						System.Windows.MessageBox.Show("Configuration incomplete, WSJT-X UDP Server Port is incorrect!\r\nThe value (" + xmlConfig.ReadValueFromXML("UDPPort") + ") cannot be used!", "Configuration error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
						if (!this.IsActive)
						{
							configure configForm = new configure();
							configForm.ShowDialog();
							configForm.Activate();
						}
						else
						{
							break;
						}
					}
				}
				else
				{
					configOk = false;
					System.Windows.MessageBox.Show("Configuration incomplete, WSJT-X UDP Server Port is missing!\r\nDefault value (" + Port.ToString() + ") will be used!", "Configuration error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					if (!this.IsActive)
					{
						configure configForm = new configure();
						configForm.ShowDialog();
						configForm.Activate();
					}
					else
					{
						break;
					}
				}
			}
			while (!chkIPOk)
			{
				IPAddress UDPIP;
				if (!IPAddress.TryParse(xmlConfig.ReadValueFromXML("IPAdr"), out UDPIP))
				{
					System.Windows.MessageBox.Show("Configuration incomplete, WSJT-X UDP Server Address is invalid!", "Configuration error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
					if (!this.IsActive)
					{
						configure configForm = new configure();
						configForm.ShowDialog();
						configForm.Activate();
					}
					else
					{
						break;
					}
				}
				else
					chkIPOk = true;
			}
		}

		private void txtBoxMyCall_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtBoxMyCall.Text != xmlConfig.ReadValueFromXML("MyCall"))
			{
				configChanged = true;
			}
			// Adding QSOs needs both call and locator. If either is blank after trimming, the box
			// is unchecked and disabled, which raises its Unchecked handler. Filling both only
			// enables the box again and leaves it unchecked.
			if (txtBoxMyCall.Text.Trim() == string.Empty || txtBoxMyLocator.Text.Trim() == string.Empty)
			{
				chkBoxAddQSOtoHrdLog.IsChecked = false;
				chkBoxAddQSOtoHrdLog.IsEnabled = false;
			}
			else
			{
				chkBoxAddQSOtoHrdLog.IsEnabled = true;
			}
		}

		private void txtBoxMyLocator_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtBoxMyLocator.Text != xmlConfig.ReadValueFromXML("MyLocator"))
			{
				configChanged = true;
			}
			// Same rule as in txtBoxMyCall_TextChanged, so editing either field keeps the QSO box
			// consistent.
			if (txtBoxMyCall.Text.Trim() == string.Empty || txtBoxMyLocator.Text.Trim() == string.Empty)
			{
				chkBoxAddQSOtoHrdLog.IsChecked = false;
				chkBoxAddQSOtoHrdLog.IsEnabled = false;
			}
			else
			{
				chkBoxAddQSOtoHrdLog.IsEnabled = true;
			}
		}

		private void chkBoxCheckForNewRelease_Checked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("CheckForNewRelease") == "false" || xmlConfig.ReadValueFromXML("CheckForNewRelease") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void chkBoxNewBandCountry_Checked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("chkNewBandCountry") == "false" || xmlConfig.ReadValueFromXML("chkNewBandCountry") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void btnTestHRDlogAccess_Click(object sender, RoutedEventArgs e)
		{
			// Access counts as working when the contacts table can be found through the chosen DSN
			// with the entered username and password. With no log chosen yet the DSN is empty and
			// the test fails.
			if (lookup.doesTableExist("TABLE_HRD_CONTACTS_V01", Convert.ToString(comboBoxChooseHRD_DSN.SelectedValue), txtBoxUsername.Text, txtBoxPassword.Text))
			{
				string logVersion = string.Empty;
				// The version text is appended only when the string returned by chkHrdLogVersion
				// contains no "error". The method is called a second time to build the message.
				if (logToHrd.chkHrdLogVersion().IndexOf("error") < 0)
				{
					logVersion = "\r\nHRD Log version detected: " + logToHrd.chkHrdLogVersion();
				}
				System.Windows.MessageBox.Show("Hamradio Deluxe log: " + Convert.ToString(comboBoxChooseHRD_DSN.SelectedValue) + " is ok" + logVersion, "Configuration information", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else
			{
				System.Windows.MessageBox.Show("Database: " + Convert.ToString(comboBoxChooseHRD_DSN.SelectedValue) + "\r\nis not a Hamradio Deluxe log or access is denied!", "Configuration error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
		}

		private void chkEnableMail_Checked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("eMailAlert") == "false" || xmlConfig.ReadValueFromXML("eMailAlert") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void chkEnableMail_Unchecked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("eMailAlert") == "true" || xmlConfig.ReadValueFromXML("eMailAlert") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void chkEnableMailActiveBand_Checked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("eMailAlertActiveBand") == "false" || xmlConfig.ReadValueFromXML("eMailAlertActiveBand") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void chkEnableMailActiveBand_Unchecked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("eMailAlertActiveBand") == "true" || xmlConfig.ReadValueFromXML("eMailAlertActiveBand") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void txtBox_SMTP_Port_TextChanged(object sender, TextChangedEventArgs e)
		{
			int port;
			// Any text that int.TryParse rejects loses its non-digits wherever they stand, or its
			// last digit when it has none (a number too large), and the caret moves to the end.
			// An empty box is allowed.
			if (txtBox_SMTP_Port.Text != string.Empty && int.TryParse(txtBox_SMTP_Port.Text, out port) == false)
			{
				System.Windows.MessageBox.Show("This is a number only field", "SMTP port error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				string digits = new string(txtBox_SMTP_Port.Text.Where(char.IsDigit).ToArray());
				// Setting Text raises this handler again, so it repeats until the text parses. For
				// example, "25a" has fewer digits than characters and becomes "25". "9999999999"
				// is all digits, so it loses its last digit and becomes "999999999", which parses.
				// "abc" becomes empty, which is allowed.
				txtBox_SMTP_Port.Text = digits.Length < txtBox_SMTP_Port.Text.Length ? digits : digits.Substring(0, digits.Length - 1);
				txtBox_SMTP_Port.Focus();
				txtBox_SMTP_Port.CaretIndex = txtBox_SMTP_Port.Text.Length;
			}
		}

		private void butTestMail_Click(object sender, RoutedEventArgs e)
		{
			// An empty port box leaves 0, which SendEmail reports as an error.
			int.TryParse(txtBox_SMTP_Port.Text, out int smtpPort);
			string emailRes = email.SendEmail(txtBox_Recp_email.Text, "Test from HRD log lookup by ELDADEX", "This is a test e-mail. Your configuration is working :-)",
			   						txtBox_Sender_email.Text, txtBox_SMTP_UserName.Text, txtBox_SMTP_PW.Text, txtBox_SMTP_Srv.Text, smtpPort);
			// SendEmail returns "1" on success. Any other string is shown to the user as the error
			// text.
			if (emailRes == "1")
			{
				System.Windows.MessageBox.Show("A test e-mail has been send to: " + txtBox_Recp_email.Text, "E-mail test", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
			}
			else
			{
				System.Windows.MessageBox.Show("Error sending e-mail\r\n" + emailRes, "E-mail test failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}

        }

		private void chkBoxAddQSOtoHrdLog_Checked(object sender, RoutedEventArgs e)
		{
			// Unlike the other flags, the constructor may show this box unchecked even when "true"
			// is stored, when MyCall or MyLocator is missing.
			if (xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == "false" || xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == string.Empty)
			{
				configChanged = true;
			}
		}

		private void chkBoxAddQSOtoHrdLog_Unchecked(object sender, RoutedEventArgs e)
		{
			if (xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == "true" || xmlConfig.ReadValueFromXML("AddQSOtoHrdLog") == string.Empty)
			{
				configChanged = true;
			}
		}
    }
}
