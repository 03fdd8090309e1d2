/*
 * Defines three enums of mode and parameter-group codes; each value follows declaration order from
 * zero, except one explicitly numbered member.
 */
namespace Jalbevio.Development.E4Remote
{
  public enum UI_Mode
  {
    CM_BASIC,

    CM_ADVANCED,

    CM_MULTI,

    CM_MANUAL,

    CM_REVERSE,

    CM_DILUTE,

    CM_TITRATE,

    /// <summary>
    /// Set explicitly to 253, leaving a gap after CM_TITRATE, which is 6; inserting a member before
    /// it shifts the values that follow it.
    /// </summary>
    CM_ARCHIVE = 253
  }

  public enum ProgramMode
  {
	MODE_BASIC = 0,
	MODE_ADVANCED,
	MODE_MULTIDISPENSE,
	MODE_REVERSE,
	MODE_DILUTE,
	MODE_TITRATE,
	MODE_MANUAL_ASP,
	MODE_CUSTOM,
	MODE_PROTOCOL,
	MODE_BLOWOUT,
	MODE_RESET,
	MODE_MANUAL_DSP,
	MODE_SERVO_ASP,
	MODE_SERVO_DSP,
	MODE_REVERSE_IN,
	MODE_REVERSE_OUT,
	MODE_REVERSE_BO,
	MODE_REVERSE_RESET,
	MODE_BLOWOUT_WAIT
  }; 
  public enum ParmGroup
  {
	PARM_STANDARD = 0,
	PARM_FIXED_VOLS,
	PARM_SEQUENCED_VOLS,
  }; 
}
