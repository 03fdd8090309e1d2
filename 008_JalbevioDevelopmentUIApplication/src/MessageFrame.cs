/*
 * Holds one shared message screen whose content lives entirely in an IMessageViewModel. Callers
 * get the singleton, give it a view model with SetViewModel, and set the heading, icon, body text,
 * image, alignment, font and button flags through the setters. ShowFrame then passes that same
 * view model to MainFrame for display. Reset returns each field to its default so a new message
 * does not carry over values from the previous one. The setters and Reset all write through _mvm,
 * so SetViewModel has to run before any of them.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Built only through Instance; the private constructor binds it to MainFrame's singleton.
    /// </summary>
    class MessageFrame
    {
        /// <summary>
        /// Horizontal placement of the message text.
        /// </summary>
        public enum Alignment
        {
            LEFT,
            CENTER
        }

        MainFrame _mf;
        IMessageViewModel _mvm;
        private static object _syncRoot = new Object();
        private static volatile MessageFrame _instance;
        /// <summary>
        /// The scroll flags are cached here as well as pushed to the view model, so their getters
        /// answer from this object rather than from _mvm.
        /// </summary>
        private bool _enableScrollDown;
        private bool _enableScrollUp;
        /// <summary>
        /// Double-checked creation: the unlocked null test avoids locking once the instance exists,
        /// and the retest inside the lock stops two threads that both saw null from each building
        /// one.
        /// </summary>
        public static MessageFrame Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new MessageFrame();
                    }
                }
                return _instance;
            }
        }
        private MessageFrame()
        {
            _mf = MainFrame.Instance;
        }
        public void SetViewModel(IMessageViewModel mvm)
        {
            _mvm = mvm;
        }
        public void ShowFrame()
        {
            _mf.SetContentViewModel(_mvm);
        }
        /// <summary>
        /// Clears the icon to null but the text fields to empty strings, restores font size "32"
        /// and centred alignment, and turns off the button flags. The scroll flags go through their
        /// properties so the cached copies are cleared as well.
        /// </summary>
        public void Reset()
        {
            _mvm.IconName = null;
            _mvm.Heading = "";
            _mvm.MsgBodyFront = "";
            _mvm.MsgBodyBack = "";
            _mvm.FontSize = "32";
            _mvm.MsgImageName = "";
            _mvm.MsgImageLabel = "";
            SetTextAlignmentCenter();
            _mvm.ScrollOn = false;
            _mvm.CloseOn = false;
            _mvm.WaitOn = false;
            EnableScrollUp = false;
            EnableScrollDown = false;
        }

        public void SetIconName(string iconPath)
        {
            _mvm.IconName = iconPath;
        }

        public void SetMsgImageName(string imageName)
        {
            _mvm.MsgImageName = imageName;
        }
        public void SetMsgImageLabel(string labelText)
        {
            _mvm.MsgImageLabel = labelText;
        }

        /// <summary>
        /// NONE and any value not listed both leave the icon null; the other cases point at image
        /// files by relative path.
        /// </summary>
        public void SetIconType(MessageIconType iconType)
        {
            switch(iconType)
            {
                case MessageIconType.NONE:
                    _mvm.IconName = null;
                    break;

                case MessageIconType.INFO:
                    _mvm.IconName = "../images/iconinfo.png";
                    break;

                case MessageIconType.QUESTION:
                    _mvm.IconName = "../images/iconquestion.png";
                    break;

                case MessageIconType.WARNING:
                    _mvm.IconName = "../images/iconwarning.png";
                    break;

                case MessageIconType.ERROR:
                    _mvm.IconName = "../images/iconerror.png";
                    break;

                default:
                    _mvm.IconName = null;
                    break;
            }
        }

        public void SetHead(string msgHead)
        {
            _mvm.Heading = msgHead;
        }

        public void ClearBody()
        {
            SetBody("");
        }

        /// <summary>
        /// Writing the body also clears WaitOn, so setting a message ends any wait display.
        /// </summary>
        public void SetBody(string msgBody)
        {
            _mvm.MsgBodyFront = msgBody;
            _mvm.WaitOn = false;
        }

        /// <summary>
        /// Prefixes the body with up to ten newlines. For example, skipLines 3 gives "\n\n\n" +
        /// msgBody and 15 is cut to 10. Zero or a negative count adds nothing, because the
        /// post-decrement test fails at once.
        /// </summary>
        public void SetBody(string msgBody, int skipLines)
        {
            if(skipLines > 10)
            {
                skipLines = 10;
            }
            String msg = "";
            while (skipLines-- > 0)
            {
                msg += "\n";
            }
            msg += msgBody;
            SetBody(msg);
        }

        /// <summary>
        /// Sets the text's alignment, then the body as SetBody(string) does.
        /// </summary>
        public void SetBody(string msgBody, Alignment alignment)
        {
            if (alignment == Alignment.CENTER)
            {
                SetTextAlignmentCenter();
            }
            else
            {
                SetTextAlignmentLeft();
            }
            SetBody(msgBody);
        }

        /// <summary>
        /// Puts a newline after each line, so {"a","b"} becomes "a\nb\n". Unlike SetBody(string),
        /// this leaves WaitOn as it is. Capacity 100 is only a starting size; the builder grows as
        /// needed.
        /// </summary>
        public void SetBody(String[] msgBody)
        {
            StringBuilder sb = new StringBuilder();
            sb.Capacity = 100;
            for (int i = 0; i < msgBody.Length; i++)
            {
                sb.Append(msgBody[i]);
                sb.Append("\n");
            }
            _mvm.MsgBodyFront = sb.ToString();
        }

        /// <summary>
        /// Joins the same way but starts at index firstLine: {"a","b","c"} with firstLine 1 gives
        /// "b\nc\n". A firstLine at or past the end yields an empty body, and a negative one throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetBody(String[] msgBody, Int32 firstLine)
        {
            StringBuilder sb = new StringBuilder();
            sb.Capacity = 100;
            for (int i = firstLine; i < msgBody.Length; i++)
            {
                sb.Append(msgBody[i]);
                sb.Append("\n");
            }
            _mvm.MsgBodyFront = sb.ToString();
        }

        /// <summary>
        /// Back-side counterpart of SetBody(string); it also clears WaitOn.
        /// </summary>
        public void SetBodyBack(string msgBody)
        {
            _mvm.MsgBodyBack = msgBody;
            _mvm.WaitOn = false;
        }

        /// <summary>
        /// Back-side counterpart of SetBody(string[]); it likewise leaves WaitOn unchanged.
        /// </summary>
        public void SetBodyBack(String[] msgBody)
        {
            StringBuilder sb = new StringBuilder();
            sb.Capacity = 100;
            for (int i = 0; i < msgBody.Length; i++)
            {
                sb.Append(msgBody[i]);
                sb.Append("\n");
            }
            _mvm.MsgBodyBack = sb.ToString();
        }

        public void SetTextAlignmentLeft()
        {
            _mvm.MsgTextAlignment = "Left";
        }

        public void SetTextAlignmentCenter()
        {
            _mvm.MsgTextAlignment = "Center";
        }

        public bool MsgTrimActive
        {
            get { return _mvm.MsgTrimActive; }
        }

        public bool EnableScrollDown
        {
            get
            {
                return _enableScrollDown;
            }
            set
            {
                _enableScrollDown = value;
                
                _mvm.ScrollDownOn = value;
            }
        }

        public bool EnableScrollUp
        {
            get
            {
                return _enableScrollUp;
            }
            set
            {
                _enableScrollUp = value;

                _mvm.ScrollUpOn = value;
            }
        }

        /// <summary>
        /// The view model holds font size as text, so 24 is stored as "24", matching the "32" that
        /// Reset sets.
        /// </summary>
        public void SetFontSize(Int32 fontSize)
        {
            _mvm.FontSize = fontSize.ToString();
        }

        /// <summary>
        /// Replaces icon, heading and body in one call. The body goes through SetBody(string, int),
        /// so it gets one leading newline and WaitOn is cleared.
        /// </summary>
        public void Update(MessageIconType iconType, string msgHead, string msgBody)
        {
            SetIconType(iconType);
            SetHead(msgHead);
            SetBody(msgBody, 1);
        }

        /// <summary>
        /// CloseOn and WaitOn keep no local copy and read and write the view model directly.
        /// </summary>
        public bool CloseOn
        {
            get
            {
                return _mvm.CloseOn;
            }
            set
            {
                _mvm.CloseOn = value;
            }
        }

        public bool WaitOn
        {
            get
            {
                return _mvm.WaitOn;
            }
            set
            {
                _mvm.WaitOn = value;
            }
        }
    }
}
