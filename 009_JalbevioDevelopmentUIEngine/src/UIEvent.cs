/*
 * Defines the event codes that pass through the UIEngine and the UIEvent object that pairs a code
 * with an optional reference. The codes fall into numeric bands: component lifecycle below 100,
 * buttons and sensors from 100, editor events from 200, UI buttons from 210, keyboard characters
 * as offsets from KB_CHAR_BASE, and navigation codes from 1000. UIEvent's static helpers turn a
 * keyboard code into its character, and ToString gives each code a readable name.
 */
using System;

namespace Jalbevio.Development.UIEngine
{
    /// <summary>
    /// UIEngine treats the zero value NULL as "no pending request".
    /// </summary>
    public enum UIEventCode
    {
        //Component Events
        NULL            = 0,
        /// <summary>
        /// The engine sends COMP_INIT and then COMP_ENTER whenever it starts a component at a
        /// level, including a swap at the same level.
        /// </summary>
        COMP_INIT       = 1,
        COMP_ENTER      = 2,
        /// <summary>
        /// Queued once per UIEngine.Update, with the interval in milliseconds as a boxed int
        /// reference.
        /// </summary>
        COMP_UPDATE     = 3,
        COMP_SLEEP      = 4,
        COMP_WAKE       = 5,
        /// <summary>
        /// The engine sends this to a component still on top, just before it is popped or swapped
        /// out.
        /// </summary>
        COMP_EXIT       = 6,
        /// <summary>
        /// The engine sends this to the caller after a pop, with the component that left as the
        /// event reference.
        /// </summary>
        COMP_REENTER    = 7,
        COMP_RERENDER   = 8,
        SYS_TIMER       = 9,
        SYS_RESET       = 10,
        EXCEPT_COMP     = 11,

        //Physical button
        BT_LEFT_DOWN        = 100,
        BT_LEFT_UP          = 101,
        BT_RIGHT_DOWN       = 102,
        BT_RIGHT_UP         = 103,
        BT_ASP_DOWN         = 120, //23 Only
        BT_ASP_UP           = 121, //23 Only
        BT_DSP_DOWN         = 122, //23 Only
        BT_DSP_UP           = 123, //23 Only
        BT_LOAD_DOWN        = 124,
        BT_EJECT_DOWN       = 125,
        BT_LOAD_UP          = 126,
        BT_EJECT_UP         = 127,
        BT_RMT_LEFT_ASP_DOWN    = 130,
        BT_RMT_LEFT_ASP_UP      = 131,
        BT_RMT_LEFT_DSP_DOWN    = 132,
        BT_RMT_LEFT_DSP_UP      = 133,
        BT_RMT_LOAD_DOWN        = 134,
        BT_RMT_EJECT_DOWN       = 135,
        BT_RMT_LOAD_UP          = 136,
        BT_RMT_EJECT_UP         = 137,
        BT_RMT_RIGHT_ASP_DOWN   = 140,
        BT_RMT_RIGHT_ASP_UP     = 141,
        BT_RMT_RIGHT_DSP_DOWN   = 142,
        BT_RMT_RIGHT_DSP_UP     = 143,
        /// <summary>
        /// Sensor and power states are reported as ACTIVE/INACTIVE pairs rather than DOWN/UP.
        /// </summary>
        SNSR_BASKET_ACTIVE      = 150,
        SNSR_BASKET_INACTIVE    = 151,
        AC_POWER_ACTIVE         = 152,
        AC_POWER_INACTIVE       = 153,
        HEAD_CHANGE             = 154,

        //Edit field events
        ED_CANCEL           = 200,
        ED_DONE             = 201,
        ED_START            = 202,
        ED_CLEAR            = 203,
        ED_KEYCHAR          = 204,
        ED_VALID            = 205,
        ED_NEXT             = 206,
        ED_PREV             = 207,
        ED_COPY             = 208,
        ED_RANGE_CHK        = 209,

