/*
 * Hosts six tool pages in one content area, switching them from the left radio menu and sending
 * files dropped on the window to whichever page is active. On load it restores the saved account,
 * asks the AssemblyInfoHelpBase calls for current membership, and SetLoginUIViewItem then repaints
 * the login button, the personal-center popup and the expiry prompt from
 * AssemblyInfoHelpBase.UserConfig and SettingsDefaultHelpBase. Both the close button and an
 * ordinary window close first offer membership when there is neither an OpenVipGuid nor a config
 * whose isreg is 1. MaskLayer shades the window while each modal dialog is open. After load, a
 * background named-pipe loop brings the window forward whenever another process sends "Activate".
 */
using Cyleto.MvvM.Models;
using Cyleto.MvvM.View;
using Cyleto.MvvM.VM.Logins;
using Cyleto.Properties;
using Cyleto.StaticForm;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Cyleto
{
    public partial class MainWindow : Window
    {
        #region 属性		

        /// <summary>
        /// The page currently shown. The drop handler reads it to pick both the target page and its
        /// extension list. It starts at AudioConversion, which matches the radio that
        /// MainWindow_Loaded checks.
        /// </summary>
        public ModuleStateType StateType = ModuleStateType.AudioConversion;
        /// <summary>
        /// Each page is created on the first selection of its radio and reused after that, so it
        /// keeps its state across menu switches. The drop handler calls these fields without a null
        /// check and relies on StateType only naming a page that already exists.
        /// </summary>
        public _1AudioConversionViewUC viewUC1;
        public _2AudioCombinedViewUC viewUC2;
        public _3AudioMergeViewUC viewUC3;
        public _4AudioSegmentationUC viewUC4;
        public _5VideoToAudioUC viewUC5;
        public _6LyricsConversionUC viewUC6;
		/// <summary>
		/// Set to this instance in the constructor. Every dialog opened here uses it as Owner.
		/// </summary>
		public static MainWindow Pub_Initialize;
        /// <summary>
        /// Seconds left before BtnRefresh is enabled again. MainWindow_Closed sets it to 0, and the
        /// countdown loop's next pre-decrement then yields -1, which ends the loop.
        /// </summary>
        public int RefreshCountdown { get; private set; } = 180;
        /// <summary>
        /// Created only in an elevated process, so every use of it outside the elevated branch must
        /// tolerate null.
        /// </summary>
        public WpfDragHelper wpfDragHelper { get; set; }
        public IntPtr MainHwnd { get; set; }
        private bool IsRunAsAdministrator;
        /// <summary>
        /// Set by the close button's dialog just before Shutdown, so that MainWindow_Closing skips
        /// its membership prompt instead of offering it a second time.
        /// </summary>
        public bool IsClickBtnShutdown { get; set; } = false;

        #endregion

        #region 构造函数

        /// <summary>
        /// Sizes the window, records the instance, wires custom drop handling only when elevated,
        /// then subscribes to Loaded, Closed and Closing.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The window has not been shown yet, so no presentation source exists and
            // SetInitialSize falls back to a scale of 1.0.
            SetInitialSize();

            Pub_Initialize = this;

            IsRunAsAdministrator = RunAsAdministratorHelpBase.IsRunAsAdministrator();

            // In an elevated process, dropped files arrive through WpfDragHelper and its window
            // hook. The hook needs the window handle, which exists only once SourceInitialized
            // fires, so hooking is deferred to that event.
            if (IsRunAsAdministrator)
            {
                wpfDragHelper = new WpfDragHelper();

                this.SourceInitialized += (sender, e) =>
                {
                    // 初始化拖放帮助类并添加钩子
                    WindowInteropHelper helper = new WindowInteropHelper(this);
                    wpfDragHelper.HwndSource = HwndSource.FromHwnd(helper.Handle);
                    wpfDragHelper.AddHook();
                };

                //获取拖放事件传来的值
                wpfDragHelper.DragDrop += (sender, e) =>
                {
                    // Any failure while dispatching a drop is logged to "error_log" and otherwise
                    // ignored.
                    try
                    {
                        // A null or empty path list means nothing usable was dropped, so the
                        // handler returns at once.
                        string[] dropFilePaths = wpfDragHelper.DropFilePaths;
                        //是否为空
                        if (dropFilePaths == null || dropFilePaths.Length == 0)
                        {
                            return;
                        }
                        else
                        {
                            //获取当前类型支持的所有类型
                            string[] extensions;

                            // Each case splits the page's pattern list on ';' and builds "*" plus
                            // the lower-cased extension of each path. For example, "Song.MP3"
                            // becomes "*.mp3", so list entries must be lower case to match. If
                            // every path matches, all paths go to AddFile. Otherwise only the
                            // first path goes to AddFolder, so a drop of one folder plus several
                            // files passes just the first item. LyricsConversion has no case, so
                            // drops on that page do nothing.
                            switch (StateType)
                            {
                                case ModuleStateType.AudioConversion://音频转换
                                    extensions = AudioFormatHelpBase.AudioConversionFile.Split(';');
                                    if (dropFilePaths.All(file => extensions.Contains("*" + System.IO.Path.GetExtension(file).ToLower())))
                                    {
                                        viewUC1.AddFile(dropFilePaths);
                                    }
                                    else
                                    {
                                        viewUC1.AddFolder(dropFilePaths[0]);
                                    }
                                    break;
                                case ModuleStateType.AudioCombined://音频结合
                                    extensions = AudioFormatHelpBase.AudioConversionFile.Split(';');
                                    if (dropFilePaths.All(file => extensions.Contains("*" + System.IO.Path.GetExtension(file).ToLower())))
                                    {
                                        viewUC2.AddFile(dropFilePaths);
                                    }
                                    else
                                    {
                                        viewUC2.AddFolder(dropFilePaths[0]);
                                    }
                                    break;
                                case ModuleStateType.AudioCompression://音频合并
                                    extensions = AudioFormatHelpBase.AudioConversionFile.Split(';');
                                    if (dropFilePaths.All(file => extensions.Contains("*" + System.IO.Path.GetExtension(file).ToLower())))
                                    {
                                        viewUC3.AddFile(dropFilePaths);
                                    }
                                    else
                                    {
                                        viewUC3.AddFolder(dropFilePaths[0]);
                                    }
                                    break;
                                case ModuleStateType.AudioSegmentation:
                                    extensions = AudioFormatHelpBase.AudioConversionFile.Split(';');
                                    if (dropFilePaths.All(file => extensions.Contains("*" + System.IO.Path.GetExtension(file).ToLower())))
                                    {
                                        viewUC4.AddFile(dropFilePaths);
                                    }
                                    else
                                    {
                                        viewUC4.AddFolder(dropFilePaths[0]);
                                    }
                                    break;
                                case ModuleStateType.VideoToAudio://视频转音频
                                    // The video page matches against FilterItem, not against the
                                    // audio list used by the four cases above.
                                    extensions = AudioFormatHelpBase.FilterItem.Split(';');
                                    if (dropFilePaths.All(file => extensions.Contains("*" + System.IO.Path.GetExtension(file).ToLower())))
                                    {
                                        viewUC5.AddFile(dropFilePaths);
                                    }
                                    else
                                    {
                                        viewUC5.AddFolder(dropFilePaths[0]);
                                    }
                                    break;
                            }
                        }					
                    }
                    catch (Exception ex)
                    {
                        LogHelpBase.LogException(ex, "error_log");
                    }
                };
            }		
			
			this.Loaded += MainWindow_Loaded;

            //订阅关闭事件
            Closed += MainWindow_Closed;

			Closing += MainWindow_Closing;
        }

        /// <summary>
        /// 窗口关闭前触发打开会员窗口
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {		    
			// Nothing happens here once IsClickBtnShutdown is set. Otherwise the membership
			// condition is the same one BtnShutdown_Click uses. A member shuts the application
			// down directly. A non-member gets a modal offer: its ShutdownChange closes the dialog
			// and shuts down, while simply closing the dialog keeps the main window open.
			try
			{
                //验证是否是点击“直接关闭”
                if (!IsClickBtnShutdown)
                {
                    //未开通会员则打开会员窗口，否则直接关闭
                    if (string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid) && (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1))
                    {
                        //显示遮罩层
                        SetMaskLayer(Visibility.Visible);

                        // Built with the same arguments as the offer shown by the close button.
                        OpenVIPWindow3 openVIP = new OpenVIPWindow3(true, 0, "3003");
                        try
                        {
                            // If assigning Owner fails, the dialog still opens, just without an
                            // owner.
                            openVIP.Owner = Pub_Initialize;//补充设置让2个窗口都固定在程序上，不会出现最小框
                        }
                        catch { }

                        //执行直接关闭事件
                        openVIP.ShutdownChange += () => 
                        {
                            openVIP?.Close();
                            System.Windows.Application.Current?.Shutdown();
                        };

                        //订阅窗口关闭事件
                        openVIP.Closed += (s, ee) => 
                        {
                            // This runs while ShowDialog is still blocking inside this Closing
                            // handler, so setting e.Cancel here still takes effect and cancels the
                            // main window's close. It also clears IsClickBtnShutdown, so the next
                            // close attempt shows the offer again.
                            SetMaskLayer(Visibility.Collapsed);
                            IsClickBtnShutdown = false;
                            e.Cancel = true;
                        };

                        // Blocks until the offer closes, whether by ShutdownChange or by the user
                        // dismissing it.
                        openVIP.ShowDialog();

                        //隐藏遮罩层
                        SetMaskLayer(Visibility.Collapsed);
                    }
                    else
                    {
                        // Members skip the offer entirely and the application ends here.
                        System.Windows.Application.Current?.Shutdown();
                    }
                }
			}	
            catch { }
        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            // Setting the countdown to 0 lets the background refresh loop finish on its next tick.
            // RemoveHook is null-conditional because the helper exists only in an elevated
            // process.
            RefreshCountdown = 0;
            wpfDragHelper?.RemoveHook();
		}

        /// <summary>
        ///窗口加载完成事件
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
			// The window handle is only available once the window is loaded, so it is captured
			// here rather than in the constructor.
			MainHwnd = new WindowInteropHelper(this).Handle;

			//启动管道服务
			StartPipeServer();

			//推送OC并标记已推送
			if (AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OCPost", "Node") != "1" && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.ConfigurationIni.Read_ini("OC", "Node")))
			{
				// This post is sent at most once. The "OCPost" flag under "Node" is written as "1"
				// only when the post returns a non-blank reply, so an empty or failed reply means
				// it is tried again on the next launch. The outer condition also requires a
				// non-blank "OC" value.
				if (!string.IsNullOrWhiteSpace(HttpHelper.Post360SEMOcpc()))
				{
					AssemblyInfoHelpBase.ConfigurationIni.Write_ini("OCPost", "1", "Node");
				}
			}

			//验证本地是否有账户数据 和 验证是否开通会员
			if (!string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.code) && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.username) && !string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.openid))
			{
				// A saved account needs a non-blank code, username and openid. IsLogin is set to
				// true first, then membership is refreshed in two steps before the UI is painted.
				SettingsDefaultHelpBase.IsLogin = true;

				//先通过验证码获取当前是否开通会员(和会员时间)
				LoginStateModel isVIP = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.UserConfig.openid);
				//有数据直接赋值并覆盖
				if (isVIP != null)
				{
					// GetIsVIP's isreg and expiretime overwrite the saved values whenever it
					// returns data. A null result keeps the saved values.
					AssemblyInfoHelpBase.UserConfig.isreg = isVIP.isreg;
					AssemblyInfoHelpBase.UserConfig.expiretime = isVIP.expiretime;
				}

				//然后再直接根据第三方唯一标识和第三方类型获取 更新最新的登录视图UI内容
				LoginStateModel? loginState = AssemblyInfoHelpBase.GetUserInfo(AssemblyInfoHelpBase.UserConfig.openid ?? "-1", AssemblyInfoHelpBase.UserConfig.username ?? "-1", AssemblyInfoHelpBase.UserConfig.logintype ?? "-1");
				// GetUserInfo has the final say, with "-1" passed for any missing field. Its isreg
				// and expiretime overwrite GetIsVIP's. A null result marks the user as logged out,
				// and SetLoginUIViewItem then leaves the login UI untouched.
				if (loginState != null)
				{
					SettingsDefaultHelpBase.IsLogin = true;
					AssemblyInfoHelpBase.UserConfig.isreg = loginState.isreg;
					AssemblyInfoHelpBase.UserConfig.expiretime = loginState.expiretime;
				}
				else
				{
					SettingsDefaultHelpBase.IsLogin = false;
				}
				SetLoginUIViewItem();
			}
			else
			{
				//根据全局会员标识验证是否开通会员
				LoginStateModel globaVIP = AssemblyInfoHelpBase.GetIsVIP(AssemblyInfoHelpBase.GlobaOpenVipGuid);
				// With no saved account, membership is checked against GlobaOpenVipGuid. When it
				// reports isreg 1, a logintype "4" config is built with that guid as both username
				// and openid, the device code, and no expiry. It is saved as encrypted JSON,
				// becomes the current config, and the guid is stored in OpenVipGuid.
				if (globaVIP != null && globaVIP.isreg == 1)
				{
					UserConfingModel userConfig = new UserConfingModel() { username = AssemblyInfoHelpBase.GlobaOpenVipGuid, logintype = "4", openid = AssemblyInfoHelpBase.GlobaOpenVipGuid, code = AssemblyInfoHelpBase.DeviceCode, isreg = 1, expiretime = null };
					AssemblyInfoHelpBase.UserConfig = userConfig;
					SettingsDefaultHelpBase.IsLogin = true;
					UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(userConfig)));
					SettingsDefaultHelpBase.OpenVipGuid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
				}
			}

			// Checking the radio raises RadAudioConversion_Checked, which creates the first page
			// and shows it.
			RadAudioConversion.IsChecked = true;

			if (AssemblyInfoHelpBase.UserConfig != null)
			{
				// For a logintype "4" member, OpenVipGuid is filled from the openid when no
				// OpenVipGuid data is stored. If the openid is blank, the device user's openid is
				// used instead. Errors in that step are swallowed. The migration prompt GRIDVIP is
				// shown either way.
				if (AssemblyInfoHelpBase.UserConfig.logintype == "4" && AssemblyInfoHelpBase.UserConfig.isreg == 1)
				{
					try
					{
						var openvip = OpenVipGuidHelperBase.GetOpenVipGuidData();
						if (openvip == null)
						{
							var useropenid = AssemblyInfoHelpBase.UserConfig.openid;
							if (string.IsNullOrEmpty(useropenid))
							{
								var newUserConfing = AssemblyInfoHelpBase.GetDeviceuser();
								if (newUserConfing != null)
								{
									useropenid = newUserConfing.openid;
								}
							}
							SettingsDefaultHelpBase.IsLogin = true;
							SettingsDefaultHelpBase.OpenVipGuid = useropenid;
						}
					}
					catch { }

					SetGRIDVIPVisibility(Visibility.Visible);
				}
			}
			// Repaints the login UI, because the config may have been replaced above. On the
			// saved-account path this is its second call, so the expiry check can run twice.
			SetLoginUIViewItem();
		}

		//窗口拖动
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, and MouseDown also fires
                // for other buttons. The empty catch absorbs that case.
                this.DragMove();
            }
            catch { }
        }

        //工具授权链接
        private void BtnAuthority_Click(object sender, RoutedEventArgs e)
        {
            //方法调用用
            LinkHelperBase.OpenLink(AssemblyInfoHelpBase.OfficialWebsite);
        }

        /// <summary>
        /// 鼠标在按钮或Popup上，移入Popup时保持打开
        /// </summary>
        private bool _isHoveringOverPopupAI = false;

        /// <summary>
        /// 小爱语伴Popup鼠标进入事件
        /// </summary>
        private void btnAI_MouseEnter(object sender, MouseEventArgs e)
        {
            _isHoveringOverPopupAI = true;
            PopupAI.IsOpen = true;
        }

        /// <summary>
        /// 小爱语伴Popup鼠标离开事件
        /// </summary>
        private void btnAI_MouseLeave(object sender, MouseEventArgs e)
        {
            _isHoveringOverPopupAI = false;
            ClosePopupAIDelayed();
        }

        private void PopupAI_MouseEnter(object sender, MouseEventArgs e)
        {
            _isHoveringOverPopupAI = true;
        }

        private void PopupAI_MouseLeave(object sender, MouseEventArgs e)
        {
            _isHoveringOverPopupAI = false;
            ClosePopupAIDelayed();
        }

        /// <summary>
        /// 300 毫秒后鼠标不在按钮和Popup上时关闭Popup
        /// </summary>
        private void ClosePopupAIDelayed()
        {
            Task.Factory.StartNew(() => System.Threading.Thread.Sleep(300)).ContinueWith((_ =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!_isHoveringOverPopupAI)
                    {
                        PopupAI.IsOpen = false;
                    }
                }), null);
            }));
        }

        /// <summary>
        /// 产品介绍跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxLink1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LinkHelperBase.OpenLink("https://baoku.360.cn/soft/show/appid/2000008225");
        }

        /// <summary>
        /// 音频转换
        /// </summary>
        private void RadAudioConversion_Checked(object sender, RoutedEventArgs e)
        {
            // Shows how every menu handler works: the page is created on first use, StateType is
            // switched so drops are routed to it, and the same instance is put into CC.
            if (viewUC1 == null)
            {
                viewUC1 = new _1AudioConversionViewUC();
            }
            StateType = ModuleStateType.AudioConversion;
            CC.Content = viewUC1;
        }

        /// <summary>
        /// 最小化
        /// </summary>
        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 窗口尺寸
        /// </summary>
        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Maximized and Normal. A minimized window cannot reach this handler,
            // because the button is then not visible.
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// 关闭软件
        /// </summary>
        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
			// Uses the same membership test as MainWindow_Closing. ShutdownChange sets
			// IsClickBtnShutdown before calling Shutdown, so the Closing event that follows skips
			// a second offer. If the dialog is just closed, the mask clears and the application
			// keeps running. Members shut down directly.
			try
			{
				//判断是否登录和开通会员
				if (string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid) && (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1))
				{
					//显示遮罩层
					SetMaskLayer(Visibility.Visible);

					OpenVIPWindow3 openVIP = new OpenVIPWindow3(true, 0, "3003");
					try
					{
						openVIP.Owner = Pub_Initialize;//补充设置让2个窗口都不会出现最小框
					}
					catch { }

					//执行直接关闭事件
					openVIP.ShutdownChange += () =>
					{
						IsClickBtnShutdown = true;
						openVIP?.Close();

						System.Windows.Application.Current?.Shutdown();
					};

					//订阅窗口关闭事件
					openVIP.Closed += (s, ee) =>
					{
						SetMaskLayer(Visibility.Collapsed);
					};

					openVIP.ShowDialog();

					//隐藏遮罩层
					SetMaskLayer(Visibility.Collapsed);
				}
				else
				{
					//直接关闭软件
					System.Windows.Application.Current?.Shutdown();
				}
			}
			catch { }
		}

		/// <summary>
		/// Public so other windows can shade or unshade this one. Failures are ignored.
		/// </summary>
		public void SetMaskLayer(Visibility visibility)
		{
			try
			{
				MaskLayer.Visibility = visibility;
			}
			catch { }
		}

		/// <summary>
		/// 音频合并
		/// </summary>
		private void RadAudioCombined_Checked(object sender, RoutedEventArgs e)
        {
            if (viewUC2 == null)
            {
                viewUC2 = new _2AudioCombinedViewUC();
            }
            StateType = ModuleStateType.AudioCombined;
            CC.Content = viewUC2;
        }

        /// <summary>
        /// 音频压缩
        /// </summary>
        private void RadAudioMerge_Checked(object sender, RoutedEventArgs e)
        {
            if (viewUC3 == null)
            {
                viewUC3 = new _3AudioMergeViewUC();
            }
            // The radio named AudioMerge maps to the AudioCompression state, and drops made in
            // that state go to viewUC3.
            StateType = ModuleStateType.AudioCompression;
            CC.Content = viewUC3;
        }

        /// <summary>
        /// 音频分割
        /// </summary>
        private void RadSegmentation_Checked(object sender, RoutedEventArgs e)
        {
            if (viewUC4 == null)
            {
                viewUC4 = new _4AudioSegmentationUC();
            }
            StateType = ModuleStateType.AudioSegmentation;
            CC.Content = viewUC4;
        }

        /// <summary>
        /// 视频转音频
        /// </summary>
        private void RadVideoToAudio_Checked(object sender, RoutedEventArgs e)
        {
            if (viewUC5 == null)
            {
                viewUC5 = new _5VideoToAudioUC();
            }
            StateType = ModuleStateType.VideoToAudio;
            CC.Content = viewUC5;
        }

        /// <summary>
        /// 歌词处理
        /// </summary>
        private void RadLyricsConversion_Checked(object sender, RoutedEventArgs e)
        {
            if (viewUC6 == null)
            {
                viewUC6 = new _6LyricsConversionUC();
            }
            // LyricsConversion has no branch in the drop handler, so files dropped here are
            // ignored.
            StateType = ModuleStateType.LyricsConversion;
            CC.Content = viewUC6;
        }

        #endregion

        #region 登录视图

        //登录按钮
        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // With no config or a blank openid, this opens the login dialog. Afterwards the
            // migration prompt is hidden when the resulting logintype is not "4", and the UI is
            // repainted. When logged in, it sets the popup's title and button text for isreg 0 or
            // 1 and toggles the popup. Any other isreg value keeps the previous text.
            try
            {
                if (AssemblyInfoHelpBase.UserConfig == null || string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.openid))
                {
					//显示遮罩层
					SetMaskLayer(Visibility.Visible);

                    //打开登录界面
                    LoginWindow? loginWindow = new();
                    try
                    {
						loginWindow.Owner = Pub_Initialize;//补充设置让2个窗口都不会出现最小框
					}
                    catch { }

                    loginWindow.ShowDialog();

                    //是否退出
                    if (AssemblyInfoHelpBase.UserConfig != null)
                    {
						if (AssemblyInfoHelpBase.UserConfig.logintype != "4")
						{
							SetGRIDVIPVisibility(Visibility.Collapsed);
						}
					}

					//设置当前登录内容
					SetLoginUIViewItem();

                    //隐藏遮罩层
                    SetMaskLayer(Visibility.Collapsed);
				}
                else
                {
					//设置弹窗内容
					if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg == 0)
					{
						tbxPopupTitle.Text = "开通会员尊享特权";
						btnPopupOpenVIP.Content = "开通会员";
					}
					else if (AssemblyInfoHelpBase.UserConfig?.isreg == 1)
					{
						tbxPopupTitle.Text = "会员尊享特权";
						btnPopupOpenVIP.Content = "续费";
					}
					//打开、关闭弹出框
					popupVipInfo.IsOpen = !popupVipInfo.IsOpen;
				}
			}
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }
        }

        //设置登录界面状态
        public void SetLoginUIViewItem()
        {
            // Acts only when a config exists and IsLogin is true; otherwise it leaves every
            // control as it was. It runs after load, login and logout, and each call also repeats
            // the expiry check below.
            if (AssemblyInfoHelpBase.UserConfig != null && SettingsDefaultHelpBase.IsLogin == true)
            {
                UserConfingModel? modTo = AssemblyInfoHelpBase.UserConfig;

				TbkUserName.Text = AssemblyInfoHelpBase.UserConfig.username; // 用户名
                BtnLogin.Content = "个人中心"; // 在登录按钮上显示个人中心
                if (modTo.isreg == 1)
                {
                    RunVipService.Text = "已开通"; // 若已注册则显示已开通
                    // A member with a null or blank expiretime is shown as opened, with no date.
                    if (modTo.expiretime == null || string.IsNullOrWhiteSpace($"{modTo.expiretime}"))
                    {
                        RunVipMaturityTime.Text = "已开通"; // 若会员时间为空则显示已开通
                    }
                    else
                    {
                        RunVipMaturityTime.Text = $"{modTo.expiretime}"; // 显示会员时间
                    }
                    BtnOpenVipVis.Visibility = Visibility.Collapsed; // 隐藏开通会员按钮
                    // Both brush keys must exist in application resources, because FindResource
                    // throws when a key is missing.
                    RunVipMaturityTime.Foreground = Application.Current.FindResource("VipBrush6") as Brush; // 会员时间字体颜色
                    RunVipService.Foreground = Application.Current.FindResource("VipBrush6") as Brush; // 会员服务字体颜色
                }
                else
                {
                    RunVipService.Text = "未开通"; // 若未注册则显示未开通
                    RunVipMaturityTime.Text = "无"; // 会员时间显示无
                    BtnOpenVipVis.Visibility = Visibility.Visible; // 显示开通会员按钮
                    RunVipMaturityTime.Foreground = Application.Current.FindResource("FontMasterBrush") as Brush; // 会员时间字体颜色
                    RunVipService.Foreground = Application.Current.FindResource("FontMasterBrush") as Brush; // 会员服务字体颜色
                }
                if (modTo.logintype != "4")
                {
					LoginImagePath.Source = new BitmapImage(new Uri("pack://application:,,,/Images/UserHead.png")); // 设置头像
				}
                else
                {
                    LoginImagePath.Source = new BitmapImage(new Uri("pack://application:,,,/Images/NotLogin.png")); // 设置头像
                }
                if (modTo.logintype == "4")
                {
                    btnBingDing.Content = "去登录>";
                }
                TbkUserOpenId.Text = modTo.openid;
                // Copies the avatar image into the login button's Tag.
                BtnLogin.Tag = LoginImagePath.Source;
                //每次验证是否会员过期
                if (modTo.expiretime != null)
                {
                    // 转换为截止时间计算是否过期
                    if (DateTime.TryParse(modTo.expiretime?.ToString(), out DateTime isRegTime))
                    {
                        // Runs only when expiretime parses as a date. The server is then asked
                        // about this openid and Ptype. Any reply other than the sentinel string
                        // compared below, after trimming and lower-casing, opens the expired
                        // prompt.
                        string Expire360Date = HttpHelper.GetExpireDate(modTo.openid, AssemblyInfoHelpBase.Ptype); // 剩余天数 "换取第三方登录方式"
                        if (Expire360Date.ToLower().Trim() != "pdf360_null")
                        {
							//显示遮罩层
							SetMaskLayer(Visibility.Visible);

							//打开指定会员过期提示
							var openVIP = new VIPExpiredWindow(Expire360Date);
							// A true result opens the membership window, which clears the mask in
							// its Closed handler. Any other result clears the mask directly.
							var showDialogResult = openVIP.ShowDialog();

							if (showDialogResult == true)
							{
								//打开会员页面
								OpenVIPWindow? openVIPWindow = new(0);
                                try
                                {
									openVIPWindow.Owner = Pub_Initialize;//补充设置让2个窗口都不会出现最小框
								}
                                catch { }

								//订阅窗口关闭事件
								openVIPWindow.Closed += (s, e) =>
								{
									SetMaskLayer(Visibility.Collapsed);
								};

								openVIPWindow.ShowDialog();
							}
							else
							{
								SetMaskLayer(Visibility.Collapsed);
							}
						}
					}
				}
                //检查OpenVipGuid是否为空或为游客登录，是则显示绑定状态
                if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid) || modTo.logintype == "4")
                {
                    btnBingDing.Visibility = System.Windows.Visibility.Visible;
                    btnOutLogin.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    btnBingDing.Visibility = System.Windows.Visibility.Collapsed;
                    btnOutLogin.Visibility = System.Windows.Visibility.Visible;
                }
                if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid) && modTo.logintype == "4")
                {
                    btnBingDing.Content = "迁移账号";
                }
            }
		}

        /// <summary>
        /// 复制按钮
        /// </summary>
        private void btnCopyText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the displayed openid, then shows TbkCopMsg through
                // AnimationHelpBase.ShowAutoHideTextBlock. Clipboard failures are swallowed.
                System.Windows.Clipboard.SetDataObject(this.TbkUserOpenId.Text); // 复制OppOpenId文本
                                                                                 //提示复制成功
                AnimationHelpBase.ShowAutoHideTextBlock(TbkCopMsg, 3);
            }
            catch { }
        }

        #region 开通会员

        ///<summary>
        /// 开通会员按钮    
        /// </summary>
        private void Button_OpenVipVisClick(object sender, RoutedEventArgs e)
        {
			// Shared by the title-bar button and the popup's button. Opens the membership window
			// modally over the mask.
			try
			{
				//显示遮罩层
				SetMaskLayer(Visibility.Visible);

				//打开会员窗口
				OpenVIPWindow? openVIP = new(0);
				try
				{
					openVIP.Owner = Pub_Initialize;//补充设置让2个窗口都不会出现最小框
				}
				catch { }

				openVIP.ShowDialog();
			}
			catch { }
		}

        #endregion

        #region 退出

        /// <summary>
        /// With an OpenVipGuid present, this opens the same login flow as btnBingDing_Click instead
        /// of logging out. Otherwise it saves a blank config that keeps only the logintype, then
        /// OutLogin falls back to the device account and closes the popup.
        /// </summary>
        private void btnOutLogin_Click(object sender, RoutedEventArgs e)
        {		
			if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid))
			{
				//显示遮罩层
				SetMaskLayer(Visibility.Visible);

				//打开登录界面
				LoginWindow? loginWindow = new();
                try
                {
					loginWindow.Owner = Pub_Initialize;//补充设置让2个窗口都不会出现最小框
				}
                catch { }

				loginWindow.ShowDialog();

				//是否退出
				if (AssemblyInfoHelpBase.UserConfig != null)
				{
					if (AssemblyInfoHelpBase.UserConfig.logintype != "4")
					{
						SetGRIDVIPVisibility(Visibility.Collapsed);
					}
				}

				//设置当前登录内容
				SetLoginUIViewItem();

				//隐藏遮罩层
				SetMaskLayer(Visibility.Collapsed);
			}
			else
			{	
				// This blank record is overwritten by OutLogin's own SetUserData immediately
				// afterwards.
				UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(new UserConfingModel() { username = string.Empty, logintype = AssemblyInfoHelpBase.UserConfig?.logintype, openid = string.Empty, code = string.Empty, isreg = 0, expiretime = null })));
				OutLogin();
				popupVipInfo.IsOpen = false;
			}				
		}

        /// <summary>
        /// Falls back to the device-bound account and refreshes its membership from GetIsVIP when
        /// data comes back. That account is saved, encrypted, and becomes UserConfig; a null
        /// account is serialized as the JSON text null. The UI is then repainted, and the migration
        /// prompt appears when the account is a member.
        /// </summary>
        private void OutLogin() 
        {
            // 从绑定的设备账户登录查看是否是会员
            UserConfingModel? modTo = AssemblyInfoHelpBase.GetDeviceuser();
			if (modTo != null)
			{
				//看看绑定的账户是会员吗？
				LoginStateModel isVIP = AssemblyInfoHelpBase.GetIsVIP(modTo.openid);
				//有数据直接赋值并覆盖
				if (isVIP != null)
				{
					modTo.isreg = isVIP.isreg;
					modTo.expiretime = isVIP.expiretime;
				}
			}
			UserConfigHelperBase.SetUserData(EncryptionHelperBase.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(modTo)));
			AssemblyInfoHelpBase.UserConfig = modTo;
			SetLoginUIViewItem();
			if (AssemblyInfoHelpBase.UserConfig != null && AssemblyInfoHelpBase.UserConfig.isreg == 1)
			{
				SetGRIDVIPVisibility(Visibility.Visible);
			}
		}

        #endregion

        private void TbxLink2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LinkHelperBase.OpenLink("https://baoku.360.cn/soft/show/appid/600001488");
        }

        private void TbxLink3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LinkHelperBase.OpenLink("https://baoku.360.cn/soft/show/appid/600001964");
        }

        private void TbxLink4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LinkHelperBase.OpenLink("https://baoku.360.cn/soft/show/appid/600001399");
        }

        #endregion

        /// <summary>
        /// 设置初始化窗口尺寸
        /// </summary>
        private void SetInitialSize(double desiredWidthDip = 1100, double desiredHeightDip = 800)
        {
            // 默认DPI为96，即缩放比例为1
            double dpiScaleX = 1.0;
            double dpiScaleY = 1.0;

            // 获取系统的DPI缩放信息
            PresentationSource presentationSource = PresentationSource.FromVisual(this);
            // Without a presentation source both scales stay at 1.0. PrimaryScreenWidth and
            // PrimaryScreenHeight are in device-independent pixels, so the scale cancels out and
            // the check is effectively made in DIPs. Example at 1.5 on a 1280×720 screen: width
            // 1650 px ≤ 1920 px, so it stays 1100. Height 1200 px > 1080 px, so it becomes 972 px,
            // which is 648 DIP. A request between 90% and 100% of the screen is kept unchanged.
            if (presentationSource != null)
            {
                // 计算系统和应用的实际缩放比例
                dpiScaleX = presentationSource.CompositionTarget.TransformToDevice.M11;
                dpiScaleY = presentationSource.CompositionTarget.TransformToDevice.M22;
            }

            // 将期望的尺寸从设备无关像素转换为物理像素
            double requiredWidthPx = desiredWidthDip * dpiScaleX;
            double requiredHeightPx = desiredHeightDip * dpiScaleY;

            // 获取物理屏幕的像素尺寸
            double maxWidthPx = SystemParameters.PrimaryScreenWidth * dpiScaleX;
            double maxHeightPx = SystemParameters.PrimaryScreenHeight * dpiScaleY;

            // 检查是否超过物理屏幕尺寸，如果超过，则限制在屏幕尺寸的90%内
            if (requiredWidthPx > maxWidthPx)
            {
                requiredWidthPx = maxWidthPx * 0.9;
            }
            if (requiredHeightPx > maxHeightPx)
            {
                requiredHeightPx = maxHeightPx * 0.9;
            }

            // 设置窗口尺寸为DPI缩放后的值
            this.Width = requiredWidthPx / dpiScaleX;
            this.Height = requiredHeightPx / dpiScaleY;

            // 设置窗口启动位置为屏幕居中
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Opens the login flow for guests or when an OpenVipGuid exists, hiding the migration
        /// prompt if the result is not logintype "4". Otherwise the button simply hides itself.
        /// </summary>
        private void btnBingDing_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(SettingsDefaultHelpBase.OpenVipGuid) || AssemblyInfoHelpBase.UserConfig.logintype == "4")
            {
				//显示遮罩层
				SetMaskLayer(Visibility.Visible);

				//打开登录界面
				LoginWindow? loginWindow = new();
                try
                {
					loginWindow.Owner = Pub_Initialize;//补充设置让2个窗口都不会出现最小框
				}
                catch { }

				loginWindow.ShowDialog();

				//是否退出
				if (AssemblyInfoHelpBase.UserConfig != null)
				{
					if (AssemblyInfoHelpBase.UserConfig.logintype != "4")
					{
						SetGRIDVIPVisibility(Visibility.Collapsed);
					}
				}

				//设置当前登录内容
				SetLoginUIViewItem();

				//隐藏遮罩层
				SetMaskLayer(Visibility.Collapsed);
			}
			else
			{
				btnBingDing.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

        /// <summary>
        /// 手动刷新会员时间
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
			//刷新失败时180秒内不让重复点击
			if (!AssemblyInfoHelpBase.GetUserVIPAndSetUserData())
			{
				// GetUserVIPAndSetUserData returning false means the refresh failed, so the button
				// is disabled. The loop pre-decrements from 180, sleeping once for each value from
				// 179 down to 1, which is about 179 seconds. The button is then enabled again
				// through its Dispatcher, because this runs on a pool thread. A successful refresh
				// leaves the button enabled.
				RefreshCountdown = 180;
				BtnRefresh.IsEnabled = false;
				System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					while (--RefreshCountdown > 0)
					{
						System.Threading.Thread.Sleep(1000);
					}
					BtnRefresh.Dispatcher.Invoke(new Action(() => 
					{
						BtnRefresh.IsEnabled = true;
					}));
				});
			}
		}

        //管道
        private void StartPipeServer()
        {
            // Runs on a dedicated long-running thread. Cancellation through
            // App._cancellationTokenSource is checked only between connections, because
            // WaitForConnection blocks. Each pass creates one inbound server that grants the
            // current user full control, reads a single line, and brings the window forward only
            // when that line is "Activate". A failed pass is dropped and the loop waits for the
            // next connection.
            Task.Factory.StartNew(() =>
            {
                while (!App._cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        var pipeSecurity = new PipeSecurity();
                        var userIdentity = WindowsIdentity.GetCurrent().User;
                        pipeSecurity.AddAccessRule(new PipeAccessRule(userIdentity, PipeAccessRights.FullControl, AccessControlType.Allow));

                        // maxInstances is 1, so the next server instance can only be created after
                        // this one is disposed at the end of the pass, which the using declaration
                        // ensures.
                        using var pipeServer = NamedPipeServerStreamAcl.Create(
                            App.PipeName,
                            PipeDirection.In,
                            1,
                            PipeTransmissionMode.Byte,
                            PipeOptions.Asynchronous | PipeOptions.WriteThrough,
                            inBufferSize: 65536,
                            outBufferSize: 65536,
                            pipeSecurity: pipeSecurity);

                        // 等待下一个客户端连接
                        pipeServer.WaitForConnection();

                        // 读取传入的消息
                        using var reader = new StreamReader(pipeServer);
                        var message = reader.ReadLine();
                        if (message == "Activate")
                        {
                            // 在 UI 线程上执行 ShowWindow 操作
                            Dispatcher.Invoke(() =>
                            {
                                Win32_WindowHandle.ShowWindow(this);
                            });
                        }
                    }
                    catch (Exception)
                    {
                        // 本次连接失败，继续等待下一个连接
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 游客提示框状态
        /// </summary>
        public void SetGRIDVIPVisibility(Visibility visibility)
        {
            // GRIDVIP spans all three rows, so while it is visible it covers the whole window.
            GRIDVIP.Visibility = visibility;
        }

        /// <summary>
        /// 暂不迁移
        /// </summary>
        private void BtnNotMigratingTemporarily_Click(object sender, RoutedEventArgs e)
        {
            // Both the ✕ button and the not-now button only hide the prompt. Nothing is saved, so
            // the prompt appears again on the next load if the same conditions hold.
            GRIDVIP.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 登录迁移
        /// </summary>
        private void BtnLogInandMigrate_Click(object sender, RoutedEventArgs e)
        {
			//显示遮罩层
			SetMaskLayer(Visibility.Visible);

			//打开登录界面
			LoginWindow? loginWindow = new();
			try
			{
				loginWindow.Owner = Pub_Initialize;//补充设置让2个窗口都不会出现最小框
			}
			catch { }

			// After the login dialog the UI is repainted. A resulting logintype other than "4"
			// hides the prompt and opens the migration window modally. A config that still has
			// logintype "4" leaves the prompt as it is.
			loginWindow.ShowDialog();

            //设置当前登录内容
            SetLoginUIViewItem();

			//先看当前状态再弹窗
			if (AssemblyInfoHelpBase.UserConfig != null)
			{
				if (AssemblyInfoHelpBase.UserConfig.logintype != "4")
				{
					SetGRIDVIPVisibility(Visibility.Collapsed);

					//打开临时打开数据迁移窗口
					VIPMigrationWindow? vIPMigration = new();
					try
					{
						vIPMigration.Owner = Pub_Initialize;//补充设置让2个窗口都不会出现最小框
					}
					catch { }

					vIPMigration.ShowDialog();
				}
			}

			//隐藏遮罩层
			SetMaskLayer(Visibility.Collapsed);
		}
    }
}
