/*
 * Shows one module as a labelled image button built from a ModelData: the id picks the image set
 * and becomes the button tag, and the name becomes the label. Callers then attach click handlers
 * and can rename the label later.
 */
using System.Windows;
using System.Windows.Controls;



namespace VelleLio.Controls
{
    /// <summary>
    /// ModuleChooseButton.xaml 的交互逻辑
    /// </summary>
    public partial class ModuleChooseButton : System.Windows.Controls.UserControl
    {
        #region prop

        private SrvInfo _serInfo { get; set; }

        #endregion prop

        #region ctor

        public ModuleChooseButton(ModelData modData)
        {
            InitializeComponent();

            InitUI(modData);
        }

        private void InitUI(ModelData modData)
        {
            // The id "mod_ysfr" gets images 39–41, and any other id gets images 36–38.
            if(modData.id == "mod_ysfr")
            {
                Btn.NormalImage = "/Resources/res_norvefen/btn_sanzy_39.png";
                Btn.HoverImage = "/Resources/res_norvefen/btn_sanzy_40.png";
                Btn.PressedImage = "/Resources/res_norvefen/btn_sanzy_41.png";
            }
            else
            {
                Btn.NormalImage = "/Resources/res_norvefen/btn_sanzy_36.png";
                Btn.HoverImage = "/Resources/res_norvefen/btn_sanzy_37.png";
                Btn.PressedImage = "/Resources/res_norvefen/btn_sanzy_38.png";
            }

            Text.Content = modData.name;
            // Storing the id on the inner button lets one shared click handler tell modules apart
            // through the sender's Tag.
            Btn.Tag = modData.id;
        }


        #endregion ctor

        #region Function

        /// <summary>
        /// Only the label changes here; the Tag still holds the id set at construction.
        /// </summary>
        public void SetName(string name)
        {
            Text.Content = name;
        }

        public void SetBtnClick(RoutedEventHandler ButtonEvent)
        {
            // Each call adds another handler, so calling it twice makes one click run the handler
            // twice.
            this.Btn.Click += new RoutedEventHandler(ButtonEvent);
        }

        #endregion Function
    }
}
