/*
 * A button that switches to a shared image template once a normal-state image path is set, and
 * otherwise keeps its default look. Setting any of the three paths, the mouse entering or leaving,
 * and press changes all call RefreshImage. RefreshImage picks the path for the current state and
 * loads it into the template's PART_Image as a pack resource. The template is built once for all
 * instances, and each button gets its own visual tree from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelleLio.Controls
{
    /// <summary>
    /// 图片按钮：常态、悬停、按下各一张图（如 "/Resources/res_norvefen/btn_sanzy_36.png"）；未设置图片时为普通按钮
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary>
        /// Built once; applying it gives each button its own Grid, Image and ContentPresenter.
        /// </summary>
        private static readonly ControlTemplate _imageTemplate = CreateImageTemplate();

        private string _normalImage;
        private string _hoverImage;
        private string _pressedImage;

        public string NormalImage
        {
            get
            {
                return _normalImage;
            }
            set
            {
                _normalImage = value;
                RefreshImage();
            }
        }

        public string HoverImage
        {
            get
            {
                return _hoverImage;
            }
            set
            {
                _hoverImage = value;
                RefreshImage();
            }
        }

        public string PressedImage
        {
            get
            {
                return _pressedImage;
            }
            set
            {
                _pressedImage = value;
                RefreshImage();
            }
        }

        /// <summary>
        /// 图片模板：图片铺满按钮（未设大小时按图片原大小），内容居中显示在图片上
        /// </summary>
        private static ControlTemplate CreateImageTemplate()
        {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            // The name lets RefreshImage find this Image through GetTemplateChild.
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image), "PART_Image");
            image.SetValue(Image.StretchProperty, Stretch.Fill);
            grid.AppendChild(image);
            FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            presenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            grid.AppendChild(presenter);
            ControlTemplate template = new ControlTemplate(typeof(ImageButton));
            template.VisualTree = grid;
            return template;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            RefreshImage();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            RefreshImage();
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            RefreshImage();
        }

        /// <summary>
        /// 按状态选图：按下优先，其次悬停，否则常态；缺少的状态图用常态图
        /// </summary>
        private void RefreshImage()
        {
            // Without a normal image nothing changes, so hover or pressed paths set on their own
            // have no effect.
            if (_normalImage == null || _normalImage.Length < 1)
            {
                return;
            }
            // Example: a button that is pressed and has no pressed image, but is under the mouse
            // and has a hover image, shows the hover image, because the pressed branch fails and
            // the hover branch matches.
            string path = _normalImage;
            if (IsPressed && _pressedImage != null && _pressedImage.Length > 0)
            {
                path = _pressedImage;
            }
            else if (IsMouseOver && _hoverImage != null && _hoverImage.Length > 0)
            {
                path = _hoverImage;
            }
            Template = _imageTemplate;
            ApplyTemplate();
            ((Image)GetTemplateChild("PART_Image")).Source = new BitmapImage(new Uri("pack://application:,,," + path));
        }
    }
}
