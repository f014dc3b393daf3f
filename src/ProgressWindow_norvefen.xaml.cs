/*
 * Shows a segmented progress bar built from _count identical images laid out in grid columns, plus
 * a tip label that a timer rotates every five seconds. Setting Value converts it to a rounded-up
 * percentage of the Minimum–Maximum range and shows exactly as many leading segments as that
 * percentage covers. Changing Maximum or Minimum does not redraw; the new range applies at the
 * next Value assignment. The timer is disposed when the window closes.
 */
using VelleLio.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace VelleLio
{
    public partial class ProgressWindow_norvefen : Window
    {

        /// <summary>
        /// Setting Value redraws at once, so set Minimum and Maximum before Value.
        /// </summary>
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                Refresh();
            }
        }

        public double Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                _maximum = value;
            }
        }

        public double Minimum
        {
            get
            {
                return _minimum;
            }
            set 
            { 
                _minimum = value; 
            }
        }

        private double _maximum = 100;           // 最大值
        /// <summary>
        /// Sets both the number of grid columns and the step in Refresh: with 70 segments each
        /// stands for about 1.43 percent.
        /// </summary>
        private int _count = 70;                // 格子数量
        List<Image> childList = new List<Image>();      // 格子容器
        /// <summary>
        /// With a single entry the rotation keeps showing index 0.
        /// </summary>
        string[] _tipsList = new string[] { "首次加载会比较慢，请耐心等待" };   // 提示列表
        private double _value;          // 进度值
        private double _minimum;        // 最小值
        /// <summary>
        /// A Windows Forms timer raises Tick through the message loop of the thread that created
        /// it, so the handler can update the WPF labels directly.
        /// </summary>
        Forms.Timer _tipsTimer;         // 提示计时器
        int _tipsIndex = 0;             // 当前提示ID

        public ProgressWindow_norvefen()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            InitUI();
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitUI()
        {
            // 计时器
            _tipsTimer = new Forms.Timer();
            _tipsTimer.Tick += new EventHandler(HandleProgressTime);
            _tipsTimer.Interval = 5000;
            _tipsTimer.Enabled = true;
            _tipsTimer.Start();
            // Disposing on Closed stops further ticks from touching a closed window.
            Closed += delegate { _tipsTimer.Dispose(); };

            InitProgress();
            RefreshTips();
            Wait.Content = "请 稍 等 ......";
        }

        /// <summary>
        /// 初始化进度条
        /// </summary>
        private void InitProgress()
        {
            // Each pass adds one column and one image placed in it; images start visible, since
            // Refresh has not yet run.
            for (int i = 0; i < _count; i++)
            {
                ColumnDefinition col = new ColumnDefinition();
                ImageGrid.ColumnDefinitions.Add(col);

                Image img = new Image();
                img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/res_public/bg_jindt_02.png"));
                childList.Add(img);
                ImageGrid.Children.Add(img);
                Grid.SetColumn(img, i);
            }
        }

        /// <summary>
        /// 刷新进度条
        /// </summary>
        private void Refresh()
        {
            double value = 0;
            // With a zero or negative range the percentage stays 0 and every segment is hidden.
            if (_maximum - _minimum > 0)
            {
                // Rounded up: with Minimum 0, Maximum 100 and Value 50.2 this gives 51.
                value = Math.Ceiling((_value - _minimum) / (_maximum - _minimum) * 100);
            }

            double step = 100 / (double)_count;
            for (int i = 0; i < _count; i++)
            {
                // Segment i shows when (i + 1) * step reaches no further than the percentage; at
                // 51 percent 35 segments show (35 * 1.43 ≈ 50, 36 * 1.43 ≈ 51.4). A value past
                // Maximum shows all, below Minimum none.
                childList[i].Visibility = ((i + 1) * step) <= value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// 刷新提示
        /// </summary>
        private void RefreshTips()
        {
            // _tipsIndex must stay within _tipsList; HandleProgressTime keeps it there.
            Tips.Content = _tipsList[_tipsIndex];
        }

        /// <summary>
        /// 切换提示定时器回调函数
        /// </summary>
        /// <param name="myObject"></param>
        /// <param name="myEventArgs"></param>
        public void HandleProgressTime(object myObject, EventArgs myEventArgs)
        {
            // Advances to the next tip and wraps to 0 after the last.
            _tipsIndex = (_tipsIndex + 1) < _tipsList.Length ? _tipsIndex + 1 : 0;
            RefreshTips();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }
    }
}
