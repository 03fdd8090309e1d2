/*
 * Shows one message as an icon, heading, text body, image and optional close, wait and scroll
 * controls, each set through a property that updates its control at once. Each button posts its
 * command id through the owning MainWindow when clicked. The body is a nested control that paints
 * the dimmed back text and then the front text in the same rectangle. It shrinks the font one
 * pixel at a time until both texts fit, unless scrolling is on. UpdateScroll combines the three
 * scroll flags and also tells the body whether to shrink.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// The message panel (IMessageViewModel): icon, heading, body with the dimmed back text
    /// behind the front text, an image with its label, a wait indicator, scroll buttons and a
    /// close button.
    /// </summary>
    public class MessagePanel : UserControl, IMessageViewModel
    {
        private MainWindow _owner;
        private PictureBox _icon, _image;
        private Label _heading, _imageLabel;
        private BodyView _body;
        private ProgressBar _wait;
        private Button _close, _scrollUp, _scrollDown;
        private string _iconName, _imageName, _fontSize;
        private bool _scrollOn, _scrollUpOn, _scrollDownOn, _closeOn, _waitOn;

        public MessagePanel(MainWindow owner)
        {
            _owner = owner;
            BackColor = Color.White;

            _icon = new PictureBox();
            _icon.SetBounds(4, 4, 48, 48);
            _icon.SizeMode = PictureBoxSizeMode.Zoom;
            _heading = new Label();
            _heading.SetBounds(56, 4, 420, 48);
            _heading.Font = new Font(Font.FontFamily, 14f, FontStyle.Bold);
            _heading.TextAlign = ContentAlignment.MiddleLeft;
            _heading.AutoEllipsis = true;
            _close = NewButton("X", 500, 4, "BT_CLOSE");

            _body = new BodyView();
            _body.SetBounds(4, 56, 490, 330);
            _image = new PictureBox();
            _image.SetBounds(4, 390, 100, 100);
            _image.SizeMode = PictureBoxSizeMode.Zoom;
            _imageLabel = new Label();
            _imageLabel.SetBounds(108, 390, 380, 40);
            _wait = new ProgressBar();
            _wait.SetBounds(108, 440, 300, 20);
            _wait.Style = ProgressBarStyle.Marquee;
            _scrollUp = NewButton("\u25B2", 500, 120, "BT_SCROLLUP");
            _scrollDown = NewButton("\u25BC", 500, 300, "BT_SCROLLDN");

            // The three buttons were already added by NewButton, so only the remaining controls
            // are added here.
            Controls.AddRange(new Control[] { _icon, _heading, _body, _image, _imageLabel, _wait });

            // These setters run only after every control exists, because each one writes to a
            // control; ScrollOn false hides both arrows and lets the body shrink its text.
            FontSize = "32";
            MsgTextAlignment = "Center";
            CloseOn = false;
            WaitOn = false;
            ScrollOn = false;
        }

        /// <summary>
        /// Each button is 48 by 48 pixels and is added to this panel here; the click handler
        /// captures commandId, so each button posts its own id.
        /// </summary>
        private Button NewButton(string text, int x, int y, string commandId)
        {
            Button button = new Button();
            button.SetBounds(x, y, 48, 48);
            button.Text = text;
            button.FlatStyle = FlatStyle.Flat;
            button.Click += delegate { _owner.PostId(commandId); };
            Controls.Add(button);
            return button;
        }

        private void UpdateScroll()
        {
            // Both arrows show while any of the three flags is set and hide only when all three
            // are false.
            _scrollUp.Visible = _scrollOn || _scrollUpOn || _scrollDownOn;
            _scrollDown.Visible = _scrollUp.Visible;
            // HelpComp sets ScrollUpOn while lines are cut off below (it answers ▼, BT_SCROLLDN)
            // and ScrollDownOn while lines are hidden above (it answers ▲, BT_SCROLLUP).
            _scrollUp.Enabled = _scrollDownOn;
            _scrollDown.Enabled = _scrollUpOn;
            // While the arrows show, the body keeps its full font size instead of shrinking the
            // text to fit.
            _body.Scrolled = _scrollUp.Visible;
            _body.Invalidate();
        }

        public string IconName
        {
            get { return _iconName; }
            set { _iconName = value; _icon.Image = ViewImages.Load(value); }
        }

        public string Heading { get { return _heading.Text; } set { _heading.Text = value; } }
        public string MsgBodyFront { get { return _body.Front; } set { _body.Front = value; _body.Invalidate(); } }
        public string MsgBodyBack { get { return _body.Back; } set { _body.Back = value; _body.Invalidate(); } }

        /// <summary>
        /// The size in pixels, as text.
        /// </summary>
        public string FontSize
        {
            get { return _fontSize; }
            set
            {
                // The text is stored even when it is not a positive number, and in that case the
                // body keeps its previous font: "32" gives a 32 pixel font, while "0" or "abc"
                // changes nothing on screen.
                _fontSize = value;
                float size;
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out size) && size > 0)
                {
                    _body.Font = new Font(Font.FontFamily, size, GraphicsUnit.Pixel);
                }
            }
        }

        public string MsgTextAlignment
        {
            get { return _body.Center ? "Center" : "Left"; }
            // Only the exact, case-sensitive string "Center" centres the text; any other value,
            // null included, gives left alignment and reads back as "Left".
            set { _body.Center = "Center".Equals(value); _body.Invalidate(); }
        }

        public string MsgImageName
        {
            get { return _imageName; }
            set { _imageName = value; _image.Image = ViewImages.Load(value); }
        }

        public string MsgImageLabel { get { return _imageLabel.Text; } set { _imageLabel.Text = value; } }

        /// <summary>
        /// True while the front text, in the font size set, is taller than the body.
        /// </summary>
        public bool MsgTrimActive
        {
            // Measures only the front text, at the set font rather than any smaller font painting
            // may use, and ignores the scroll state.
            get { return _body.Trimmed(); }
            set { }
        }

        public bool CloseOn { get { return _closeOn; } set { _closeOn = value; _close.Visible = value; } }
        public bool WaitOn { get { return _waitOn; } set { _waitOn = value; _wait.Visible = value; } }
        public bool ScrollOn { get { return _scrollOn; } set { _scrollOn = value; UpdateScroll(); } }
        public bool ScrollUpOn { get { return _scrollUpOn; } set { _scrollUpOn = value; UpdateScroll(); } }
        public bool ScrollDownOn { get { return _scrollDownOn; } set { _scrollDownOn = value; UpdateScroll(); } }

        private class BodyView : Control
        {
            public string Front = "";
            public string Back = "";
            public bool Center = true;
            public bool Scrolled;

            public BodyView()
            {
                DoubleBuffered = true;
                BackColor = Color.White;
            }

            private TextFormatFlags Flags
            {
                get
                {
                    // NoPrefix keeps an ampersand in the text from turning into a mnemonic
                    // underline.
                    TextFormatFlags flags = TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix;
                    if (Center)
                        flags |= TextFormatFlags.HorizontalCenter;
                    return flags;
                }
            }

            private bool Fits(string text, Font font)
            {
                // Null or empty text always fits; other text is wrapped at the control width with
                // unlimited height, and its measured height must not exceed the control height.
                return string.IsNullOrEmpty(text)
                    || TextRenderer.MeasureText(text, font, new Size(Width, int.MaxValue), Flags).Height <= Height;
            }

            public bool Trimmed()
            {
                return !Fits(Front, Font);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Rectangle area = ClientRectangle;
                // A text taller than the body is drawn smaller until it fits, unless the scroll
                // buttons move it (help pages).
                Font font = Font;
                // Example: a 32 pixel font whose front text needs 400 of the body's 330 pixels
                // drops to 31, 30 and so on until both texts fit or the size reaches 8, where it
                // stops even if the text still overflows.
                while (!Scrolled && font.Size > 8 && !(Fits(Front, font) && Fits(Back, font)))
                {
                    // The smaller font stays in pixel units, so its size compares directly with
                    // the sizes set through FontSize.
                    Font smaller = new Font(font.FontFamily, font.Size - 1, GraphicsUnit.Pixel);
                    // Each replaced intermediate font is disposed, but the control's own Font is
                    // never disposed here.
                    if (font != Font)
                        font.Dispose();
                    font = smaller;
                }
                // The back text is drawn first in light grey so the black front text lies over it
                // in the same area.
                if (!string.IsNullOrEmpty(Back))
                    TextRenderer.DrawText(e.Graphics, Back, font, area, Color.LightGray, Flags);
                if (!string.IsNullOrEmpty(Front))
                    TextRenderer.DrawText(e.Graphics, Front, font, area, Color.Black, Flags);
                if (font != Font)
                    font.Dispose();
            }
        }
    }
}