        //UI Events
        BT_SETUP            = 210,      //69 Only
        BT_HELP             = 211,
        BT_TIP              = 212,      //67 Only
        BT_CLOSE            = 213,
        BT_APCLOSE          = 214,          //oftentimes equiv to enter
        BT_TIP_LOAD         = 216,      //sip only
        BT_TIP_EJECT        = 217,      //sip only
        BT_SCROLLUP         = 220,      //67 Only
        BT_SCROLLDN         = 221,      //67 Only
        BT_SCROLLUP_HD      = 222,      //67 Only
        BT_SCROLLDN_HD      = 223,      //67 Only
        BT_JK_SELECT        = 230,      //sip only
        BT_SINC             = 231,
        BT_BINC             = 232,  
        BT_SDEC             = 233,
        BT_BDEC             = 234,
        BT_LAMP             = 240,      //67 Only
        BT_DIAG             = 250,      //23 Only
        BT_RESET            = 251,      //23 Only
        ELEMENT_SELECT      = 300,

        //Keyboard events (OFFSETS)
        KB_CHAR_BASE        = 400,     //keyboard evts offset - vga keyboards use part of this for misc keys
        KB_CHAR_MAX         = 527,     //keyboard evts mask

        /// <summary>
        /// KB_BACK and KB_FWD sit just past the band, so IsKeyboardChar reports false for them.
        /// </summary>
        KB_BACK             = 528,
        KB_FWD              = 529,


        //MS events
        MS_NUM              = 600,

        //FS Eveants
        FS_SWIPE            = 610,

        //Terminal application requests that no member above covers
        LOGOUT              = 700,      //log the user out and leave the application
        SELECTOR_HELP       = 701,      //help claimed by the mode selector (not BT_HELP, which mode screens handle)
        PROGRAM_UPDATE      = 702,      //monitor tells its caller that the running program was updated
        SYS_SHUTDOWN        = 703,      //shut the system down
        KEY_KEYPAD          = 704,      //editor: switch between keypad and cursor editing

        //Navigational events
        SYS_CALL            = 1000,
        SYS_SWAP            = 1001,
        SYS_EXIT            = 1002,
    }

    /// <summary>
    /// The code is fixed at construction; the reference can be replaced later through
    /// EventReference.
    /// </summary>
    public class UIEvent
    {
        UIEventCode _eventCode;
        Object _eventRef;

        public UIEvent(UIEventCode code, Object objReference)
        {
            _eventCode = code;
            _eventRef = objReference;
        }

        /// <summary>
        /// For events that carry no payload; the reference is null.
        /// </summary>
        public UIEvent(UIEventCode code)
        {
            _eventCode = code;
            _eventRef = null;
        }

        /// <summary>
        /// Both ends are inclusive, so 400 and 527 count as keyboard characters and 528 does not.
        /// </summary>
        public static bool IsKeyboardChar(UIEventCode code)
        {
            return (((int)code >= (int)UIEventCode.KB_CHAR_BASE) &&
                        ((int)code <= (int)UIEventCode.KB_CHAR_MAX));
        }//IsKeyboardChar

        /// <summary>
        /// Subtracts the band base from the code: 465 minus 400 gives 65, which is 'A'. A code
        /// outside the band returns (char)0, which is also what KB_CHAR_BASE itself gives, so
        /// IsKeyboardChar is what tells the two apart.
        /// </summary>
        public static char GetKeyboardChar(UIEventCode code)
        {
            if (IsKeyboardChar(code))
            {
                return (char)((int)code - (int)UIEventCode.KB_CHAR_BASE);
            }
            else
            {
                return (char)0;
            }
        }//GetKeyboardChar

        public UIEventCode EventCode { get { return _eventCode; } }
        public Object EventReference { get { return _eventRef; } set { _eventRef = value; } }
        
