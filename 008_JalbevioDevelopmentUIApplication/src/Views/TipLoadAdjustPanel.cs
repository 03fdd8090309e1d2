/*
 * Lays out a two-row adjust screen where each row is a label and a centred value flanked by minus
 * and plus buttons. Reset, tip load and tip eject buttons sit below, with two zoomed tip pictures
 * under them. All seven buttons live on one inner panel, so ButtonsOn shows or hides them together
 * while the labels, values and pictures stay. LabelFontSize sets one pixel-sized font on the four
 * row labels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Tip-load adjust (ITipLoadAdjustViewModel): the heading, the engage position and pull-up
    /// distance with their - and + buttons, the reset button, tip load and tip eject buttons and
    /// the two tip graphics.
    /// </summary>
    public class TipLoadAdjustPanel : UserControl, ITipLoadAdjustViewModel
    {
        private MainWindow _owner;
        private Label _heading, _label1, _value1, _label2, _value2;
        private Button _reset;
        private Panel _buttons;
        private PictureBox _loadGraphic, _ejectGraphic;
        private string _loadGraphicName, _ejectGraphicName;
        private double _labelFontSize;
        private bool _buttonsOn;

        public TipLoadAdjustPanel(MainWindow owner)
        {
            _owner = owner;
            BackColor = Color.White;

            _heading = NewLabel(this, 8, 8, 530, 40);
            _heading.Font = new Font(Font.FontFamily, 14f, FontStyle.Bold);
            _label1 = NewLabel(this, 8, 70, 300, 60);
            _value1 = NewLabel(this, 370, 70, 100, 60);
            _label2 = NewLabel(this, 8, 150, 300, 60);
            _value2 = NewLabel(this, 370, 150, 100, 60);
            _value1.TextAlign = ContentAlignment.MiddleCenter;
            _value2.TextAlign = ContentAlignment.MiddleCenter;

            _buttons = new Panel();
            // Button coordinates are relative to this panel, which starts at y 60: the first - and
            // + at y 10 line up with the first row at y 70, and the second pair at 90 with the row
            // at 150.
            _buttons.SetBounds(0, 60, 560, 400);
            Controls.Add(_buttons);
            // The panel is sent back and each label brought to front, so the labels and values
            // inside the panel's area draw over it.
            _buttons.SendToBack();
            NewButton("-", 312, 10, 56, "BT_SDEC");
            NewButton("+", 472, 10, 56, "BT_SINC");
            NewButton("-", 312, 90, 56, "BT_BDEC");
            NewButton("+", 472, 90, 56, "BT_BINC");
            _reset = NewButton("", 8, 180, 160, "BT_RESET");
            NewButton("Tip load", 176, 180, 160, "BT_TIP_LOAD");
            NewButton("Tip eject", 344, 180, 160, "BT_TIP_EJECT");

            // Pictures are added to this control, not to _buttons, so hiding the buttons leaves
            // them shown.
            _loadGraphic = NewPicture(8, 320);
            _ejectGraphic = NewPicture(176, 320);

            LabelFontSize = 24.0;
            // The buttons start hidden until the view model turns them on.
            ButtonsOn = false;
        }

        private static Label NewLabel(Control parent, int x, int y, int w, int h)
        {
            Label label = new Label();
            label.SetBounds(x, y, w, h);
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.AutoEllipsis = true;
            parent.Controls.Add(label);
            label.BringToFront();
            return label;
        }

        private Button NewButton(string text, int x, int y, int w, string commandId)
        {
            return _owner.NewButton(_buttons, text, x, y, w, 56, commandId);
        }

        private PictureBox NewPicture(int x, int y)
        {
            PictureBox picture = new PictureBox();
            picture.SetBounds(x, y, 120, 120);
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            Controls.Add(picture);
            return picture;
        }

        public string Label1 { get { return _label1.Text; } set { _label1.Text = value; } }
        public string Value1 { get { return _value1.Text; } set { _value1.Text = value; } }
        public string Label2 { get { return _label2.Text; } set { _label2.Text = value; } }
        public string Value2 { get { return _value2.Text; } set { _value2.Text = value; } }

        /// <summary>
        /// The size of the labels and values in pixels.
        /// </summary>
        public double LabelFontSize
        {
            get { return _labelFontSize; }
            set
            {
                _labelFontSize = value;
                // A single Font, measured in pixels rather than points, is shared by the four
                // labels; the heading keeps its own 14-point font.
                Font font = new Font(Font.FontFamily, (float)value, GraphicsUnit.Pixel);
                _label1.Font = font;
                _label2.Font = font;
                _value1.Font = font;
                _value2.Font = font;
            }
        }

        public string ResetButtonText { get { return _reset.Text; } set { _reset.Text = value; } }

        public string TipLoadGraphicFilename
        {
            get { return _loadGraphicName; }
            // The name is kept even when ViewImages.Load gives null, so the getter returns what
            // was set while the picture shows blank.
            set { _loadGraphicName = value; _loadGraphic.Image = ViewImages.Load(value); }
        }

        public string TipEjectGraphicFilename
        {
            get { return _ejectGraphicName; }
            set { _ejectGraphicName = value; _ejectGraphic.Image = ViewImages.Load(value); }
        }

        public string Heading { get { return _heading.Text; } set { _heading.Text = value; } }
        public bool ButtonsOn { get { return _buttonsOn; } set { _buttonsOn = value; _buttons.Visible = value; } }
    }
}
