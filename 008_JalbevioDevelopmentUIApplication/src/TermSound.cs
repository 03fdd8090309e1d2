/*
 * Lists the sounds that can be played as sixteen enum members, numbered 0 to 15 with no gaps.
 */
namespace Jalbevio.Development.UIApplication
{
    /// <summary>Identifies the sound to play back.</summary>
    public enum TermSound
    {
        /// <summary>
        /// Because value 0 is the default for any enum, an unset TermSound equals END_PICKUP.
        /// </summary>
        END_PICKUP = 0,
        END_DISPENSE = 1,
        DISP_ALIQUOT = 2,
        DISP_LAST_ALIQUOT = 3,
        END_BLOWOUT = 4,
        BUTTON_PRESS = 5,
        MODE_CHANGE = 6,
        MODE_SELECT = 7,
        EDIT_OK = 8,
        EDIT_ERROR = 9,
        EDIT_CORRECTION = 10,
        EDIT_CANCEL = 11,
        WARNING = 12,
        WAKEUP = 13,
        SUCCESS = 14,
        ERROR = 15,
    }
}
