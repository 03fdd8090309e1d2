using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Modal message dialog with one button, which also names the window. "##" in the message
    /// shows the seconds left; with a timeout above 0 the dialog closes itself when they run out,
    /// with 0 it stays until the button is pressed.
    /// </summary>
    public class CustomMessageBox : Form
    {
        private const string COUNTDOWN_MARK = "##";

        private string _message;
        private int _secondsLeft;
        private Label _messageLabel;
        private Button _button;
        private Timer _timer;

        public CustomMessageBox(string message, string buttonText, int timeoutSeconds)
        {
            _message = message;
            _secondsLeft = timeoutSeconds;

            Text = buttonText;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            TopMost = true;
            ClientSize = new Size(520, 240);
            Font = new Font(FontFamily.GenericSansSerif, 14F);

            _messageLabel = new Label();
            _messageLabel.Dock = DockStyle.Fill;
            _messageLabel.TextAlign = ContentAlignment.MiddleCenter;
            _messageLabel.Padding = new Padding(12);

            _button = new Button();
            _button.Text = buttonText;
            _button.Dock = DockStyle.Bottom;
            _button.Height = 56;
            _button.DialogResult = DialogResult.OK;

            // The label is added first so the button docks at the bottom and the label fills the rest.
            Controls.Add(_messageLabel);
            Controls.Add(_button);
            AcceptButton = _button;
            ShowMessage();

            if (timeoutSeconds > 0)
            {
                _timer = new Timer();
                _timer.Interval = 1000;
                _timer.Tick += new EventHandler(TimerTick);
                _timer.Start();
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            _secondsLeft--;
            if (_secondsLeft <= 0)
            {
                _timer.Stop();
                DialogResult = DialogResult.OK;
            }
            else
            {
                ShowMessage();
            }
        }

        private void ShowMessage()
        {
            _messageLabel.Text = _message.Replace(COUNTDOWN_MARK, _secondsLeft.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_timer != null))
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
