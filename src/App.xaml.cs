using System.Windows;

namespace WSJT_X_HrdLogLookup
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
