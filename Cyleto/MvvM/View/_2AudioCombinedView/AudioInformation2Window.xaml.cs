/*
 * Metadata dialog for one track. The constructor stores the model, and Loaded copies its title,
 * artist, album, year and genre into text boxes. Save builds a new model from the boxes, raises
 * OnSaveChanged with it and closes with DialogResult true. Closing with the ✕ button raises no
 * event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cyleto.MvvM.Models;

namespace Cyleto.MvvM.View._2AudioCombinedView
{
    /// <summary>
    /// AudioInformation2Window.xaml 的交互逻辑
    /// </summary>
    public partial class AudioInformation2Window : Window
    {
        //音频信息模型
        public AudioFileInformationModels _sourceInformationModels { get; set; }

        //保存修改，打标签中保存功能触发
        public event Action<AudioFileInformationModels> OnSaveChanged;
        /// <summary>
        /// 构造函数，使用传入的音频信息模型informationModel，初始化界面。
        /// </summary>
        /// <param name="informationModel"></param>
        public AudioInformation2Window(AudioFileInformationModels informationModel)
        {
            InitializeComponent();
            // Loaded fires only after the window is shown, so the model assigned below is already
            // set when the handler fills the boxes.
            this.Loaded += AudioInformationWindow_Loaded;
            this._sourceInformationModels = informationModel;
        }
        /// <summary>
        /// 界面加载时想修改信息界面中传入信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AudioInformationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32_WindowHandle.CenterWindowToTarget(this, 0);

            // The model passed to the constructor must be non-null; its fields are copied into the
            // boxes as they are.
            TbxTitle.Text = this._sourceInformationModels.Title;
            TbxArtist.Text = this._sourceInformationModels.Artist;
            TbxAlbum.Text = this._sourceInformationModels.Album;
            TbxYear.Text = this._sourceInformationModels.Year;
            TbxGenre.Text = this._sourceInformationModels.Genre;

        }
        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 保存按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // SetSourceInformation replaces the property with a new object, so the model the
            // caller passed in is not edited; the caller gets the new values from the event
            // argument or the property.
            this.SetSourceInformation();
            if (this.OnSaveChanged != null)
            {
                this.OnSaveChanged(this._sourceInformationModels);
            }
            this.DialogResult = true;
        }
        /// <summary>
        /// 设置元数据信息并保存
        /// </summary>
        public void SetSourceInformation()
        {
            this._sourceInformationModels = new AudioFileInformationModels(TbxTitle.Text, TbxArtist.Text, TbxAlbum.Text,
                                                                            TbxYear.Text, TbxGenre.Text);
        }
        /// <summary>
        /// 顶部条的鼠标事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The window has no system title bar, so the top border drags it; DragMove throws
                // when the left button is not down, and that is ignored.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }
    }
}
