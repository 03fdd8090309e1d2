/*
 * Shows a scrolling list of fixed-height setup rows under a header with two titles and a close
 * button. The constructor creates every row once, one per SetupFrameBase.MAX_ELEMENTS slot, and
 * after that rows are only filled, restyled or hidden by index. Each change to a row's mode,
 * option, switch value or visibility goes through ShowRow, which recomputes its visibility,
 * colours and switch marker from the stored Row state. ResetElements unloads all rows before a
 * screen loads its elements with LoadSetupElement, and the Update methods then change single rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// A list of setup rows (ISetupViewModel): a title, a second title, a close button and up to
    /// SetupFrameBase.MAX_ELEMENTS rows of label, second label, value and switch marker. The row
    /// colour shows the SetupDispMode; touching a row posts the element select event with its
    /// index.
    /// </summary>
    public class SetupListPanel : UserControl, ISetupViewModel
    {
        /// <summary>
        /// Each row panel is two pixels shorter than this step, which leaves a gap between rows
        /// stacked at index times 34.
        /// </summary>
        private const int ROW_HEIGHT = 34;

        protected MainWindow _owner;
        private Label _title, _title2;
        private Button _close;
        private Panel _rows;
        /// <summary>
        /// The array length fixes the row count, so each index passed to the public methods must
        /// lie in 0 to MAX_ELEMENTS minus one or the array access throws IndexOutOfRangeException.
        /// </summary>
        private Row[] _row = new Row[SetupFrameBase.MAX_ELEMENTS];

        private class Row
        {
            public Panel Panel;
            public Label Label1, Label2, Value;
            public Panel Switch;
            public int Mode;
            public int Option;
            public bool SwitchOn;
            public bool HasSwitchValue;
            public bool Loaded;
            /// <summary>
            /// A row appears only while both Loaded and Visible are true; Visible starts true so a
            /// row shows as soon as it is loaded.
            /// </summary>
            public bool Visible = true;
        }

        private int _rowWidth;
        private string _titleScreen;
        private bool _closeOn;

        public SetupListPanel(MainWindow owner) : this(owner, 530)
        {
        }

        /// <summary>
        /// The row width is stored before NewRow runs because every row lays out its labels and
        /// switch from it; the public constructor passes 530.
        /// </summary>
        protected SetupListPanel(MainWindow owner, int rowWidth)
        {
            _owner = owner;
            _rowWidth = rowWidth;
            BackColor = Color.White;

            Panel head = new Panel();
            head.Dock = DockStyle.Top;
            head.Height = 56;
            _title = new Label();
            _title.SetBounds(4, 2, 440, 28);
            _title.Font = new Font(Font.FontFamily, 14f, FontStyle.Bold);
            _title.AutoEllipsis = true;
            _title2 = new Label();
            _title2.SetBounds(4, 30, 440, 24);
            _title2.AutoEllipsis = true;
            _close = new Button();
            _close.SetBounds(496, 4, 48, 48);
            _close.Text = "X";
            _close.FlatStyle = FlatStyle.Flat;
            _close.Click += delegate { _owner.PostId("BT_CLOSE"); };
            _close.Visible = false;
            head.Controls.Add(_title);
            head.Controls.Add(_title2);
            head.Controls.Add(_close);

            _rows = new Panel();
            _rows.Dock = DockStyle.Fill;
            _rows.AutoScroll = true;

            for (int i = 0; i < _row.Length; i++)
            {
                _row[i] = NewRow(i);
            }

            // Docking lays out the last added control first, so the header takes the top and the
            // rows fill the rest; a subclass that inserts a control at child index 1 docks it
            // between them.
            Controls.Add(_rows);
            Controls.Add(head);
            ResetElements();
        }

        private Row NewRow(int index)
        {
            Row row = new Row();
            row.Panel = new Panel();
            int w = _rowWidth;
            row.Panel.SetBounds(0, index * ROW_HEIGHT, w, ROW_HEIGHT - 2);
            // With the default width of 530 and integer division, the first label spans x 6 to
            // 228, the second starts at 230 with width 106, the value starts at 338 with width
            // 157, and the switch sits at x 500.
            row.Label1 = RowLabel(row.Panel, 6, w * 42 / 100, ContentAlignment.MiddleLeft);
            row.Label2 = RowLabel(row.Panel, 8 + w * 42 / 100, w * 20 / 100, ContentAlignment.MiddleLeft);
            row.Value = RowLabel(row.Panel, 10 + w * 62 / 100, w * 38 / 100 - 44, ContentAlignment.MiddleRight);
            row.Switch = new Panel();
            row.Switch.SetBounds(w - 30, 8, 24, ROW_HEIGHT - 18);
            row.Panel.Controls.Add(row.Switch);
            // index is this call's own parameter, so each row's handler posts its own index; the
            // handler is also attached to every child because a click on a label or the switch
            // does not reach the row panel.
            EventHandler touch = delegate { _owner.PostElementSelect(index); };
            row.Panel.Click += touch;
            foreach (Control c in row.Panel.Controls)
                c.Click += touch;
            _rows.Controls.Add(row.Panel);
            return row;
        }

        private static Label RowLabel(Panel parent, int x, int w, ContentAlignment align)
        {
            Label label = new Label();
            label.SetBounds(x, 0, w, ROW_HEIGHT - 2);
            label.TextAlign = align;
            label.AutoEllipsis = true;
            parent.Controls.Add(label);
            return label;
        }

        private void ShowRow(int index)
        {
            Row row = _row[index];
            row.Panel.Visible = row.Loaded && row.Visible;

            Color back = Color.White;
            Color fore = Color.Black;
            // VIEW, and any value without a case here, keeps a white background and black text.
            switch ((SetupDispMode)row.Mode)
            {
                case SetupDispMode.SELECTABLE:
                    back = Color.WhiteSmoke;
                    break;
                case SetupDispMode.SELECTED:
                    back = Color.SteelBlue;
                    fore = Color.White;
                    break;
                case SetupDispMode.ACTIVE:
                    back = Color.DarkOrange;
                    fore = Color.White;
                    break;
            }
            // An invalid option greys the text whatever the mode, so a selected invalid row shows
            // grey text on steel blue.
            if (row.Option == (int)SetupDispOption.INVALID)
                fore = Color.Gray;
            row.Panel.BackColor = back;
            row.Label1.ForeColor = fore;
            row.Label2.ForeColor = fore;
            row.Value.ForeColor = fore;

            // The switch marker follows an SW_ON/SW_OFF option, or else the value of a switch element.
            bool on = row.SwitchOn;
            bool isSwitch = row.HasSwitchValue;
            // Example: a row set to true by UpdateSwitchElementValue but carrying option SW_OFF
            // shows a dark grey marker.
            if ((row.Option == (int)SetupDispOption.SW_ON) || (row.Option == (int)SetupDispOption.SW_OFF))
            {
                isSwitch = true;
                on = (row.Option == (int)SetupDispOption.SW_ON);
            }
            row.Switch.Visible = isSwitch;
            row.Switch.BackColor = on ? Color.LimeGreen : Color.DarkGray;
        }

        /// <summary>
        /// The title belongs to the screen that sets it (the engine's active component).
        /// </summary>
        public string Title
        {
            get { return _title.Text; }
            // ResetElements compares against the id that was active when the title was set.
            set { _title.Text = value; _titleScreen = UIEngine.UIEngine.Instance.GetActiveComponentId(); }
        }

        public string Title2 { get { return _title2.Text; } set { _title2.Text = value; } }
        public bool CloseOn { get { return _closeOn; } set { _closeOn = value; _close.Visible = value; } }

        public int MaxDisplayElements()
        {
            return SetupFrameBase.MAX_ELEMENTS;
        }

        public void ResetElements()
        {
            // The second title goes with the rows: the pages that show one set it after the reset.
            // The title stays for the screen that set it (before the reset) and goes when another
            // screen fills the list, so a screen that sets none shows none.
            _title2.Text = "";
            // A title that was never set leaves _titleScreen null, so nothing is cleared here.
            if (_titleScreen != null && _titleScreen != UIEngine.UIEngine.Instance.GetActiveComponentId())
                _title.Text = "";
            for (int i = 0; i < _row.Length; i++)
            {
                Row row = _row[i];
                row.Loaded = false;
                // Visibility is restored so that a row hidden on the previous screen appears again
                // once it is loaded.
                row.Visible = true;
                row.Mode = (int)SetupDispMode.VIEW;
                row.Option = (int)SetupDispOption.NORMAL;
                row.SwitchOn = false;
                row.HasSwitchValue = false;
                row.Label1.Text = "";
                row.Label2.Text = "";
                row.Value.Text = "";
                // With Loaded false, ShowRow hides every row until a screen loads it again.
                ShowRow(i);
            }
        }

        public void LoadSetupElement(int index, string label1, string label2, string valueText, int mode)
        {
            LoadSetupElement(index, label1, label2, valueText, mode, (int)SetupDispOption.NORMAL);
        }

        public void LoadSetupElement(int index, string label1, string label2, string valueText, int mode, int option)
        {
            Row row = _row[index];
            row.Loaded = true;
            // Only the first label is trimmed; the second label and the value text are shown as
            // given.
            row.Label1.Text = OneLine(label1);
            row.Label2.Text = label2;
            row.Value.Text = valueText;
            row.Mode = mode;
            row.Option = option;
            // Loading clears any switch value, so UpdateSwitchElementValue for a row must come
            // after this call.
            row.SwitchOn = false;
            row.HasSwitchValue = false;
            ShowRow(index);
        }

        public void UpdateElementContent(int index, string valueText)
        {
            // Text-only updates skip ShowRow and do not make an unloaded row visible.
            _row[index].Value.Text = valueText;
        }

        public void UpdateElementLabel1(int index, string labelText)
        {
            _row[index].Label1.Text = OneLine(labelText);
        }

        // A row shows one line: some labels start with a line break (e.g. "\nDate Format").
        private static string OneLine(string text)
        {
            // Null passes through unchanged; Trim removes only leading and trailing white space,
            // so a break inside the text stays.
            return (text == null) ? text : text.Trim();
        }

        public void UpdateSwitchElementValue(int index, bool onOff)
        {
            _row[index].SwitchOn = onOff;
            // Marks the row as a switch element even when its option is neither SW_ON nor SW_OFF.
            _row[index].HasSwitchValue = true;
            ShowRow(index);
        }

        public void UpdateElementMode(int index, int mode)
        {
            _row[index].Mode = mode;
            ShowRow(index);
        }

        public void UpdateElementOption(int index, int option)
        {
            _row[index].Option = option;
            ShowRow(index);
        }

        public void UpdateElementVisibility(int index, bool visible)
        {
            _row[index].Visible = visible;
            ShowRow(index);
        }
    }
}
