/*
 * Window whose constructor only loads the components declared in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WSJT_X_HrdLogLookup
{
    public partial class debugWindow : Window
    {
        public debugWindow()
        {
            InitializeComponent();
        }
    }

}
