/*
 * Represents one selectable resolution as a check box with a label and an integer tag. When the
 * box becomes checked, it calls the delegate given to SetChecked on the dispatcher, passing the
 * tag. ChangeState marks the cell whose tag matches as checked and locked, and unchecks the
 * others.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace VelleLio.Controls
{
    /// <summary>
    /// ResolutionCell.xaml 的交互逻辑
    /// </summary>
    public partial class ResolutionCell : System.Windows.Controls.UserControl
    {
        private int _tag;
        public ResolutionCell()
        {
            InitializeComponent();

            ResolutionCheck.Checked += new RoutedEventHandler(OnChecked);
        }

        public void SetText(string str)
        {
            ResolutionText.Content = str;
        }

        public void SetTag(int tag)
        {
            _tag = tag;
        }

        public int GetTag()
        {
            return _tag;
        }

        private void OnChecked(object sender, RoutedEventArgs e)
        {
            if (ResolutionCheck.IsChecked == true)
            {
                // The tag is the only argument, so the delegate must take one parameter that
                // accepts an int. SetChecked has to run before the box can first be checked.
                this.Dispatcher.Invoke(_del, _tag);
            }
        }
        public void ChangeState(int tag)
        {
            // When this moves a matching cell from unchecked to checked, Checked fires and the
            // delegate runs again.
            ResolutionCheck.IsChecked = tag == _tag;
            // The selected cell ignores clicks, so the user cannot uncheck it directly.
            ResolutionCheck.IsHitTestVisible = !(tag == _tag);
        }

        private Delegate _del;
        public void SetChecked(System.Delegate del)
        {
            _del = del;
        }
    }
}
