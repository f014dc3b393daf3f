/*
 * Draws a segmented progress bar. Twenty image segments are placed in grid columns once, at
 * construction. Each time Value is set, the control shows the segments covered by the percentage
 * and updates the percent label. Setting Maximum or Minimum only stores the value, so it takes
 * effect the next time Value is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Windows.Media.Imaging;


namespace VelleLio.Controls
{
    /// <summary>
    /// ProgressControl2.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressControl2 : System.Windows.Controls.UserControl
    {
        private double _value;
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

        private double _maximum = 100;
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

        private double _minimum;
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

        /// <summary>
        /// The number of segments; each one stands for 100 / _count = 5 percent.
        /// </summary>
        private int _count = 20;

        public ProgressControl2()
        {
            InitializeComponent();

            InitUI();
        }

        private void InitUI()
        {
            for (int i = 0; i < _count; i++)
            {
                ColumnDefinition cdf = new ColumnDefinition();
                ImageGrid.ColumnDefinitions.Add(cdf);

                Image image = new Image();
                image.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/res_public/bg_dyloading_04.png"));
                childList.Add(image);
                ImageGrid.Children.Add(image);
                Grid.SetColumn(image, i);
            }
        }

        /// <summary>
        /// Entry i is the image in column i. The field initializer runs before the constructor
        /// body, so the list exists when InitUI fills it with _count entries.
        /// </summary>
        List<Image> childList = new List<Image>();

        private void Refresh()
        {
            double percent = 0;
            if (_maximum - _minimum > 0)
            {
                // Rounded up: with Maximum 200, Minimum 0 and Value 51, this gives 25.5 and then
                // 26. A range of zero or less leaves the percent at 0.
                percent = Math.Ceiling((_value / (_maximum - _minimum) * 100));
            }

            var each = 100.0 / _count;
            for (int i = 0; i < _count; i++)
            {
                // Segment i shows when (i+1)*5 <= percent, so at 26% segments 0–4 show. Hidden
                // keeps their columns, so the bar does not shift.
                childList[i].Visibility = (i + 1) * each <= percent ? Visibility.Visible : Visibility.Hidden;
            }

            // The value is not clamped, so a Value above the range shows more than 100%.
            this.ProgressText.Content = percent + "%";
        }
    }
}
