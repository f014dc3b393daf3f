/*
 * Shows one notice line as a label with an integer tag. The tag is stored on the label and in a
 * field, and GetTag reads it back from the field.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace VelleLio.Controls
{
    /// <summary>
    /// NoticeCell.xaml 的交互逻辑
    /// </summary>
    public partial class NoticeCell : System.Windows.Controls.UserControl
    {
        private int _tag;

        public NoticeCell()
        {
            InitializeComponent();
        }

        public void SetText(string str)
        {
            NoticeText.Content = str;
        }

        public void SetTag(int tag)
        {
            this.NoticeText.Tag = tag;
            _tag = tag;
        }

        public int GetTag()
        {
            return _tag;
        }
    }
}
