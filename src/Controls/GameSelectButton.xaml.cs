/*
 * Wraps a button whose click handlers come from the caller and whose string tag is copied onto the
 * control and the inner button, so a handler can read it from the sender.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelleLio.Controls
{
    /// <summary>
    /// GameSelectButton.xaml 的交互逻辑
    /// </summary>
    public partial class GameSelectButton : UserControl
    {
        public GameSelectButton()
        {
            InitializeComponent();
        }

        public void SetBtnClick(RoutedEventHandler ButtonEvent)
        {
            this.Btn.Click += new RoutedEventHandler(ButtonEvent);
        }

        public void SetTag(string tag)
        {
            Tag = tag;
            Btn.Tag = tag;
        }
    }
}
