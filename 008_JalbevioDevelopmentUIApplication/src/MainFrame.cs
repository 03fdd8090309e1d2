/*
 * Singleton facade over the main window's view model: almost every member forwards to the
 * IMainViewModel given through SetViewModel, so that call must come first, and RunningOnTarget is
 * the only member that handles it being missing. It also keeps the two soft key definitions so
 * that left and right key events can run their handlers, mirrors up/down and option icon state to
 * RemoteDisplayProxy, plays feedback sounds and remembers the last overall enable state of the
 * function buttons. Components pass it the events they did not handle; it consumes soft key
 * presses and declines all others.
 */
using System;
using System.Linq;
using Jalbevio.Development.UIEngine;
using System.Media;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Implements on-screen visual artifacts that are common to Pipette/ASP/DSP
    /// </summary>
    public class MainFrame
    {
        /// <summary>
        /// Relative image paths passed to the view model; for the LOCKED icon, AddOptionIcon uses
        /// the blue lock as the title icon.
        /// </summary>
        public const string OPTION_ICON_BLOWOUT_OFF_IMGFILE = "../images/iconnoblowoutgreen.png";
        public const string OPTION_ICON_VOL_SEQ_IMGFILE = "../images/iconvolseqgreen.png";
        public const string OPTION_ICON_MIX_IMGFILE = "../images/iconmixgreen.png";
        public const string OPTION_ICON_AUTO_PACE_IMGFILE = "../images/iconautopacegreen.png";
        public const string ICON_LOCK_IMGFILE = "../images/iconlockgreen.png";
        public const string ICON_LOCK_BLUE_IMGFILE = "../images/iconlockblue.png";

        /// <summary>
        /// Values for SetPopupMode; HelpComp passes 1, which is MODE_HELP.
        /// </summary>
        public const int MODE_NORMAL = 0;
        public const int MODE_HELP = 1;
        public const int MODE_WARNING = 2;

        /// <summary>
        /// volatile, together with the two null checks around the lock in Instance, ensures that
        /// concurrent first calls create only one MainFrame.
        /// </summary>
        private static volatile MainFrame instance;
        private static object syncRoot = new Object();

        // Keep track of soft key
        private SoftKeyDef _skLeft;
        /// <summary>
        /// Both definitions hold the text, enabled flag and handler stored by SetSoftKey, which
        /// EventHandler runs on button-down events.
        /// </summary>
        private SoftKeyDef _skRight;

        // Interface to UI from which most services inheritted.
        IMainViewModel _vm;

        // External comms proxies
        RemoteDisplayProxy _rdp;

        // State used for dynamic visibility of buttons.
        private UIEngine.UIEngine _uie;

        // Sound playing
        private SoundPlayer _soundPlayer;

        /// <summary>
        /// Last value passed to EnableFunctionButtons; it starts as false.
        /// </summary>
        bool functionButtonHistory;

        public static MainFrame Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new MainFrame();
                    }
                }
                return instance;
            }
        }

        public void SetViewModel(IMainViewModel viewModel)
        {
            _vm = viewModel;
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to get a MainFrame; _vm stays
        /// null until SetViewModel is called.
        /// </summary>
        private MainFrame()
        {
            _skLeft = new SoftKeyDef();
            _skRight = new SoftKeyDef();
            _soundPlayer = new SoundPlayer();

            _uie = UIEngine.UIEngine.Instance;
            _rdp = RemoteDisplayProxy.Instance;
        }

        // ***************************************************************************************************************************
        public bool RunningOnTarget()
        {
            bool retval = true;
            // With no view model yet, the method reports true.
            if (_vm != null) retval = _vm.RunningOnTarget();
            return retval;
        }

        public void SetChineseFont(bool _isChinese)
        {
            _vm.SetChineseFont(_isChinese);
        }

        /// <summary>
        /// Each TermSound value picks a Windows media wave file, several values share a file, and
        /// any unlisted value gets the default branch's file. Every branch goes through
        /// PlayIfPresent, so a missing file plays nothing.
        /// </summary>
        public void PlaySound(TermSound soundType)
        {
            switch (soundType)
            {
                case TermSound.EDIT_OK:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Startup.wav";
                    PlayIfPresent();
                    break;

                case TermSound.EDIT_ERROR:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Startup.wav";
                    PlayIfPresent();
                    break;

                case TermSound.EDIT_CORRECTION:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Default.wav";
                    PlayIfPresent();
                    break;

                case TermSound.WAKEUP:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Startup.wav";
                    PlayIfPresent();
                    break;

                case TermSound.SUCCESS:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Information Bar.wav";
                    PlayIfPresent();
                    break;

                case TermSound.BUTTON_PRESS:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Navigation Start.wav";
                    PlayIfPresent();
                    break;

                case TermSound.ERROR:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Critical Stop.wav";
                    PlayIfPresent();
                    break;

                case TermSound.MODE_SELECT:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Minimize.wav";
                    PlayIfPresent();
                    break;

                case TermSound.WARNING:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Ding.wav";
                    PlayIfPresent();
                    break;

                default:
                    _soundPlayer.SoundLocation = @"c:\windows\media\Windows Pop-up Blocked.wav";
                    PlayIfPresent();
                    break;
            }
        }

        /// <summary>
        /// Plays the selected sound only when its file exists: asynchronous play of a missing
        /// file fails on a worker thread (under Mono that ends the program).
        /// </summary>
        private void PlayIfPresent()
        {
            if (System.IO.File.Exists(_soundPlayer.SoundLocation))
                _soundPlayer.Play();
        }

        /// <summary>
        /// Returns true only when the mode button is enabled and not already active; an enabled
        /// button that is already active gives false.
        /// </summary>
        public bool ModeButtonValid(int buttonNum)
        {
            bool retVal = false;
            if (_vm.GetModeButtonEnabled(buttonNum))
            {
                // Do not enable button while already in that mode.
                if (!_vm.GetModeButtonActive(buttonNum))
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        public void SetButtonsForAspDsp()
        {
            // SetButtonsForAspDsp switches on the green up/down arrows and SetButtonsForLoadEject
            // the blue ones, and ButtonManager then sets up the rest.
            this.UpDownButtonsBlue = false;
            ButtonManager.Instance.SetButtonsForAspDsp();
        }
        public void SetButtonsForLoadEject()
        {
            this.UpDownButtonsBlue = true;
            ButtonManager.Instance.SetButtonsForLoadEject();
        }


        /// <summary>
        /// Set the frame to display the requested content.
        /// </summary>
        public void SetContentViewModel(object viewModel)
        {
            // The key legends are reset on every content change, so a frame that uses different
            // legends must set them again after it is shown.
            _vm.SetContentViewModel(viewModel);
            _vm.SetKeyLegends(Properties.Resources.PID_KY_ENTER,
                Properties.Resources.PID_KY_DEL, Properties.Resources.PID_KY_COPY);
        }

        /// <summary>
        /// Perform common tasks required to present help info.
        /// Tasks are technology dependent and are typically done
        /// in common code (time consuming otherwise).
        /// </summary>
        public void EnterPopupWindow()
        {
            _vm.EnterPopupWindow();
        }

        /// <summary>
        /// Sets the display mode for popups. The mode
        /// affects the appearance of the main frame for any popup windows.
        /// </summary>
        /// <param name="mode">display MODE constant</param>
        public void SetPopupMode(int mode)
        {
            _vm.SetPopupMode(mode);
        }

        /// <summary>
        /// Called to clean up after entering popup
        /// </summary>
        public void ExitPopupWindow()
        {
            _vm.ExitPopupWindow();
        }

        /// <summary>
        /// Shading area dedicated for main message
        /// </summary>
        public void ShowSplash()
        {
            _vm.SplashMode = true;
        }

        /// <summary>
        /// Hide the Splash frame
        /// </summary>
        public void HideSplash()
        {
            _vm.SplashMode = false;
        }

        public bool UseKeypad { get { return _vm.UseKeypad; } set { _vm.UseKeypad = value; } }
        public bool KeypadOn { get { return _vm.KeypadOn; } set { _vm.KeypadOn = value; } }

        public bool SidePadImageOn { get { return _vm.SidePadImageOn; } set { _vm.SidePadImageOn = value; } }
        public string SidePadImageName { get { return _vm.SidePadImageName; } set { _vm.SidePadImageName = value; } }
        public string SidePadImageLabel { get { return _vm.SidePadImageLabel; } set { _vm.SidePadImageLabel = value; } }

        public string AppTitle { get { return _vm.AppTitle; } set { _vm.AppTitle = value; } }

        public string VolumeRange { get { return _vm.VolumeRange; } set { _vm.VolumeRange = value; } }
        public string UserID { get { return _vm.UserId; } set { _vm.UserId = value; } } 
        public string Title { get { return _vm.Title; } set { _vm.Title = value; } }
        public string Subtitle { get { return _vm.Subtitle; } set { _vm.Subtitle = value; } }
        public string EditText { get { return _vm.EditText; } set { _vm.EditText = value; } }

        public string ClockText { get { return _vm.ClockText; } set { _vm.ClockText = value; } }
        public bool ShowClock { get { return _vm.ClockOn; } set { _vm.ClockOn = value; } }

        /// <summary>
        /// Stores the definition for EventHandler and updates the view model. Null or empty text
        /// hides the key whatever the enabled flag is, and the handler is still stored.
        /// </summary>
        public void SetSoftKey(SoftKey key, string keyText, SoftKeyHandler handler, bool enabled)
        {
            switch (key)
            {
                case SoftKey.LEFT:
                    _skLeft.Enabled = enabled;
                    _vm.SKLeftEnabled = enabled;
                    _skLeft.Text = keyText;
                    _skLeft.Handler = handler;
                    if ((_skLeft.Text == null) || (_skLeft.Text.Length == 0))
                    {
                        _vm.SKLeftText = "";
                        _vm.SKLeftOn = false;
                    }
                    else
                    {
                        _vm.SKLeftText = _skLeft.Text;
                        _vm.SKLeftOn = true;
                    }
                    break;
                case SoftKey.RIGHT:
                    // The right key's graphic is switched off on every set, so
                    // EnableRightSKGraphic has to be called afterwards; the left key's graphic is
                    // not touched here.
                    _vm.SKRightGraphicOn = false;
                    _skRight.Enabled = enabled;
                    _vm.SKRightEnabled = enabled;
                    _skRight.Text = keyText;
                    _skRight.Handler = handler;
                    if ((_skRight.Text == null) || (_skRight.Text.Length == 0))
                    {
                        _vm.SKRightText = "";
                        _vm.SKRightOn = false;
                    }
                    else
                    {
                        _vm.SKRightText = _skRight.Text;
                        _vm.SKRightOn = true;
                    }
                    break;
            }
        } // SetSoftKey

        public void ClearSoftKey(SoftKey key)
        {
            // Empty text hides the key, and the null handler makes FireHandler run nothing.
            SetSoftKey(key, "", null, false);
        }

        /// <summary>
        /// Changes only whether the key is enabled; its text and handler stay, so a disabled key
        /// remains visible.
        /// </summary>
        public void EnableSoftKey(SoftKey key, bool enabled)
        {
            switch (key)
            {
                case SoftKey.LEFT:
                    _skLeft.Enabled = enabled;
                    _vm.SKLeftEnabled = enabled;
                    break;
                case SoftKey.RIGHT:
                    _skRight.Enabled = enabled;
                    _vm.SKRightEnabled = enabled;
                    break;
            }
        }

        public void EnableRightSKGraphic()
        {
            _vm.SKRightGraphicOn = true;
        }

        public void EnableLeftSKGraphic()
        {
            _vm.SKLeftGraphicOn = true;
        }

        public bool ModeFlash { get; set; }

        // For runnign and config modes, certain user options like volume sequence are displayed as icons.
        public void OptionIconsOn(bool onOff)
        {
            _vm.OptionIconsOn(onOff);
        }

        public void ClearOptionIcons()
        {
            _vm.ClearOptionIcons();
            // Also clears the title icon, where the lock is shown.
            _vm.TitleIconURI = null;
            _rdp.ClearOptionIcons();
        }

        private void AddOptionIconPath(string imagePathname)
        {
            _vm.AddOptionIcon(imagePathname);
        }

        /// <summary>
        /// After the local change, every icon, LOCKED included, is also sent to the remote display
        /// proxy.
        /// </summary>
        public void AddOptionIcon(OptionIcon icon)
        {
            switch (icon)
            {
                case OptionIcon.BLOWOUT_OFF:
                    AddOptionIconPath(OPTION_ICON_BLOWOUT_OFF_IMGFILE);
                    break;
                case OptionIcon.MIX:
                    AddOptionIconPath(OPTION_ICON_MIX_IMGFILE);
                    break;
                case OptionIcon.VOL_SEQ:
                    AddOptionIconPath(OPTION_ICON_VOL_SEQ_IMGFILE);
                    break;
                case OptionIcon.AUTO_PACE:
                    AddOptionIconPath(OPTION_ICON_AUTO_PACE_IMGFILE);
                    break;
                case OptionIcon.LOCKED:
                    // The lock goes to the title icon, not to the row of option icons.
                    _vm.TitleIconURI = ICON_LOCK_BLUE_IMGFILE;
                    break;
            }
            _rdp.AddOptionIcon(icon);
        }

        private bool UpButtonEnabled { get { return _vm.UpButtonEnabled; } set { _vm.UpButtonEnabled = value; } }
        private bool DownButtonEnabled { get { return _vm.DownButtonEnabled; } set { _vm.DownButtonEnabled = value; } }

        /// <summary>
        /// Write-only: true switches on the blue up/down images and false the green ones; neither
        /// branch sets the other colour's flags.
        /// </summary>
        private bool UpDownButtonsBlue
        {
            set
            {
                if (value) 
                {
                    _vm.UpBlueButtonOn = true;
                    _vm.DownBlueButtonOn = true;
                } 
                else 
                {
                    _vm.UpGreenButtonOn = true;
                    _vm.DownGreenButtonOn = true;
                }
            }
        }

        public bool GetUpButtonEnabled()
        {
            return this.UpButtonEnabled;
        }

        public bool GetDownButtonEnabled()
        {
            return this.DownButtonEnabled;
        }
        /// <summary>
        /// Sets the view model buttons and the remote indicators together so that both show the
        /// same state.
        /// </summary>
        public void SetUpDownButtonEnable(bool up, bool down)
        {
            this.UpButtonEnabled = up;
            this.DownButtonEnabled = down;
            _rdp.SetUpDownIndicators(up, down);
        }

        public bool UpButtonActive
        {
            get
            {
                return this.UpButtonEnabled;
            }
            set
            {
                this.UpButtonEnabled = value;
                // The remote call takes both directions, so the current down state is sent along
                // with the new up state.
                _rdp.SetUpDownIndicators(this.UpButtonEnabled, this.DownButtonEnabled);
            }
        }

        public bool TipActionEnabled { get { return _vm.TipActionEnabled; } set { _vm.TipActionEnabled = value; } }
        public bool SetupButtonEnabled { get { return _vm.SetupButtonEnabled;  } set { _vm.SetupButtonEnabled = value; } }
        public bool HelpButtonEnabled { get { return _vm.HelpButtonEnabled;  } set { _vm.HelpButtonEnabled = value; } }

        /*********** Function/Mode Button Related Implementation ***********************************/

        //
        // Designed for runtime changes. Triggers the button images to change.
        //
        public void SetModeButtonBaseImage(int buttonNum, string image)
        {
            _vm.SetModeButtonBaseImage(buttonNum, image);
        }

        public void SetModeButtonValid(int buttonNum, bool isValid)
        {
            _vm.SetModeButtonValid(buttonNum, isValid);
        }

        public void SetModeButtonActive(int buttonNum, bool isActive)
        {
            _vm.SetModeButtonActive(buttonNum, isActive);
        }

        public bool GetModeButtonActive(int buttonNum)
        {
            return _vm.GetModeButtonActive(buttonNum);
        }

        /// <summary>
        /// Returns the previous overall state so a caller can disable the buttons and later restore
        /// them, for example prev = EnableFunctionButtons(false); ... EnableFunctionButtons(prev).
        /// </summary>
        public bool EnableFunctionButtons(bool areEnabled)
        {
            bool tmp = this.functionButtonHistory;

            // Enable or disable mode buttons
            _vm.EnableAllModeButtons(areEnabled);

            // Update thumbscroll/setup/help buttons
            this.TipActionEnabled = areEnabled;
            this.SetupButtonEnabled = areEnabled;
            this.HelpButtonEnabled = areEnabled;
            this.functionButtonHistory = areEnabled;
            return tmp;
        }

        /// <summary>
        /// Returns the stored value rather than reading the view model; EnableFunctionButton calls
        /// for single buttons do not change it.
        /// </summary>
        public bool GetFunctionButtonEnable()
        {
            return this.functionButtonHistory;
        }

        public void EnableFunctionButton(int buttonNumber, bool isEnabled)
        {
            _vm.SetModeButtonEnabled(buttonNumber, isEnabled);
        }


        // Control over running state of the application.
        // Must support termination, suspension-resume & restart
        public void SuspendApplication()
        {
            _vm.SuspendApplication();
        }

        public void ExitApplication(bool suspendRestarts)
        {
            _vm.ExitApplication(suspendRestarts);
        }

        public void ShutdownSystem()
        {
            _vm.ShutdownSystem();
        }

        public void RestartApplication()
        {
            _vm.RestartApplication();
        }

        public bool EventHandler(UIEvent uiEvent)
        {
            // Soft key events return FireHandler's result, which SoftKeyDef always gives as true,
            // so a press counts as handled even when the key is disabled or has no handler. All
            // other events return false.
            bool retStatus = true;
            switch (uiEvent.EventCode)
            {
                case UIEventCode.BT_LEFT_DOWN:
                    retStatus = this._skLeft.FireHandler();
                    break;

                case UIEventCode.BT_RIGHT_DOWN:
                    retStatus = this._skRight.FireHandler();
                    break;

                case UIEventCode.COMP_UPDATE:
                    retStatus = false;  // We don't do anything with timer events. Reentry does that.
                    break;

                default:
                    retStatus = false;
                    break;
            }
            return retStatus;
        }
    }
}
