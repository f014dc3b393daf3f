/*
 * Lets the user pick a window resolution from Utils.getResolutionTable, one ResolutionCell per
 * entry tagged with its index, with the "9999x9999" entry shown as full screen. The selection is
 * kept in _tag as a zero-based index while ServerController._resolutionIndex is one-based, so it
 * is converted on load and on confirm. Each cell reports a click through RaisePropertyChanged,
 * which updates _tag and refreshes every cell's state. Only the OK button writes the choice back
 * and runs the optional callback; closing otherwise leaves the stored index unchanged.
 */
using VelleLio.Controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace VelleLio
{
    public partial class ResolutionWindow : Window
    {

        /// <summary>
        /// Zero-based table index: a stored _resolutionIndex of 3 gives _tag 2, the third cell.
        /// </summary>
        private int _tag;
        private ServerController _serverInstance;
        private System.Delegate _del;

        public ResolutionWindow(System.Delegate del = null)
        {
            InitializeComponent();
            _serverInstance = ServerController.Instance;
            _del = del;
            InitUI();
        }

        private delegate void ChangedDelegate(int tag);

        public void InitUI()
        {
            // Clearing first keeps a repeated InitUI call from adding duplicate cells.
            Panel.Children.Clear();
            ShowInTaskbar = false;

            string[] table = Utils.getResolutionTable();

            int count = table.Length;
            for (int i = 0; i < count; i++)
            {
                string _text = table[i];
                // Only the display text changes; the cell's tag stays its table index.
                if(_text == "9999x9999")
                {
                    _text = "全屏显示";
                }

                ResolutionCell _cell = new ResolutionCell();
                _cell.SetText(_text);
                _cell.SetTag(i);
                _cell.SetChecked(new ChangedDelegate(RaisePropertyChanged));
                Panel.Children.Add(_cell);
            }

            // The stored index is one-based, hence the subtraction.
            _tag = _serverInstance._resolutionIndex - 1;
            RefreshState();
        }

        private void RaisePropertyChanged(int tag)
        {
            _tag = tag;
            RefreshState();
        }

        private void RefreshState()
        {
            int count = Panel.Children.Count;
            var tem = Panel.Children;
            for (int i = 0; i < count; i++)
            {
                ResolutionCell tempCell = tem[i] as ResolutionCell;
                // Each cell is given the selected tag to compare with its own; the cast relies on
                // the panel holding only cells added in InitUI.
                tempCell.ChangeState(_tag);
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }

        /// <summary>
        /// 分辨率选择确认按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Converted back to one-based before storing.
            _serverInstance._resolutionIndex = _tag + 1;
            if(_del != null)
            {
                Dispatcher.Invoke(_del);
            }
            Close();
        }
    }
}
