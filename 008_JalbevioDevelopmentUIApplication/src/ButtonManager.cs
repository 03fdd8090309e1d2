/*
 * Turns command strings into UI events and tracks the hardware state reported in a bit-flag word.
 * CommandIDToEvent maps each string to a UIEventCode. While SetButtonsForLoadEject is in force,
 * the asp and dsp down buttons are remapped to load and eject codes. HandleRemoteInputs compares
 * each new flag word with the previous one and posts an event through the supplied delegate only
 * for bits that changed. It also caches the basket, AC power and head state that the read-only
 * properties report. Callers share one instance through Instance.
 */
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public class ButtonManager
    {
        //Singleton pattern
        private static volatile ButtonManager _instance;
        /// <summary>
        /// Lock object for the double-checked creation in Instance; _instance is volatile so the
        /// unlocked null check sees a completed assignment.
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// The constructor is public, so code can also build separate instances that share no state
        /// with Instance.
        /// </summary>
        public ButtonManager()
        {
        }

        public static ButtonManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ButtonManager();
                        }
                    }
                }

                return _instance;
            }
        }

        #region member variables and constants
        /// <summary>
        /// Same value as HeadCodes.HEAD_NONE; HeadLoaded treats it as a valid report with no head
        /// present.
        /// </summary>
        public const int NO_HEAD_LOADED = (int) 3;
        /// <summary>
        /// 4 lies outside the range 0 to 3 that HandleRemoteInputs can produce from the two head
        /// bits, so it means no head report has arrived yet.
        /// </summary>
        private const int INVALID_HEAD_CODE = (int) 4;
        /// <summary>
        /// HeadNumber applies this mask, so the stored head value is always read back as 0 to 3.
        /// </summary>
        private const int HEAD_MASK = (int) 0x03;
        private const int ASP_LEFT_BIT = (int) 0x01;
        private const int ASP_RIGHT_BIT = (int) 0x04;
        private const int DSP_LEFT_BIT = (int) 0x02;
        private const int DSP_RIGHT_BIT = (int) 0x08;
        /// <summary>
        /// Together these two bits form the 0x30 mask in HandleRemoteInputs; dividing by 16 moves
        /// them down to a head code of 0 to 3.
        /// </summary>
        private const int HEAD0_BIT = (int) 0x10;
        private const int HEAD1_BIT = (int) 0x20;
        /// <summary>
        /// HandleRemoteInputs tests these two bits with the literals 0x40 and 0x80, so a change
        /// here has to be mirrored there.
        /// </summary>
        private const int TIP_BASKET_SENSOR_BIT = (int) 0x40;
        private const int AC_POWER_ACTIVE_BIT = (int) 0x80;

        private bool _aspLeftOn = true;
        private bool _aspRightOn = true;
        private bool _dspLeftOn = true;
        private bool _dspRightOn = true;
        private bool _loadButtonsOn = true;
        private bool _ejectButtonsOn = true;
        /// <summary>
        /// Starting at the invalid code makes the first HandleRemoteInputs call always post
        /// HEAD_CHANGE, because any decoded head value differs from 4.
        /// </summary>
        private uint _headNumber = INVALID_HEAD_CODE;
        /// <summary>
        /// This works out to 0x8B, with the power bit set and the basket bit clear, which matches
        /// the defaults of _acPowerActive and _basketSensorActive. A first call therefore posts
        /// power or basket events only when they differ from those defaults.
        /// </summary>
        private uint _lastEventState = (uint)(AC_POWER_ACTIVE_BIT | 0x0B);
        private bool _basketSensorActive = false;
        private bool _acPowerActive = true;
        private bool _useLoadEjectCodes = false;
        #endregion

        /// <summary>
        /// Affects only BT_ASP_DOWN and BT_DSP_DOWN in CommandIDToEvent; the matching up events
        /// keep their codes.
        /// </summary>
        public void SetButtonsForLoadEject()
        {
            _useLoadEjectCodes = true;
        }

        public void SetButtonsForAspDsp()
        {
            _useLoadEjectCodes = false;
        }

        public UIEvent CommandIDToEvent(string eventString)
        {
            // Any string that matches no branch yields a NULL event.
            UIEvent uiEvent = new UIEvent((UIEventCode.NULL));
            if (eventString.Equals("SK_RIGHT"))
            {
                uiEvent = new UIEvent((UIEventCode.BT_RIGHT_DOWN));
            }
            else if (eventString.Equals("SK_LEFT"))
                uiEvent = new UIEvent((UIEventCode.BT_LEFT_DOWN), null);
            else if (eventString.StartsWith("KP_") && eventString.Length == 4)
            {
                char ch = eventString[3];
                // Worked example: for "KP_7" the character '7' has the value 55, so the event code
                // is 455. The length check of 4 lets longer names such as KP_ESC fall through to
                // their exact matches below.
                int code = 400 + (int)ch;
                uiEvent = new UIEvent((UIEventCode)code, null);
            }
            else if (eventString.Equals("KP_ESC"))
            {
                uiEvent = new UIEvent((UIEventCode)427, null);
            }
            else if (eventString.Equals("KP_DEL"))
            {
                uiEvent = new UIEvent((UIEventCode)408, null);
            }
            else if (eventString.Equals("KP_DOT"))
            {
                uiEvent = new UIEvent((UIEventCode)446, null);
            }
            else if (eventString.Equals("KP_ENT"))
            {
                uiEvent = new UIEvent((UIEventCode)410, null);
            }
            else if (eventString.StartsWith("KB_") && eventString.Length == 4)
            {
                // Uses the same formula as the KP_ branch, so "KB_" and "KP_" strings with the
                // same last character give the same event code.
                char ch = eventString[3];
                int code = 400 + (int)ch;
                uiEvent = new UIEvent((UIEventCode)code, null);
            }
            else if (eventString.Equals("KB_CB"))
                uiEvent = new UIEvent((UIEventCode.KB_BACK), null);
            else if (eventString.Equals("KB_CF"))
                uiEvent = new UIEvent((UIEventCode.KB_FWD), null);
            else if (eventString.Equals("ED_VALID"))
                uiEvent = new UIEvent((UIEventCode.ED_VALID), null);
            else if (eventString.Equals("BT_APCLOSE"))
                uiEvent = new UIEvent((UIEventCode.BT_APCLOSE), null);
            else if (eventString.Equals("BT_SETUP"))
                uiEvent = new UIEvent((UIEventCode.BT_SETUP), null);
            else if (eventString.Equals("BT_HELP"))
                uiEvent = new UIEvent((UIEventCode.BT_HELP), null);
            else if (eventString.Equals("BT_TIP"))
                uiEvent = new UIEvent((UIEventCode.BT_TIP), null);
            else if (eventString.Equals("BT_TIP_LOAD"))
                uiEvent = new UIEvent((UIEventCode.BT_TIP_LOAD), null);
            else if (eventString.Equals("BT_TIP_EJECT"))
                uiEvent = new UIEvent((UIEventCode.BT_TIP_EJECT), null);
            else if (eventString.Equals("BT_SCROLLUP"))
                uiEvent = new UIEvent((UIEventCode.BT_SCROLLUP), null);
            else if (eventString.Equals("BT_SCROLLDN"))
                uiEvent = new UIEvent((UIEventCode.BT_SCROLLDN), null);
            else if (eventString.Equals("BT_BINC"))
                uiEvent = new UIEvent((UIEventCode.BT_BINC), null);
            else if (eventString.Equals("BT_SINC"))
                uiEvent = new UIEvent((UIEventCode.BT_SINC), null);
            else if (eventString.Equals("BT_BDEC"))
                uiEvent = new UIEvent((UIEventCode.BT_BDEC), null);
            else if (eventString.Equals("BT_SDEC"))
                uiEvent = new UIEvent((UIEventCode.BT_SDEC), null);
            else if (eventString.Equals("BT_CLOSE"))
                uiEvent = new UIEvent((UIEventCode.BT_CLOSE), null);
            else if (eventString.Equals("BT_ASP_DOWN"))
            {
                // In load/eject mode the same physical press is reported as BT_LOAD_DOWN instead
                // of BT_ASP_DOWN.
                if (_useLoadEjectCodes)
                    uiEvent = new UIEvent((UIEventCode.BT_LOAD_DOWN), null);
                else
                    uiEvent = new UIEvent((UIEventCode.BT_ASP_DOWN), null);
            }
            else if (eventString.Equals("BT_ASP_UP"))
                uiEvent = new UIEvent((UIEventCode.BT_ASP_UP), null);
            else if (eventString.Equals("BT_DSP_DOWN"))
            {
                if (_useLoadEjectCodes)
                    uiEvent = new UIEvent((UIEventCode.BT_EJECT_DOWN), null);
                else
                    uiEvent = new UIEvent((UIEventCode.BT_DSP_DOWN), null);
            }
            else if (eventString.Equals("BT_DSP_UP"))
                uiEvent = new UIEvent((UIEventCode.BT_DSP_UP), null);
            else if (eventString.Equals("BT_DIAG"))
                uiEvent = new UIEvent((UIEventCode.BT_DIAG), null);
            else if (eventString.Equals("JK_SELECT"))
                uiEvent = new UIEvent((UIEventCode.BT_JK_SELECT), null);
            else if (eventString.Equals("BT_RESET"))
                uiEvent = new UIEvent((UIEventCode.BT_RESET), null);
            else if (eventString[0] == 77 && eventString[1] == 83 && eventString[2] == 95)
            {
                // Reached only when the first three characters have the codes 77, 83 and 95. The
                // rest is parsed as a decimal integer, so a suffix of "12" gives MS_NUM with
                // reference 12. Convert.ToInt32 throws FormatException if the suffix is not
                // numeric.
                string s = eventString.Substring(3);
                int number = System.Convert.ToInt32(s);
                uiEvent = new UIEvent((UIEventCode.MS_NUM), (object)number);
            }
            return uiEvent;
        }

        public void EnableInstButtons(bool aspLeftOn, bool aspRightOn, bool dspLeftOn,
            bool dspRightOn, bool loadButtonsOn, bool ejectButtonsOn)
        {
            _aspLeftOn = aspLeftOn;
            _aspRightOn = aspRightOn;
            _dspLeftOn = dspLeftOn;
            _dspRightOn = dspRightOn;
            _loadButtonsOn = loadButtonsOn;
            _ejectButtonsOn = ejectButtonsOn;
        }

        /// <summary>
        /// Edge-triggered: each event is posted only when its bits differ from the word stored on
        /// the previous call. The cached fields are updated right after the post, so they hold the
        /// new state once this method returns.
        /// </summary>
        public void HandleRemoteInputs(uint eventFlags, PostEvent postEvent)
        {
#pragma warning disable 219
            int globalTicks = System.Environment.TickCount;
#pragma warning restore 219
            // Compares only the basket bit of the new and previous words, so a repeated identical
            // state posts nothing.
            if ((eventFlags & 0x40) != (_lastEventState & 0x40))
            {
                if ((eventFlags & 0x40) != 0)
                {
                    postEvent(UIEventCode.SNSR_BASKET_ACTIVE, 0);
                    _basketSensorActive = true;
                }
                else
                {
                    postEvent(UIEventCode.SNSR_BASKET_INACTIVE, 0);
                    _basketSensorActive = false;
                }
            }
            // Same edge test as for the basket bit, this time on the AC power bit.
            if ((eventFlags & 0x80) != (_lastEventState & 0x80))
            {
                if ((eventFlags & 0x80) != 0)
                {
                    postEvent(UIEventCode.AC_POWER_ACTIVE, 0);
                    _acPowerActive = true;
                }
                else
                {
                    postEvent(UIEventCode.AC_POWER_INACTIVE, 0);
                    _acPowerActive = false;
                }
            }
            // Worked example: for flags 0xA0, 0xA0 & 0x30 is 0x20, and 0x20 / 16 gives 2, which is
            // HeadCodes.HEAD_1000.
            uint headValue = (eventFlags & 0x30) / 16;	// Don't use mask for HEAD_1 for newer 10d firmware
            // Compared with the stored head number rather than with the old flag word, so the
            // first call after start-up always posts a head change.
            if (headValue != _headNumber)
            {
                postEvent(UIEventCode.HEAD_CHANGE, (object)headValue);
                _headNumber = headValue;
            }
            // The whole word is stored, so the next call measures its changes against this one.
            _lastEventState = eventFlags;
        }

        public bool BasketSensorActive
        {
            get { return _basketSensorActive; }
        }

        public bool ACPowerActive
        {
            get { return _acPowerActive; }
        }

        public uint HeadNumber
        {
            // Before any head report the stored value is 4, and 4 & 3 gives 0, which looks like
            // HEAD_200; check HeadNumberValid first.
            get { return _headNumber & (HEAD_MASK); }
        }
        public bool HeadNumberValid
        {
            get { return (_headNumber != INVALID_HEAD_CODE); }
        }

        public bool HeadLoaded
        {
            get
            {
                // True only when a head report has arrived and that report is not the no-head code
                // 3.
                return ((HeadNumberValid) && (_headNumber != NO_HEAD_LOADED));
            }
        }

        /// <summary>
        /// Maps the codes 0 to 3 from HeadCodes, and the internal invalid code 4, to labels; any
        /// other value gives "UNDEFINED".
        /// </summary>
        public string HeadDecode(uint headNumber)
        {
            string rs = "UNDEFINED";
            switch (headNumber)
            {
                case HeadCodes.HEAD_200:
                    rs = "HEAD_0";
                    break;
                case HeadCodes.HEAD_20:
                    rs = "HEAD_1";
                    break;
                case HeadCodes.HEAD_1000:
                    rs = "HEAD_2";
                    break;
                case HeadCodes.HEAD_NONE:
                    rs = "NO_HEAD";
                    break;
                case INVALID_HEAD_CODE:
                    rs = "INVALID";
                    break;
            }

            return rs;
        }
    }
}
