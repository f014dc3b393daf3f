/*
 * Presents one entry with a text label and a selected state shown by two images. Callers add
 * left-button up, down and move handlers to the inner element. They set a string tag on both the
 * control and that element, so a handler can identify the entry from the sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelleLio.Controls
{
    /// <summary>
    /// ServerIndexButton_norvefen.xaml 的交互逻辑
    /// </summary>
    public partial class ServerIndexButton_norvefen : UserControl
    {
        #region ctor

        public ServerIndexButton_norvefen()
        {
            InitializeComponent();

            InitUI();
        }

        #endregion ctor

        #region Function

        private void InitUI()
        {
        }

        public void SetText(string name)
        {
            ServerText.Content = name;
        }

        public void SetSelect(bool state)
        {
            // The highlight and the arrow always toggle together. Hidden keeps their layout space,
            // so the label does not move.
            SelectImage.Visibility = state ? Visibility.Visible : Visibility.Hidden;
            ArrowImage.Visibility = state ? Visibility.Visible : Visibility.Hidden;
        }

        public void SetMouseUpClick(MouseButtonEventHandler MouseEvent)
        {
            // Handlers are only added and never removed, so each call registers one more.
            btn.MouseLeftButtonUp += new MouseButtonEventHandler(MouseEvent);
        }

        public void SetMouseDownClick(MouseButtonEventHandler MouseEvent)
        {
            btn.MouseLeftButtonDown += new MouseButtonEventHandler(MouseEvent);
        }

        public void SetMouseMoveClick(MouseEventHandler MouseEvent)
        {
            btn.MouseMove += new MouseEventHandler(MouseEvent);
        }

        public void SetTag(string tag)
        {
            Tag = tag;
            // Because the tag is also set on btn, handlers that receive btn as the sender can
            // still read it.
            btn.Tag = tag;
        }



        #endregion Function
    }
}
