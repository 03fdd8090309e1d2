/*
 * Builds a fixed 1024 by 684 pixel terminal screen in code and lets the terminal drive it through
 * the IMainViewModel members. The constructor lays out the controls through the Build methods,
 * then sets the starting state through the same properties the terminal uses. Run attaches the
 * terminal and starts a timer. Each tick runs the terminal's connection and update passes, then
 * restarts the timer unless the window is closing. Each property or setter stores its state in a
 * field and repaints the affected controls through one of the Update helpers. Button clicks go
 * back to the terminal as command ids through PostId.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// The terminal window (IMainViewModel): status bar, title area, mode buttons, content area,
    /// keypad, Up/Down, tip, setup and help buttons and the soft keys. Every button hands its
    /// command id to the terminal; touching a row or field of a panel posts the element select
    /// event with its index. A timer on the UI thread runs the terminal.
    /// </summary>
    public class MainWindow : Form, IMainViewModel
    {
        /// <summary>
        /// Sizes the four per-button state arrays and the mode column. Buttons sit at 52 pixel
        /// steps, so the last of the ten starts at 9 × 52 = 468 and ends at 518 inside the 522
        /// pixel column.
        /// </summary>
        public const int MODE_BUTTON_COUNT = 10;
        /// <summary>
        /// Also passed to the terminal on every tick as the elapsed time, so the terminal's timing
        /// assumes each tick is one period apart.
        /// </summary>
        public const int UPDATE_PERIOD_MS = UIAppConstants.EVENT_INTERVAL_MS;

        /// <summary>
        /// Used by UpdateFrame only while a popup is shown. The colour shows as the 3 pixel padding
        /// border of the content frame around the white content host.
        /// </summary>
        private static readonly Color FrameNormal = Color.SteelBlue;
        private static readonly Color FrameHelp = Color.SeaGreen;
        private static readonly Color FrameWarning = Color.DarkOrange;

        private PipetteTerminalMain _terminal;
        private Timer _timer;
        /// <summary>
        /// ShutdownTimers sets _timersShutdown and OnFormClosing sets _closing. Either one stops
        /// OnTimerTick from restarting the timer, and _closing also keeps ExitApplication from
        /// calling Close a second time.
        /// </summary>
        private bool _timersShutdown;
        private bool _closing;

        private Label _status1, _status2, _status3, _status4, _clock;
        private PictureBox _commIcon, _batteryIcon, _chargeIcon, _titleIcon;
        private Label _title, _subtitle, _userId, _volumeRange, _editText;
        private FlowLayoutPanel _optionIcons;
        private Panel _contentFrame, _contentHost, _keypad, _sidePad, _splash, _modeColumn;
        private PictureBox _sidePadImage, _splashImage;
        private Label _sidePadLabel, _splashLabel;
        private Button _setupButton, _helpButton, _tipButton, _tipLoadButton, _tipEjectButton, _upButton, _downButton;
        private Button _skLeft, _skRight;
        private Button _keyEnter, _keyDelete, _keyEscape;
        private Button[] _modeButtons = new Button[MODE_BUTTON_COUNT];

        /// <summary>
        /// Indexed 0 to MODE_BUTTON_COUNT - 1 and combined in UpdateModeButton. _modeValid starts
        /// all false, so every mode button stays disabled until the terminal marks it valid, even
        /// though the constructor enables all of them.
        /// </summary>
        private string[] _modeBaseImage = new string[MODE_BUTTON_COUNT];
        private bool[] _modeValid = new bool[MODE_BUTTON_COUNT];
        private bool[] _modeEnabled = new bool[MODE_BUTTON_COUNT];
        private bool[] _modeActive = new bool[MODE_BUTTON_COUNT];

        /// <summary>
        /// _contentViewModel is the panel in the content host now. The two before-popup fields hold
        /// what the outermost popup covered. _list is the last SetupListPanel shown that is not a
        /// PipettePanel, and its title is given to text entries.
        /// </summary>
        private object _contentViewModel, _contentBeforePopup;
        private SetupListPanel _list;
        private string _titleBeforePopup, _appTitle, _commIconURI, _batteryIconURI, _chargeIconURI, _titleIconURI;
        private string _sidePadImageName, _sidePadImageLabel;
        private bool _useKeypad, _keypadOn, _sidePadImageOn, _splashMode, _clockOn;
        private bool _upEnabled, _upBlue, _upGreen, _downEnabled, _downBlue, _downGreen;
        private bool _skLeftOn, _skRightOn, _skLeftEnabled, _skRightEnabled, _skLeftGraphicOn, _skRightGraphicOn;
        private bool _tipActionEnabled, _setupEnabled, _helpEnabled;
        private bool _inPopup;
        private int _popupMode;
        private Font _baseFont;

        public MainWindow()
        {
            // Kept so SetChineseFont can switch back to it, and so the larger header fonts share
            // its family.
            _baseFont = new Font(FontFamily.GenericSansSerif, 10f);
            Font = _baseFont;
            Text = "";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            // Every control below is placed at absolute pixel bounds inside this client size, so
            // changing it means moving them all.
            ClientSize = new Size(1024, 684);
            BackColor = Color.White;

            // The keypad and side pad share the same bounds, and so do the mode column and splash
            // panel. Only their visibility decides which of each pair is seen.
            BuildStatusBar();
            BuildHeader();
            BuildModeButtons();
            BuildContent();
            BuildKeypad();
            BuildRightButtons();
            BuildSoftKeys();

            // Each button is repainted once so its enabled state and colours match the arrays from
            // the start.
            for (int i = 0; i < MODE_BUTTON_COUNT; i++)
            {
                _modeEnabled[i] = true;
                UpdateModeButton(i);
            }
            // These go through the properties so the Update helpers apply them. With _inPopup
            // still false, ExitPopupWindow only resets the popup mode and paints the frame white.
            KeypadOn = false;
            SidePadImageOn = false;
            ClockOn = false;
            SKLeftOn = false;
            SKRightOn = false;
            UpButtonEnabled = false;
            DownButtonEnabled = false;
            // Setting green clears blue, so Up and Down start light green but disabled until the
            // terminal enables them.
            UpGreenButtonOn = true;
            DownGreenButtonOn = true;
            OptionIconsOn(false);
            ExitPopupWindow();

            FormClosing += OnFormClosing;
        }

        #region Terminal

        /// <summary>
        /// Attaches the started terminal and starts the timer that runs it on the UI thread.
        /// </summary>
        public void Run(PipetteTerminalMain terminal)
        {
            _terminal = terminal;
            // This is a Windows Forms timer, so OnTimerTick runs on the UI thread and can touch
            // the controls directly.
            _timer = new Timer();
            _timer.Interval = UPDATE_PERIOD_MS;
            _timer.Tick += OnTimerTick;
            _timer.Start();
        }

        public PipetteTerminalMain Terminal
        {
            get { return _terminal; }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // The timer is held while the terminal runs: a connection pass may block for
            // seconds or show a modal dialog, whose message loop would tick again.
            _timer.Stop();
            // The connection pass runs first, then the screen update, both told that one period
            // has passed.
            _terminal.UpdateConnectionStatus((uint)UPDATE_PERIOD_MS);
            _terminal.Update(UPDATE_PERIOD_MS);
            // ExitApplication calls Close, which raises FormClosing and sets _closing. The check
            // just below then leaves the timer stopped.
            if (_terminal.ConnectionWaitExit())
            {
                ExitApplication(false);
            }
            if (!_timersShutdown && !_closing)
            {
                _timer.Start();
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Set before the terminal shuts down, so any ExitApplication call made during shutdown
            // does not call Close again.
            _closing = true;
            ShutdownTimers();
            if (_terminal != null)
            {
                // Runs after the timer is stopped, so no tick can drive the terminal while it
                // shuts down.
                _terminal.Shutdown();
            }
        }

        /// <summary>
        /// Clicks that come before Run attaches a terminal are dropped.
        /// </summary>
        internal void PostId(string commandId)
        {
            if (_terminal != null)
                _terminal.PostTouchEventId(commandId);
        }

        /// <summary>
        /// The index is the row or field touched in the panel, sent as the argument of the element
        /// select event.
        /// </summary>
        internal void PostElementSelect(int index)
        {
            if (_terminal != null)
                _terminal.PostTouchEvent(UIEventCode.ELEMENT_SELECT, index);
        }

        #endregion

        #region Layout

        /// <summary>
        /// AutoEllipsis cuts text that does not fit with an ellipsis, so long status or title text
        /// never spills past the fixed bounds.
        /// </summary>
        private static Label NewLabel(Control parent, int x, int y, int w, int h, ContentAlignment align)
        {
            Label label = new Label();
            label.SetBounds(x, y, w, h);
            label.TextAlign = align;
            label.AutoEllipsis = true;
            parent.Controls.Add(label);
            return label;
        }

        private static PictureBox NewPicture(Control parent, int x, int y, int w, int h)
        {
            PictureBox picture = new PictureBox();
            picture.SetBounds(x, y, w, h);
            // Zoom scales each icon to fit its box while keeping its aspect ratio.
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            parent.Controls.Add(picture);
            return picture;
        }

        /// <summary>A flat button on <paramref name="parent"/> that posts its command id when clicked.</summary>
        internal Button NewButton(Control parent, string text, int x, int y, int w, int h, string commandId)
        {
            Button button = new Button();
            button.SetBounds(x, y, w, h);
            button.Text = text;
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = Color.Gainsboro;
            // A null id adds no click handler. Up and Down pass null and post their own press and
            // release ids instead.
            if (commandId != null)
                button.Click += delegate { PostId(commandId); };
            parent.Controls.Add(button);
            return button;
        }

        private void BuildStatusBar()
        {
            Panel bar = new Panel();
            bar.SetBounds(0, 0, 1024, 26);
            bar.BackColor = Color.FromArgb(40, 40, 40);
            bar.ForeColor = Color.White;
            Controls.Add(bar);
            _status1 = NewLabel(bar, 4, 0, 230, 26, ContentAlignment.MiddleLeft);
            _status2 = NewLabel(bar, 236, 0, 230, 26, ContentAlignment.MiddleLeft);
            _status3 = NewLabel(bar, 468, 0, 250, 26, ContentAlignment.MiddleLeft);
            _status4 = NewLabel(bar, 720, 0, 130, 26, ContentAlignment.MiddleLeft);
            // Tapping the connection status posts SM_EXIT; three taps while waiting for the
            // instrument end the program.
            _status3.Click += delegate { PostId("SM_EXIT"); };
            _commIcon = NewPicture(bar, 852, 3, 20, 20);
            _batteryIcon = NewPicture(bar, 876, 3, 20, 20);
            _chargeIcon = NewPicture(bar, 900, 3, 20, 20);
            _clock = NewLabel(bar, 924, 0, 96, 26, ContentAlignment.MiddleRight);
        }

        private void BuildHeader()
        {
            Panel header = new Panel();
            header.SetBounds(0, 26, 1024, 62);
            header.BackColor = Color.AliceBlue;
            Controls.Add(header);
            _titleIcon = NewPicture(header, 124, 8, 32, 32);
            _title = NewLabel(header, 160, 2, 420, 32, ContentAlignment.MiddleLeft);
            _title.Font = new Font(_baseFont.FontFamily, 16f, FontStyle.Bold);
            _subtitle = NewLabel(header, 160, 34, 420, 26, ContentAlignment.MiddleLeft);
            _editText = NewLabel(header, 584, 2, 200, 32, ContentAlignment.MiddleCenter);
            _editText.Font = new Font(_baseFont.FontFamily, 14f, FontStyle.Bold);
            _optionIcons = new FlowLayoutPanel();
            _optionIcons.SetBounds(584, 34, 200, 26);
            header.Controls.Add(_optionIcons);
            _userId = NewLabel(header, 788, 2, 232, 28, ContentAlignment.MiddleRight);
            _volumeRange = NewLabel(header, 788, 32, 232, 28, ContentAlignment.MiddleRight);
        }

        private void BuildModeButtons()
        {
            _modeColumn = new Panel();
            _modeColumn.SetBounds(4, 92, 116, 522);
            Controls.Add(_modeColumn);
            for (int i = 0; i < MODE_BUTTON_COUNT; i++)
            {
                // Button i posts "MS_" + (i + 1). For example, the top button posts MS_1 and the
                // tenth posts MS_10.
                _modeButtons[i] = NewButton(_modeColumn, "", 0, i * 52, 116, 50, "MS_" + (i + 1));
                _modeButtons[i].ImageAlign = ContentAlignment.MiddleCenter;
            }

            // Covers the mode column exactly. UpdateSplash shows either the splash or the column,
            // never both.
            _splash = new Panel();
            _splash.SetBounds(4, 92, 116, 522);
            _splash.BackColor = Color.SteelBlue;
            _splash.Visible = false;
            Controls.Add(_splash);
            _splashImage = NewPicture(_splash, 8, 8, 100, 100);
            _splashLabel = NewLabel(_splash, 0, 116, 116, 200, ContentAlignment.TopCenter);
            _splashLabel.ForeColor = Color.White;
            _splashLabel.Font = new Font(_baseFont.FontFamily, 12f, FontStyle.Bold);
        }

        private void BuildContent()
        {
            _contentFrame = new Panel();
            _contentFrame.SetBounds(124, 92, 560, 522);
            _contentFrame.Padding = new Padding(3);
            Controls.Add(_contentFrame);
            _contentHost = new Panel();
            _contentHost.Dock = DockStyle.Fill;
            _contentHost.BackColor = Color.White;
            _contentFrame.Controls.Add(_contentHost);
        }

        private void BuildKeypad()
        {
            _keypad = new Panel();
            _keypad.SetBounds(688, 92, 216, 522);
            Controls.Add(_keypad);
            // The digits are laid out in keypad order. Position comes from the index: "5" is i =
            // 4, giving x = (4 % 3) × 54 = 54 and y = (4 / 3) × 54 = 54.
            string[] digits = { "7", "8", "9", "4", "5", "6", "1", "2", "3" };
            for (int i = 0; i < digits.Length; i++)
            {
                NewButton(_keypad, digits[i], (i % 3) * 54, (i / 3) * 54, 52, 52, "KP_" + digits[i]);
            }
            NewButton(_keypad, "0", 0, 162, 106, 52, "KP_0");
            NewButton(_keypad, ".", 108, 162, 52, 52, "KP_DOT");
            // These start with no text. SetKeyLegends fills in their language-dependent legends
            // later.
            _keyEscape = NewButton(_keypad, "", 162, 0, 54, 52, "KP_ESC");
            _keyDelete = NewButton(_keypad, "", 162, 54, 54, 52, "KP_DEL");
            _keyEnter = NewButton(_keypad, "", 162, 108, 54, 106, "KP_ENT");
            NewButton(_keypad, "-", 0, 230, 52, 52, "BT_SDEC");
            NewButton(_keypad, "+", 54, 230, 52, 52, "BT_SINC");
            NewButton(_keypad, "--", 108, 230, 52, 52, "BT_BDEC");
            NewButton(_keypad, "++", 162, 230, 54, 52, "BT_BINC");
            NewButton(_keypad, "<", 0, 284, 52, 52, "KB_CB");
            NewButton(_keypad, ">", 54, 284, 52, 52, "KB_CF");
            NewButton(_keypad, "OK", 108, 284, 108, 52, "ED_VALID");

            // Lies over the keypad. UpdatePads shows it only while the keypad is off.
            _sidePad = new Panel();
            _sidePad.SetBounds(688, 92, 216, 522);
            Controls.Add(_sidePad);
            _sidePadImage = NewPicture(_sidePad, 8, 8, 200, 200);
            _sidePadLabel = NewLabel(_sidePad, 0, 212, 216, 60, ContentAlignment.TopCenter);
        }

        private void BuildRightButtons()
        {
            _setupButton = NewButton(this, "Setup", 908, 92, 112, 50, "BT_SETUP");
            _helpButton = NewButton(this, "Help", 908, 146, 112, 50, "BT_HELP");
            _tipButton = NewButton(this, "Tip", 908, 200, 112, 50, "BT_TIP");
            _tipLoadButton = NewButton(this, "Tip load", 908, 254, 112, 50, "BT_TIP_LOAD");
            _tipEjectButton = NewButton(this, "Tip eject", 908, 308, 112, 50, "BT_TIP_EJECT");
            // Up and Down post a press and a release, as the instrument's buttons do.
            _upButton = NewButton(this, "\u25B2", 908, 380, 112, 110, null);
            _upButton.MouseDown += delegate { PostId("BT_ASP_DOWN"); };
            _upButton.MouseUp += delegate { PostId("BT_ASP_UP"); };
            _downButton = NewButton(this, "\u25BC", 908, 504, 112, 110, null);
            _downButton.MouseDown += delegate { PostId("BT_DSP_DOWN"); };
            _downButton.MouseUp += delegate { PostId("BT_DSP_UP"); };
        }

        private void BuildSoftKeys()
        {
            _skLeft = NewButton(this, "", 124, 620, 220, 56, "SK_LEFT");
            _skRight = NewButton(this, "", 464, 620, 220, 56, "SK_RIGHT");
        }

        private void UpdateModeButton(int i)
        {
            Button button = _modeButtons[i];
            string baseName = _modeBaseImage[i];
            // Loads the base name with ".png" added. If no image comes back, the file name part is
            // shown as text instead. For example, base "modes/Reverse" shows "Reverse". An empty
            // base shows neither image nor text.
            Image image = string.IsNullOrEmpty(baseName) ? null : ViewImages.Load(baseName + ".png");
            button.Image = image;
            button.Text = (image == null && !string.IsNullOrEmpty(baseName)) ? Path.GetFileName(baseName) : "";
            // A button is clickable only when it is both enabled and valid. The active flag
            // changes only its colours.
            button.Enabled = _modeEnabled[i] && _modeValid[i];
            button.BackColor = _modeActive[i] ? Color.SteelBlue : Color.Gainsboro;
            button.ForeColor = _modeActive[i] ? Color.White : Color.Black;
        }

        private void UpdateUpDown()
        {
            _upButton.Enabled = _upEnabled;
            // Blue takes priority over green. With neither set, the button is gray.
            _upButton.BackColor = _upBlue ? Color.LightSkyBlue : (_upGreen ? Color.LightGreen : Color.Gainsboro);
            _downButton.Enabled = _downEnabled;
            _downButton.BackColor = _downBlue ? Color.LightSkyBlue : (_downGreen ? Color.LightGreen : Color.Gainsboro);
        }

        private void UpdateSoftKeys()
        {
            _skLeft.Visible = _skLeftOn;
            _skLeft.Enabled = _skLeftEnabled;
            _skRight.Visible = _skRightOn;
            _skRight.Enabled = _skRightEnabled;
        }

        private void UpdatePads()
        {
            _keypad.Visible = _keypadOn;
            // The keypad wins when both are asked for. Turning the keypad off brings back the side
            // pad image if SidePadImageOn is still set.
            _sidePad.Visible = _sidePadImageOn && !_keypadOn;
        }

        private void UpdateSplash()
        {
            // Also refreshes the splash label and image from AppTitle and TitleIconURI. Those
            // setters call this method, so the splash stays current even while hidden.
            _splash.Visible = _splashMode;
            _modeColumn.Visible = !_splashMode;
            _splashLabel.Text = _appTitle;
            _splashImage.Image = ViewImages.Load(_titleIconURI);
        }

        private void UpdateFunctionButtons()
        {
            _tipButton.Enabled = _tipActionEnabled;
            _tipLoadButton.Enabled = _tipActionEnabled;
            _tipEjectButton.Enabled = _tipActionEnabled;
            _setupButton.Enabled = _setupEnabled;
            _helpButton.Enabled = _helpEnabled;
        }

        private void UpdateFrame()
        {
            // Outside a popup the frame is white. Inside one, MODE_HELP gives green, MODE_WARNING
            // gives orange, and any other mode gives steel blue.
            if (!_inPopup)
                _contentFrame.BackColor = Color.White;
            else if (_popupMode == MainFrame.MODE_HELP)
                _contentFrame.BackColor = FrameHelp;
            else if (_popupMode == MainFrame.MODE_WARNING)
                _contentFrame.BackColor = FrameWarning;
            else
                _contentFrame.BackColor = FrameNormal;
        }

        #endregion

        #region IMainViewModel

        public string StatusText1 { get { return _status1.Text; } set { _status1.Text = value; } }
        public string StatusText2 { get { return _status2.Text; } set { _status2.Text = value; } }
        public string StatusText3 { get { return _status3.Text; } set { _status3.Text = value; } }
        public string StatusText4 { get { return _status4.Text; } set { _status4.Text = value; } }

        public string AppTitle
        {
            get { return _appTitle; }
            // Also sets the window caption and the splash label.
            set { _appTitle = value; Text = value; UpdateSplash(); }
        }

        /// <summary>
        /// Stops the timer for good. A tick already running sees _timersShutdown and does not
        /// restart it.
        /// </summary>
        public void ShutdownTimers()
        {
            _timersShutdown = true;
            if (_timer != null)
                _timer.Stop();
        }

        public string VolumeRange { get { return _volumeRange.Text; } set { _volumeRange.Text = value; } }
        public string UserId { get { return _userId.Text; } set { _userId.Text = value; } }

        public bool IsActive()
        {
            // True only while this form is the application's active form. A modal dialog opened
            // from the terminal makes it false.
            return Form.ActiveForm == this;
        }

        public string Title { get { return _title.Text; } set { _title.Text = value; } }
        public string Subtitle { get { return _subtitle.Text; } set { _subtitle.Text = value; } }
        public string EditText { get { return _editText.Text; } set { _editText.Text = value; } }
        public string SKLeftText { get { return _skLeft.Text; } set { _skLeft.Text = value; } }
        public string SKRightText { get { return _skRight.Text; } set { _skRight.Text = value; } }

        public bool SKRightOn { get { return _skRightOn; } set { _skRightOn = value; UpdateSoftKeys(); } }
        public bool SKLeftOn { get { return _skLeftOn; } set { _skLeftOn = value; UpdateSoftKeys(); } }
        public bool SKRightEnabled { get { return _skRightEnabled; } set { _skRightEnabled = value; UpdateSoftKeys(); } }
        public bool SKLeftEnabled { get { return _skLeftEnabled; } set { _skLeftEnabled = value; UpdateSoftKeys(); } }

        /// <summary>
        /// Stored only. Showing the keypad is done through KeypadOn.
        /// </summary>
        public bool UseKeypad { get { return _useKeypad; } set { _useKeypad = value; } }
        public bool KeypadOn { get { return _keypadOn; } set { _keypadOn = value; UpdatePads(); } }
        public bool SidePadImageOn { get { return _sidePadImageOn; } set { _sidePadImageOn = value; UpdatePads(); } }

        public string SidePadImageName
        {
            get { return _sidePadImageName; }
            set { _sidePadImageName = value; _sidePadImage.Image = ViewImages.Load(value); }
        }

        public string SidePadImageLabel
        {
            get { return _sidePadImageLabel; }
            set { _sidePadImageLabel = value; _sidePadLabel.Text = value; }
        }

        public bool SplashMode { get { return _splashMode; } set { _splashMode = value; UpdateSplash(); } }

        /// <summary>
        /// A popup covers the screen below it: the content and the title shown when the
        /// (outermost) popup opens come back when it closes, as screens that a popup interrupted
        /// show nothing new on their return.
        /// </summary>
        public void EnterPopupWindow()
        {
            // Only the first entry takes the snapshot. Nested popups keep the snapshot from before
            // the outermost one.
            if (!_inPopup)
            {
                _contentBeforePopup = _contentViewModel;
                _titleBeforePopup = Title;
            }
            _inPopup = true;
            UpdateFrame();
        }

        public void SetPopupMode(int mode)
        {
            _popupMode = mode;
            UpdateFrame();
        }

        public void ExitPopupWindow()
        {
            // _inPopup is a flag, not a count, so one exit ends every nesting level and restores
            // the outermost snapshot. The content comes back through SetContentViewModel, which
            // also re-titles a text entry.
            if (_inPopup)
            {
                Title = _titleBeforePopup;
                if (_contentBeforePopup != null)
                    SetContentViewModel(_contentBeforePopup);
            }
            _inPopup = false;
            // Reset so the next popup starts in the normal look unless SetPopupMode is called
            // after EnterPopupWindow.
            _popupMode = MainFrame.MODE_NORMAL;
            UpdateFrame();
        }

        /// <summary>
        /// Shows the panel that is the given view model.
        /// </summary>
        public void SetContentViewModel(object viewModel)
        {
            // A text or number entry shows the title of the list page it is opened from, which
            // that page may set while it shows (the login's INVALID LOGIN before asking again),
            // unless it is a popup that shows a title of its own.
            TextEditPanel edit = viewModel as TextEditPanel;
            // The title is empty when no list page has been shown yet, or when a popup has changed
            // the title from the one it covered. Otherwise it is the last list page's current
            // title. This runs before the same-panel check, so showing the same entry again still
            // refreshes the title.
            if (edit != null)
                edit.Title = (_list == null || (_inPopup && Title != _titleBeforePopup)) ? "" : _list.Title;
            // Showing the panel already in place skips the re-layout.
            if (viewModel == _contentViewModel)
                return;
            _contentViewModel = viewModel;
            // A PipettePanel never becomes the list page whose title text entries take.
            if (viewModel is SetupListPanel && !(viewModel is PipettePanel))
                _list = (SetupListPanel)viewModel;
            _contentHost.SuspendLayout();
            // Clear only removes the old panel without disposing it, so the same panel objects can
            // be shown again later.
            _contentHost.Controls.Clear();
            // A view model that is not a Control leaves the content area empty.
            Control panel = viewModel as Control;
            if (panel != null)
            {
                panel.Dock = DockStyle.Fill;
                _contentHost.Controls.Add(panel);
            }
            _contentHost.ResumeLayout();
        }

        public void OptionIconsOn(bool onOff)
        {
            _optionIcons.Visible = onOff;
        }

        public void ClearOptionIcons()
        {
            _optionIcons.Controls.Clear();
        }

        public void AddOptionIcon(string imagePathname)
        {
            PictureBox icon = new PictureBox();
            icon.Size = new Size(22, 22);
            icon.SizeMode = PictureBoxSizeMode.Zoom;
            // Each icon is added after the existing ones. ClearOptionIcons empties the row before
            // a new set is built.
            icon.Image = ViewImages.Load(imagePathname);
            _optionIcons.Controls.Add(icon);
        }

        public string ClockText { get { return _clock.Text; } set { _clock.Text = value; } }
        public bool ClockOn { get { return _clockOn; } set { _clockOn = value; _clock.Visible = value; } }

        public bool UpButtonEnabled { get { return _upEnabled; } set { _upEnabled = value; UpdateUpDown(); } }

        public bool UpBlueButtonOn
        {
            get { return _upBlue; }
            // Setting one colour true clears the other. Setting it false leaves the other as it
            // is, so both can end up false and the button turns gray.
            set { _upBlue = value; if (value) _upGreen = false; UpdateUpDown(); }
        }

        public bool UpGreenButtonOn
        {
            get { return _upGreen; }
            set { _upGreen = value; if (value) _upBlue = false; UpdateUpDown(); }
        }

        public bool DownButtonEnabled { get { return _downEnabled; } set { _downEnabled = value; UpdateUpDown(); } }

        public bool DownBlueButtonOn
        {
            get { return _downBlue; }
            set { _downBlue = value; if (value) _downGreen = false; UpdateUpDown(); }
        }

        public bool DownGreenButtonOn
        {
            get { return _downGreen; }
            set { _downGreen = value; if (value) _downBlue = false; UpdateUpDown(); }
        }

        public bool TipActionEnabled { get { return _tipActionEnabled; } set { _tipActionEnabled = value; UpdateFunctionButtons(); } }
        public bool SetupButtonEnabled { get { return _setupEnabled; } set { _setupEnabled = value; UpdateFunctionButtons(); } }
        public bool HelpButtonEnabled { get { return _helpEnabled; } set { _helpEnabled = value; UpdateFunctionButtons(); } }

        public bool ModeButtonsEnabled
        {
            // True when any mode button is enabled. Setting it enables or disables all of them.
            get { return Array.IndexOf(_modeEnabled, true) >= 0; }
            set { EnableAllModeButtons(value); }
        }

        public void SetModeButtonBaseImage(int buttonNum, string image)
        {
            // buttonNum must be 0 to MODE_BUTTON_COUNT - 1. Any other value throws
            // IndexOutOfRangeException from the array. The same holds for the other mode button
            // setters and getters.
            _modeBaseImage[buttonNum] = image;
            UpdateModeButton(buttonNum);
        }

        public void SetModeButtonValid(int buttonNum, bool isValid)
        {
            _modeValid[buttonNum] = isValid;
            UpdateModeButton(buttonNum);
        }

        public void SetModeButtonEnabled(int buttonNum, bool isEnabled)
        {
            _modeEnabled[buttonNum] = isEnabled;
            UpdateModeButton(buttonNum);
        }

        public bool GetModeButtonEnabled(int buttonNum)
        {
            return _modeEnabled[buttonNum];
        }

        public void SetModeButtonActive(int buttonNum, bool isActive)
        {
            _modeActive[buttonNum] = isActive;
            UpdateModeButton(buttonNum);
        }

        public bool GetModeButtonActive(int buttonNum)
        {
            return _modeActive[buttonNum];
        }

        public void EnableAllModeButtons(bool areEnabled)
        {
            for (int i = 0; i < MODE_BUTTON_COUNT; i++)
                SetModeButtonEnabled(i, areEnabled);
        }

        public void SuspendApplication()
        {
            WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Closes the window, which shuts the terminal down and ends the program. Nothing
        /// restarts this program by itself, so there are no restarts to suspend.
        /// </summary>
        public void ExitApplication(bool suspendRestarts)
        {
            // During a close already in progress, this does nothing.
            if (!_closing)
                Close();
        }

        /// <summary>
        /// Starts this program again and closes this instance.
        /// </summary>
        public void RestartApplication()
        {
            string exe = Application.ExecutablePath;
            // Under Mono, the exe path is passed, quoted, to the running runtime's own executable.
            // On .NET the exe is started directly. This instance then closes, which shuts down its
            // terminal.
            if (Type.GetType("Mono.Runtime") != null)
                Process.Start(Process.GetCurrentProcess().MainModule.FileName, "\"" + exe + "\"");
            else
                Process.Start(exe);
            ExitApplication(false);
        }

        /// <summary>
        /// Powers the terminal off (the instrument has been put to sleep before this is called),
        /// then closes the program. Off the target only the program closes.
        /// </summary>
        public void ShutdownSystem()
        {
            // "shutdown /s /t 0" asks Windows to power off at once. The window is closed right
            // after, without waiting for it.
            if (RunningOnTarget())
                Process.Start("shutdown", "/s /t 0");
            ExitApplication(true);
        }

        public string CommIconURI
        {
            get { return _commIconURI; }
            set { _commIconURI = value; _commIcon.Image = ViewImages.Load(value); }
        }

        public string BatteryIconURI
        {
            get { return _batteryIconURI; }
            set { _batteryIconURI = value; _batteryIcon.Image = ViewImages.Load(value); }
        }

        public string ChargeIconURI
        {
            get { return _chargeIconURI; }
            set { _chargeIconURI = value; _chargeIcon.Image = ViewImages.Load(value); }
        }

        public bool SKRightGraphicOn { get { return _skRightGraphicOn; } set { _skRightGraphicOn = value; } }
        public bool SKLeftGraphicOn { get { return _skLeftGraphicOn; } set { _skLeftGraphicOn = value; } }

        /// <summary>
        /// The terminal is a Windows tablet; elsewhere (Mono) this is a development run.
        /// </summary>
        public bool RunningOnTarget()
        {
            // True on any NT-based Windows, so a run on a Windows development machine also counts
            // as the target and ShutdownSystem would power it off.
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        public void SetKeyLegends(string enterKeyStr, string deleteKeyStr, string escapeKeyStr)
        {
            _keyEnter.Text = enterKeyStr;
            _keyDelete.Text = deleteKeyStr;
            _keyEscape.Text = escapeKeyStr;
        }

        public string TitleIconURI
        {
            get { return _titleIconURI; }
            set { _titleIconURI = value; _titleIcon.Image = ViewImages.Load(value); UpdateSplash(); }
        }

        public void SetChineseFont(bool isChineseFont)
        {
            // Child controls without a font of their own take the form's font. The title, edit
            // text and splash label keep their own fonts. Passing false restores the base font.
            Font = isChineseFont ? new Font("SimSun", _baseFont.Size) : _baseFont;
        }

        #endregion
    }
}