        /// <summary>
        /// Names come from this switch, not from the enum identifiers, so some differ. SYS_TIMER
        /// gives TIMER, SYS_RESET gives RESET, and most editor codes are shortened, so ED_KEYCHAR
        /// gives KEY. Codes without a case fall to the default.
        /// </summary>
        public override string ToString()
        {
            string retStr = "UNKNOWN";
            switch (_eventCode)
            {
                case UIEventCode.NULL:
                    retStr = "NULL";
                    break;
                case UIEventCode.COMP_INIT:
                    retStr = "COMP_INIT";
                    break;
                case UIEventCode.COMP_ENTER:
                    retStr = "COMP_ENTER";
                    break;
                case UIEventCode.COMP_REENTER:
                    retStr = "COMP_REENTER";
                    break;
                case UIEventCode.COMP_UPDATE:
                    retStr = "COMP_UPDATE";
                    break;
                case UIEventCode.COMP_SLEEP:
                    retStr = "COMP_SLEEP";
                    break;
                case UIEventCode.COMP_WAKE:
                    retStr = "COMP_WAKE";
                    break;
                case UIEventCode.COMP_EXIT:
                    retStr = "COMP_EXIT";
                    break;
                case UIEventCode.COMP_RERENDER:
                    retStr = "COMP_RERENDER";
                    break;
                case UIEventCode.SYS_TIMER:
                    retStr = "TIMER";
                    break;
                case UIEventCode.SYS_RESET:
                    retStr = "RESET";
                    break;
                case UIEventCode.EXCEPT_COMP:
                    retStr = "EXCEPT_COMP";
                    break;

                //physical buttons
                case UIEventCode.BT_LEFT_DOWN:
                    retStr = "BT_LEFT_DOWN";
                    break;
                case UIEventCode.BT_LEFT_UP:
                    retStr = "BT_LEFT_UP";
                    break;
                case UIEventCode.BT_RIGHT_DOWN:
                    retStr = "BT_RIGHT_DOWN";
                    break;
                case UIEventCode.BT_RIGHT_UP:
                    retStr = "BT_RIGHT_UP";
                    break;
                case UIEventCode.BT_ASP_DOWN:
                    retStr = "BT_ASP_DOWN";
                    break;
                case UIEventCode.BT_ASP_UP:
                    retStr = "BT_ASP_UP";
                    break;
                case UIEventCode.BT_DSP_DOWN:
                    retStr = "BT_DSP_DOWN";
                    break;
                case UIEventCode.BT_DSP_UP:
                    retStr = "BT_DSP_UP";
                    break;
                case UIEventCode.BT_LOAD_DOWN:
                    retStr = "BT_ASP_DBL_DOWN";
                    break;
                case UIEventCode.BT_EJECT_DOWN:
                    retStr = "BT_DSP_DBL_DOWN";
                    break;
                case UIEventCode.SNSR_BASKET_ACTIVE:
                    retStr = "SNSR_BASKET_ACTIVE";
                    break;
                case UIEventCode.SNSR_BASKET_INACTIVE:
                    retStr = "SNSR_BASKET_INACTIVE";
                    break;

                //Edit Field Events
                case UIEventCode.ED_CANCEL:
                    retStr = "CANCEL";
                    break;
                case UIEventCode.ED_DONE:
                    retStr = "DONE";
                    break;
                case UIEventCode.ED_START:
                    retStr = "START";
                    break;
                case UIEventCode.ED_CLEAR:
                    retStr = "CLEAR";
                    break;
                case UIEventCode.ED_KEYCHAR:
                    retStr = "KEY";
                    break;
                case UIEventCode.ED_VALID:
                    retStr = "ED_VALID";
                    break;
                case UIEventCode.ELEMENT_SELECT:
                    retStr = "ELEMENT_SELECT";
                    break;
                case UIEventCode.KB_CHAR_BASE:
                    retStr = "KB_CHAR_BASE";
                    break;
                case UIEventCode.KB_CHAR_MAX:
                    retStr = "KB_CHAR_MAX";
                    break;
                case UIEventCode.SYS_CALL:
                    retStr = "SYS_CALL";
                    break;
                case UIEventCode.SYS_SWAP:
                    retStr = "SYS_SWAP";
                    break;
                case UIEventCode.SYS_EXIT:
                    retStr = "SYS_EXIT";
                    break;
                case UIEventCode.MS_NUM:
                    // The reference's text is added with no separator, so a reference of 3 gives
                    // MS_NUM3.
                    retStr = "MS_NUM" + _eventRef.ToString();
                    break;
                default:
                    // Unlisted codes, such as BT_HELP or a keyboard character inside the band,
                    // give their number: 211 becomes UNKNOWN-211.
                    int code = (int)_eventCode;
                    retStr = "UNKNOWN-" + code.ToString();
                    break;
            }
            return retStr;
        }
    }
}
