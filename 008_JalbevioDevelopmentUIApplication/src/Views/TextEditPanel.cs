/*
 * Builds a touch-screen entry panel with a label, the text being edited with its caret, and either
 * a numeric pad or a staggered keyboard whose buttons the owning window makes, each with a command
 * id. Character keys are kept by character, so setting ValidChars or InvalidChars enables or
 * disables them at once. The enter, delete, escape and cursor keys stay out of that map and are
 * never disabled here. Setting EditText or CursorPos repaints the inner text view, which clamps
 * the caret when drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Text or numeric entry (ITextEditViewModel): a title (set by the window), the label, the
    /// text with its cursor, and the keys. The text keyboard posts KB_&lt;c&gt; and the cursor keys KB_CB/KB_CF; the numeric
    /// pad posts KP_&lt;c&gt; and KP_DOT; both have KP_ENT, KP_DEL and KP_ESC.
    /// </summary>
    public class TextEditPanel : UserControl, ITextEditViewModel
    {
        private MainWindow _owner;
        private Label _title, _label;
        private TextView _text;
        private Button _enter, _delete, _escape;
        /// <summary>
        /// Only character keys go here, keyed by their character so UpdateCharKeys can reach them;
        /// a repeated character would replace the earlier button.
        /// </summary>
        private Dictionary<char, Button> _charKeys = new Dictionary<char, Button>();
        private string _validChars, _invalidChars;

        public TextEditPanel(MainWindow owner, bool numeric)
        {
            _owner = owner;
            BackColor = Color.White;

            _label = new Label();
            _label.SetBounds(8, 8, 530, 40);
            _label.Font = new Font(Font.FontFamily, 13f, FontStyle.Bold);
            _label.AutoEllipsis = true;
            _text = new TextView();
            _text.SetBounds(8, 52, 530, 48);
            _text.Font = new Font(Font.FontFamily, 20f);
            Controls.Add(_label);
            Controls.Add(_text);

            if (numeric)
            {
                string[] rows = { "789", "456", "123", "0." };
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        CharKey(rows[r][c], rows[r][c] == '.' ? "KP_DOT" : "KP_" + rows[r][c], 110 + c * 70, 112 + r * 70, 66);
                _escape = Key("", "KP_ESC", 330, 112, 100);
                _delete = Key("", "KP_DEL", 330, 182, 100);
                _enter = Key("", "KP_ENT", 330, 252, 100);
            }
            else
            {
                string[] rows = { "1234567890", "QWERTYUIOP", "ASDFGHJKL-", "ZXCVBNM._" };
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        CharKey(rows[r][c], "KB_" + rows[r][c], 8 + c * 53 + r * 8, 112 + r * 56, 50);
                // The space bar is stored as a character key, so ValidChars and InvalidChars
                // filter it like the others.
                CharKey(' ', "KB_ ", 110, 336, 260);
                Key("<", "KB_CB", 8, 336, 96);
                Key(">", "KB_CF", 376, 336, 96);
                _escape = Key("", "KP_ESC", 8, 396, 150);
                _delete = Key("", "KP_DEL", 166, 396, 150);
                _enter = Key("", "KP_ENT", 324, 396, 150);
            }
            // Blanks the three action labels until the view model supplies them through
            // UpdateKeypad.
            UpdateKeypad("", "", "");

            // Everything added so far moves down 30 pixels to make room for the title, which is
            // added after this loop so it stays at the top.
            foreach (Control c in Controls)
                c.Top += 30;
            _title = new Label();
            _title.SetBounds(8, 4, 530, 28);
            _title.Font = new Font(Font.FontFamily, 14f, FontStyle.Bold);
            _title.AutoEllipsis = true;
            Controls.Add(_title);
        }

        private Button Key(string text, string commandId, int x, int y, int w)
        {
            return _owner.NewButton(this, text, x, y, w, 50, commandId);
        }

        private void CharKey(char c, string commandId, int x, int y, int w)
        {
            _charKeys[c] = Key(c.ToString(), commandId, x, y, w);
        }

        /// <summary>
        /// A character key is usable when it is in ValidChars (if set) and not in InvalidChars.
        /// </summary>
        private void UpdateCharKeys()
        {
            foreach (KeyValuePair<char, Button> key in _charKeys)
            {
                // IndexOf is ordinal and the letter keys are upper case, so a lowercase letter in
                // ValidChars does not enable its key; ValidChars "0123456789" leaves only the
                // digit keys enabled.
                bool valid = string.IsNullOrEmpty(_validChars) || _validChars.IndexOf(key.Key) >= 0;
                bool invalid = !string.IsNullOrEmpty(_invalidChars) && _invalidChars.IndexOf(key.Key) >= 0;
                key.Value.Enabled = valid && !invalid;
            }
        }

        public string Title { get { return _title.Text; } set { _title.Text = value; } }
        public string Label { get { return _label.Text; } set { _label.Text = value; } }
        public string EditText { get { return _text.Value; } set { _text.Value = value ?? ""; _text.Invalidate(); } }
        /// <summary>
        /// Not clamped here; OnPaint limits it to 0..length, so 10 on "AB" draws the caret after B.
        /// </summary>
        public int CursorPos { get { return _text.Cursor; } set { _text.Cursor = value; _text.Invalidate(); } }
        public string ValidChars { get { return _validChars; } set { _validChars = value; UpdateCharKeys(); } }
        public string InvalidChars { get { return _invalidChars; } set { _invalidChars = value; UpdateCharKeys(); } }

        public void UpdateKeypad(string enterKeyStr, string deleteKeyStr, string escapeKeyStr)
        {
            _enter.Text = enterKeyStr;
            _delete.Text = deleteKeyStr;
            _escape.Text = escapeKeyStr;
        }

        private class TextView : Control
        {
            public string Value = "";
            /// <summary>
            /// Hides Control.Cursor; here it is the caret index into Value, not the mouse pointer.
            /// </summary>
            public new int Cursor;

            public TextView()
            {
                DoubleBuffered = true;
                BackColor = Color.WhiteSmoke;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.VerticalCenter;
                TextRenderer.DrawText(e.Graphics, Value, Font, new Rectangle(6, 0, Width - 12, Height), Color.Black, flags);
                // The caret's x is the left margin 6 plus the measured width of the text before
                // the caret; at position 0 it is set to the margin directly.
                int pos = Math.Max(0, Math.Min(Cursor, Value.Length));
                int x = 6 + TextRenderer.MeasureText(e.Graphics, Value.Substring(0, pos), Font, Size.Empty, flags).Width;
                if (pos == 0)
                    x = 6;
                e.Graphics.DrawLine(Pens.Black, x, 6, x, Height - 6);
                e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
