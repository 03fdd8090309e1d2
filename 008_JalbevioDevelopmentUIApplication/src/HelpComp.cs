/*
 * Holds help text as pages and shows one page as a scrollable popup in the message frame. A
 * HelpPage stores each content line with a lead-in marker; when the text is read, it resolves PID_
 * resource keys, escapes angle brackets and closes bold lines. HelpComp receives a page through
 * ExecHelp and asks the UI engine to call it. On COMP_ENTER it enters the popup window, takes a
 * copy of the page text and fills the message frame. Scroll events move the first visible line,
 * COMP_EXIT leaves the popup, and unhandled events go to MainFrame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class HelpPage
    {
        public string _title;
        public HelpPage _next;
        
        /// <summary>
        /// Runs parallel to _leadInList: every Add method appends to both lists, so index i in one
        /// always pairs with index i in the other.
        /// </summary>
        private List<string> _contentList;
        private List<string> _leadInList;

        public HelpPage(string title)
        {
            this._title = title;
            this._contentList = new List<string>();
            this._leadInList = new List<string>();
        }

        /// <summary>
        /// The bulleted flag applies to every item, so each one becomes either a bullet line or a
        /// plain line.
        /// </summary>
        public HelpPage(string title, string[] content, bool bulleted)
        {
            this._title = title;
            this._contentList = new List<string>();
            this._leadInList = new List<string>();
            for (int i = 0; i < content.Length; i++)
            {
                if (bulleted)
                {
                    this.AddBulletContent(content[i]);
                }
                else
                {
                    this.AddContent(content[i]);
                }
            }
        }

        public void AddContent(string content)
        {
            _contentList.Add(content);
            _leadInList.Add("");
        }

        public void AddBoldContent(string content)
        {
            _contentList.Add(content);
            // This raw tag survives because HelpString prepends the lead-in only after escaping; a
            // matching "</Bold>" is appended at the end.
            _leadInList.Add("<Bold>");  // For WPF
        }

        public void AddBulletContent(string content)
        {
            _contentList.Add(content);
            _leadInList.Add("• ");
        }

        public void AddCustomContent(string content, string leadIn)
        {
            _contentList.Add(content);
            _leadInList.Add(leadIn);
        }

        private string HelpString(string leadin, string value)
        {
            string t = value;
            // Only text that starts with PID_ is treated as a resource key and looked up for the
            // current thread's UI culture; a missing key, or an exception during lookup, leaves
            // the key itself as the text.
            if (value.StartsWith("PID_"))
            {
                try
                {
                    t = Jalbevio.Development.UIApplication.Properties.Resources.ResourceManager.GetString(value, System.Threading.Thread.CurrentThread.CurrentUICulture) ?? value;
                }
                catch (System.Exception )
                {
                }
            }

            // The order matters: "<b>" is removed first, then remaining angle brackets become
            // numeric character references, and only then is the lead-in added. For example, "a<b"
            // with a bullet lead-in gives "• a&#60;b".
            t = t.Replace("<b>", "");
            t = t.Replace("<", "&#60;");
            t = t.Replace(">", "&#62;");
            t = leadin + t;
            if (leadin.Equals("<Bold>"))
            {
                t = t + "</Bold>";
            }
            return t;
        }

        public string GetTitle()
        {
            return HelpString("", _title);
        }

        public int LineCount
        {
            get
            {
                return _contentList.Count;
            }
        }

        public string GetText(int lineNumber)
        {
            // An index outside 0..LineCount-1 returns an empty string instead of throwing.
            if ((lineNumber < this.LineCount) && (lineNumber >= 0))
            {
                return HelpString(_leadInList[lineNumber], this._contentList[lineNumber]);
            }
            return "";
        }

        public string[] GetText()
        {
            string[] text = new string[this.LineCount];
            for (int i = 0; i < text.Length; i++)
            {
                text[i] = this.GetText(i);
            }
            return text;
        }
    }

    // ****************************************************************************************
    /// <summary>
    /// Support for help UIComponent.
    /// </summary>
    public class HelpComp : UIComponent, UIHelpInterface
    {
        private const string ModuleID = "HelpComp";
        private MainFrame _mf;
        private PipetteDataProxy _pdp;
        private MessageFrame _msgf;
        private RemoteDisplayProxy _rdp;
        private HelpPage _startPage;
        /// <summary>
        /// Index of the first help line shown; Reentry keeps it, so the scroll position is
        /// restored.
        /// </summary>
        private int _firstLine;
        private bool _lastTrimActive;
        /// <summary>
        /// Copy of the page text taken in Entry; scrolling and redraws use this array, not the
        /// page.
        /// </summary>
        private string[] _helpText;

        public HelpComp() : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _msgf = MessageFrame.Instance;
            _pdp = PipetteDataProxy.Instance;
            _rdp = RemoteDisplayProxy.Instance;
        }

        /// <summary>
        /// External interface to enable help for the embedded operation in progress.
        /// </summary>
        /// <param name="enabled">Supply false when this operation has not yet completed filling all required fields.</param>
        public void EnableHelp(bool enabled)
        {
            _mf.HelpButtonEnabled = enabled;
        }

        /// <summary>
        /// Exec the help component. This is part of the API between help manager and
        /// interface components that require help.
        /// </summary>
        /// <param name="helpDef">pass in the definition of the help that should be displayed</param>
        public void ExecHelp(object helpDef)
        {
            // Entry reads _startPage, so the page must be stored here before the engine calls the
            // component; any argument that is not a HelpPage makes this cast throw.
            _startPage = (HelpPage)helpDef;
            _uie.Call(ModuleID);
        }

        /// <summary>
        /// Handle Exit soft key, move up to parent
        /// </summary>
        private void SKExit()
        {
            _uie.Exit();
        }

        private void SKHelpTopics()
        {
            _uie.Exit();
        }

        protected override void Setup()
        {
            base.Setup();
            // 1 is the value of MainFrame.MODE_HELP.
            _mf.SetPopupMode(1);
            _msgf.Reset();
            _msgf.SetHead(_startPage.GetTitle());
            _msgf.SetTextAlignmentLeft();
            // The body is drawn starting at _firstLine, which is why Reentry redraws at the
            // previous scroll position.
            _msgf.SetBody(_helpText, _firstLine);
            _mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_DONE, SKExit, true);
            _mf.ClearSoftKey(SoftKey.RIGHT);
        }

        /// <summary>
        /// Method called when component is invoked initially (not via return)
        /// </summary>
        private void Entry()
        {
            // Turns the remote up/down indicators off while help is shown.
            _rdp.SetUpDownIndicators(false, false);
            _mf.EnterPopupWindow();
            _msgf.ShowFrame();
            // These fields are reset before Setup, which reads them to draw the body.
            this._firstLine = 0;
            this._lastTrimActive = false;
            this._helpText = _startPage.GetText();
            this.Setup();
        }
        /// <summary>
        /// Method called when component is invoked as a result of returning from another UIComponent
        /// </summary>
        private void Reentry()
        {
            this.Setup();
        }

        /// <summary>
        /// </summary>
        /// <param name="uiEvent"></param>
        /// <returns>true indicates event has been handled by this code.</returns>
        public override bool EventHandler(UIEvent uiEvent)
        {
            // Stays false in every case this class handles itself; only the default branch can
            // return true, through MainFrame.
            bool eventHandled = false;

            // Debug Support
            DebugEvent(uiEvent);

            switch (uiEvent.EventCode)
            {
                // Up scrolling is offered only while the frame reports trimmed text, and the
                // property is written only when its value changes.
                case UIEventCode.COMP_UPDATE:
                    // Dynamically enable upscroll
                    if (this._msgf.MsgTrimActive)
                    {
                        if (!this._msgf.EnableScrollUp)
                        {
                            this._msgf.EnableScrollUp = true;
                        }
                    }
                    else
                    {
                        if (this._msgf.EnableScrollUp)
                        {
                            this._msgf.EnableScrollUp = false;
                        }
                    }
                    break;

                case UIEventCode.COMP_ENTER:
                    this.Entry();
                    break;

                case UIEventCode.COMP_REENTER:
                    this.Reentry();
                    break;

                case UIEventCode.BT_SCROLLUP:
                    if (this._firstLine > 0)
                    {
                        this._firstLine--;
                        this._msgf.ClearBody();
                        this._msgf.SetBody(this._helpText, this._firstLine);
                    }
                    this._msgf.EnableScrollDown = (this._firstLine == 0) ? false : true;
                    break;

                case UIEventCode.BT_SCROLLDN:
                    // _firstLine can advance until it equals the number of help lines, and the
                    // body is redrawn on each step.
                    if (this._firstLine < this._helpText.Length)
                    {
                        this._firstLine++;
                        this._msgf.ClearBody();
                        this._msgf.SetBody(this._helpText, this._firstLine);
                        this._msgf.EnableScrollDown = true;
                    }
                    else
                    {
                        this._msgf.EnableScrollDown = false;
                    }
                    break;

                // The help button closes help the same way as the Done soft key.
                case UIEventCode.BT_HELP:
                    SKExit();
                    break;

                case UIEventCode.COMP_EXIT:
                    // Undoes the EnterPopupWindow call made in Entry.
                    this._mf.ExitPopupWindow();
                    break;

                // Pass off this event to parent (MainFrame)
                default:
                    eventHandled = _mf.EventHandler(uiEvent);
                    break;
            } // switch

            return (eventHandled);
        }
    }
}
