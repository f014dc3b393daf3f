using VelleLio.Controls;
using System.Windows;
using System.Windows.Threading;

namespace VelleLio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
