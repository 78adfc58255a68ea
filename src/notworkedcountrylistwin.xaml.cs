/*
 * Runs a read-only text window whose position and size persist in settings.xml beside the
 * executable. The constructor restores placement from stored values, and any read or conversion
 * failure leaves the remaining properties at their defaults. Moving or resizing writes all four
 * values back. Closing hides the window and records it as not visible.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Controls;

namespace WSJT_X_HrdLogLookup
{
    /// <summary>
    /// Interaction logic for notworkedcountrylistwin.xaml
    /// </summary>
    public partial class notWorkedCountryListWin : Window
    {
        private xmlConfiguration xmlConfig = new xmlConfiguration();
               
        public notWorkedCountryListWin()
        {
            InitializeComponent();

            txtBoxNotWorkedContries.IsReadOnly = true;

            xmlConfig.xmlConfigFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\settings.xml";

            // window placement
            try
            {
                // Top
                int set_top = Convert.ToInt16(xmlConfig.ReadValueFromXML("wclWinTop"));
                // A stored magnitude beyond the primary screen size, e.g. 5000 on a 1080-high
                // screen, resets to 10 so the window stays reachable.
                if (Math.Abs(set_top) > SystemParameters.PrimaryScreenHeight) set_top = 10;
                Top = set_top;

                // Left
                int set_left = Convert.ToInt16(xmlConfig.ReadValueFromXML("wclWinLeft"));
                if (Math.Abs(set_left) > SystemParameters.PrimaryScreenWidth) set_left = 10;
                Left = set_left;

                // Width
                Width = Convert.ToInt16(xmlConfig.ReadValueFromXML("wclWinWidth"));

                // Height
                Height = Convert.ToInt16(xmlConfig.ReadValueFromXML("wclWinHeight"));


            }
            catch
            {

            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
            // Reserves 40 plus the button height, e.g. a 300-high window with a 25-high button
            // gives a 235-high text box; smaller windows keep the old height.
            if (e.NewSize.Height > (40 + btnClear.Height)) txtBoxNotWorkedContries.Height = (e.NewSize.Height - (40 + btnClear.Height));
            // Width trails the window by 17, so 400 gives 383.
            if (e.NewSize.Width > 30) txtBoxNotWorkedContries.Width = (e.NewSize.Width - 17);

            saveWCLWinPos();
        }

        private void saveWCLWinPos()
        {
            // Values are truncated to whole numbers so the constructor's Int16 conversion can read
            // them back.
            xmlConfig.WriteValueToXML("wclWinTop", ((int)Top).ToString());
            xmlConfig.WriteValueToXML("wclWinLeft", ((int)Left).ToString());
            xmlConfig.WriteValueToXML("wclWinWidth", ((int)Width).ToString());
            xmlConfig.WriteValueToXML("wclWinHeight", ((int)Height).ToString());
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            xmlConfig.WriteValueToXML("NWCLvisible", "false");
            // Cancelling and hiding keeps this instance alive for showing again.
            e.Cancel = true;
            this.Hide();
        }

        private void Not_worked_countries_list_LocationChanged(object sender, EventArgs e)
        {
            saveWCLWinPos();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtBoxNotWorkedContries.SelectAll();
            // Overwriting the whole selection clears all text; IsReadOnly only blocks user edits.
            txtBoxNotWorkedContries.Selection.Text = "";
        }
    }
}
