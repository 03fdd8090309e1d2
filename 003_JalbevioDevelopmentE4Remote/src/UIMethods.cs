using System;
using System.Text;
using System.Globalization;
using Jalbevio.Development;
using Jalbevio.Development.RAP;


namespace Jalbevio.Development.E4Remote
{
	/// <summary>
	/// Each public method sends one "IM" command, named by its first string parameter, and throws
	/// RapException when either the transaction or the device return code is nonzero.
	/// </summary>
	public class UIMethods
	{
		/// <summary>
		/// Every command reply carries at least these two strings. Index 0 is the transaction and
		/// index 1 is the device return code, which all methods compare with "0".
		/// </summary>
		private const uint DEFAULT_RETURNS = 2;	// command transaction, return code
		private const bool SK_ON = true;
		private const bool SK_OFF = false;
		/// <summary>
		/// One builder is reused for every command, and StartCommandMsg resets it each time. Calls
		/// on one instance must therefore not overlap.
		/// </summary>
		private MsgBuilder mb;
		/// <summary>
		/// This buffer is shared by CallRemoteNoParm and is reused across calls, unlike the local
		/// return arrays in the other methods.
		/// </summary>
		string[] respStrings;
		private ClientConnection cc;

    	//error and warning messages
    	//NOTE that these must match the indices of the corresponding enums in the instrument
    	private readonly String[] errorMsgs = new String[] {
    		"No Error",
    		"App Assert",
    		"Sys Assert",
    		"Hard Fault",
    		"Bus Fault",
    		"Mem Mgr Exc",
    		"Use Fault",
    		"Stk Oflow",
    		"RAM Fault",
    		"ROM Fault",
    		"NVRAM Fault",
    		"Flash Corrupt",
    		"Power Fail",
    		"Unexpected WD",
    		"Low Power Reset",
    		"Software Reset",
    		"Ext Clock Failed",
    		"32KHz Clock Failed",
    		"Time/Date Clock Failed",
    		"FW Upgrade Failed"		
    		};
    		
   		private readonly String[] warningMsgs = new String[] {
    		"Norm Wakeup",	
    		"LCD Error",
    		"Audio Error",
    		"NVRAM Restored",
    		"Low Power",			
    		"Clock Failed",
    		"Unexpected Reset",
    		"Cold Start",
    		"New Firmware",
    		"Memory Clear",
    		"Time/Date Reset",
    		"NVRAM Initialized",
    		"No Factory Record",
    		"SDCard Content Error",	
    		"Time/Date Reinited",			
			"SDCard Not Authentic",
			"SD Card Failed",
			"SD Card Disabled"
			};

		//event icons
		public const ushort ICON_LOCK= 1;
		/// <summary>
		/// The ICON_* values are single bits, so they can be combined with OR for
		/// UI_SetOptionIcons.
		/// </summary>
		public const ushort ICON_AUTOBLOWOUT = 2;
		public const ushort ICON_MIX = 4;
		public const ushort ICON_AUTOPACE = 8;
		public const ushort ICON_VOLUMESEQUENCE = 16;
		public const ushort ICON_USB = 32;

		/// <summary>
		/// The BM_* icon values are sequential indices, not bit flags.
		/// </summary>
		public const ushort BM_WARNING_ICON = 0;
		public const ushort BM_ERROR_ICON = 1;
		public const ushort BM_CHECK_ICON = 2;
		public const ushort BM_INFO_ICON = 3;

		/// <summary>
		/// With 0, the prompt uses the device's default sound level.
		/// </summary>
		public const ushort PROMPT_DEFAULT_SOUNDLEVEL = 0;

		/// <summary>
		/// The IPOP_* strings are bitmap names for UI_PromptBM. They are sent as plain strings, not
		/// Unicode.
		/// </summary>
		public const String IPOP_TIPLOAD = "tipload";
		public const String IPOP_TIPEJECT = "tipeject";
		public const String IPOP_TIPACTION = "tipaction";
		public const String IPOP_SETTINGS = "settings";
		public const String IPOP_OPTIONS = "options";
		public const String IPOP_HEADLOAD = "headload";
		public const String IPOP_NOHEAD = "nohead";
		public const String IPOP_LOGIN = "login";
		public const String IPOP_LOGOUT = "logout";
		public const String IPOP_WARNING = "warning";
		public const String IPOP_POWER = "power";

		//device sounds
		public enum DEVICE_SOUNDIDS
		{
			SOUND_END_PICKUP = 0,
			SOUND_END_DISPENSE,
			SOUND_DISP_ALIQUOT,
			SOUND_DISP_LAST_ALIQUOT,
			SOUND_END_BLOWOUT,
			SOUND_BUTTON_PRESS,
			SOUND_MODE_CHANGE,
			SOUND_MODE_SELECT,
			SOUND_EDIT_OK,
			SOUND_EDIT_ERROR,
			SOUND_EDIT_CORRECTION,
			SOUND_EDIT_CANCEL,
			SOUND_WARNING,
			SOUND_WAKEUP,
			SOUND_SUCCESS,
			SOUND_ERROR,

			/// <summary>
			/// This shares the value 15 with SOUND_ERROR and marks the highest valid code, not a
			/// separate sound.
			/// </summary>
			MAX_SOUND_CODE = 15

		} 

		//firmware control states
		public enum DEVICE_DISPLAY_STATE
		{
		    OFF,
		    ON
		}

		//soft key arrows
		public enum ARROWSOFTKEYS
		{
		    SK_NONE,
		    SK_UPDOWN,
		    SK_UP,
		    SK_DOWN
		}

		public enum TIMEDISP_FORMAT
		{
		    DISP_12HR,
		    DISP_24HR,
		    DISP_NONE
		}

		public UIMethods(ClientConnection cc)
		{
			this.cc = cc;
			mb = new MsgBuilder();
		}


		/// <summary>
		/// Use this for commands that take no arguments and only need the standard two-string
		/// reply.
		/// </summary>
		private void CallRemoteNoParm(String remoteFunctionName)
		{
			uint transStatus;
			mb.StartCommandMsg("IM", cc.NextMsgNumber ());
			mb.AddStringParameter(remoteFunctionName);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref respStrings, DEFAULT_RETURNS);
			// The transaction status is checked first, so respStrings[1] is only read when the
			// transport reports success. A non-"0" device return code still fails the call.
			if ((transStatus != 0) || (!respStrings [1].Equals ("0"))) {
				throw new RapException (CreateExceptionString (remoteFunctionName, transStatus, respStrings [1]));
			}
		}


		/// <summary>
		/// The message reads as "&lt;method&gt; failed - &lt;status&gt; (&lt;decoded status&gt;)",
		/// followed by " Return code: &lt;code&gt;" only when a return code string exists.
		/// </summary>
		private string CreateExceptionString (string methodName, uint transStatus, string returnCodeString)
		{
			StringBuilder errstr = new StringBuilder (methodName);
			errstr.Append (" failed - ");
			errstr.Append (transStatus.ToString ());
			errstr.Append (" (");
			errstr.Append (cc.DecodeTransactionStatus(transStatus));
			errstr.Append (")");
			if (returnCodeString != null) {
				errstr.Append (" Return code: ");
				errstr.Append (returnCodeString);
			}
			return errstr.ToString ();
		}


    	/// <summary>
		/// Gets the startup error message.
		/// </summary>
		/// <param name="msg">Errorcode</param>
		/// <returns>English error string</returns>
    	public string GetStartupErrorMsg(int msg)
    	{
    		// Codes 1 to 19 index errorMsgs directly, so 0 and anything at or past its length fall
    		// through. For example, 3 gives "Hard Fault".
    		if (msg > 0 && msg < errorMsgs.Length)
    		{
    			return errorMsgs[msg];
    		}
    		// Warnings are offset by 1000, so 1001 maps to warningMsgs[1] ("LCD Error"). Exactly
    		// 1000 is excluded, so "Norm Wakeup" at index 0 is never returned.
    		if (msg > 1000 && msg - 1000 < warningMsgs.Length)
    		{
    			msg -= 1000;
    			return warningMsgs[msg];
    		}
    		
    		// Unknown codes, including 0, return an empty string rather than throwing, so callers
    		// must treat "" as "no message".
    		return "";
    	}
    	
		/// <summary>
		/// Sets the Textbox labels and values, and makes the labels and values available for the seelcted page
	    /// </summary>
		/// <param name="boxNumber">Box number (0-5)</param>
	    /// <param name="labelText">Text to set the label.</param>
	    /// <param name="boxText">Text to set the textbox.</param>
	    /// <returns></returns>
		public void UI_EnableTextBox(ushort boxNumber, string labelText, string boxText)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_EnableTB");
			mb.AddStringParameter(boxNumber.ToString());
			// The labels and text are sent as Unicode strings, while the box number and the
			// command name are sent as plain strings.
			mb.AddUnicodeStringParameter(labelText);
			mb.AddUnicodeStringParameter(boxText);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_EnableTB", transStatus, theReturnStrings[1]));
			}
		}


 	   /// <summary>
	    /// Sets the label for a page textbox
	    /// </summary>
		/// <param name="boxNumber">Box number (0-5)</param>
	    /// <param name="labelText">New label text.</param>
	    /// <returns></returns>
		public void UI_SetLabelTB(ushort boxNumber, string labelText)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_SetLabelTB");
			mb.AddStringParameter(boxNumber.ToString());
			mb.AddUnicodeStringParameter(labelText);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_SetLabelTB", transStatus, theReturnStrings[1]));
			}
		}


	    /// <summary>
	    /// Sets the text for a page textbox
	    /// </summary>
		/// <param name="boxNumber">Box number (0-5)</param>
	    /// <param name="text">New box text.</param>
	    /// <returns></returns>
		public void UI_SetTextTB(ushort boxNumber, string text)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_SetTextTB");
			mb.AddStringParameter(boxNumber.ToString());
			mb.AddUnicodeStringParameter(text);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_SetTextTB", transStatus, theReturnStrings[1]));
			}
		}


	    /// <summary>
	    /// Sets the icons for options page.
	    /// ICON_LOCK 0x01
		/// ICON_AUTOBLOWOUT 0x02
		/// ICON_MIX 0x04
		/// ICON_AUTOPACE 0x08
		/// ICON_VOLUMESEQUENCE 0x10
		/// ICON_USB 0x20
	    /// </summary>
		/// <param name="icons">ushort of icons to set</param>
	    /// <returns></returns>
		public void UI_SetOptionIcons(ushort icons)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_SetOptIcons");
			// The icons value is a bitmask of the ICON_* flags, sent as decimal. For example,
			// ICON_LOCK|ICON_MIX is sent as "5".
			mb.AddStringParameter(icons.ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_SetOptIcons", transStatus, theReturnStrings[1]));
			}
		}

    /// <summary>
    /// Resets all textboxes on the current page.
    /// (Clears out the label and text for each box)
    /// </summary>
    /// <returns></returns>
		public void UI_ResetAllTextBoxes()
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_ResetTB");
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_ResetTB", transStatus, theReturnStrings[1]));
			}
		}


    /// <summary>
    /// Removes the textbox from the active page.
    /// </summary>
	/// <param name="boxNumber">Box number (0-5)</param>
    /// <returns></returns>
		public void UI_RemoveTextBox(ushort boxNumber)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_RemoveTB");
			mb.AddStringParameter(boxNumber.ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_RemoveTB", transStatus, theReturnStrings[1]));
			}
		}

   	/// <summary>
   	/// Sets the title string for the main display page.
    /// </summary>
    /// <param name="titleText">Title string to be displayed (16 char max)</param>
    /// <returns></returns>
     	public void UI_SetTitleMF(string titleText)
     	{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_TitleMF");
			mb.AddUnicodeStringParameter(titleText);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_TitleMF", transStatus, theReturnStrings[1]));
			}
		}
    	

	    /// <summary>
	    /// Sets the Mode text string for the main display page.
	    /// </summary>
		/// <param name="modeText">Mode string to be displayed (6 char max)</param>
	    /// <returns></returns>
		public void UI_SetModeTextMF(string modeText)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_ModeTextMF");
			mb.AddUnicodeStringParameter(modeText);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_ModeTextMF", transStatus, theReturnStrings[1]));
			}
		}

	    /// <summary>
			/// Sets the alt Mode text string for the main display page.
		/// </summary>
		/// <param name="altModeText">Mode string to be displayed (6 char max)</param>
	    /// <returns></returns>
		public void UI_SetAltModeTextMF(string altModeText)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_AltModeTextMF");
			mb.AddUnicodeStringParameter(altModeText);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_AltModeTextMF", transStatus, theReturnStrings[1]));
			}
		}

	    /// <summary>
	    /// Sets the Sub text string for the main display page.
	    /// </summary>
		/// <param name="subText">String to be placed under the modetext (24 char max)</param>
	    /// <returns></returns>
		public void UI_SetSubTextMF(string subText)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_SubTextMF");
			mb.AddUnicodeStringParameter(subText);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_SubTextMF", transStatus, theReturnStrings[1]));
			}
		}
	    
	    /// <summary>
	    /// Sets the Alt Sub text string for the main display page.
	    /// </summary>
		/// <param name="altSubText">String to be placed under the alt modetext (24 char max)</param>
	    /// <returns></returns>
		public void UI_SetAltSubTextMF(string altSubText)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_AltSubTextMF");
			mb.AddUnicodeStringParameter(altSubText);
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_AltSubTextMF", transStatus, theReturnStrings[1]));
			}
		}

	    /// <summary>
	    /// Sets the LEDs on the handle
	    /// </summary>
		/// <param name="leds">Bitfield of the leds to set.(See DeviceUILedFlags)</param>
	    /// <returns></returns>
		public void UI_SetLeds(uint leds)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_SetLeds");
			mb.AddStringParameter(leds.ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_SetLeds", transStatus, theReturnStrings[1]));
			}
		}



	    /// <summary>
	    /// Pops up an error/informational message on the screen for a specified length of time
	    /// </summary>
		/// <param name="header">Pops up bar meassage (37 char max)</param>
		/// <param name="text">Text message (300 char max)</param>
		/// <param name="timeout">Timeout in seconds. 0 to display until a key or OnError message is received.</param>
	    /// <returns></returns>
		public void UI_Prompt(String header, String text, int timeout, ushort icon, int soundLevel)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_Prompt");
			mb.AddUnicodeStringParameter(header);
			mb.AddUnicodeStringParameter(text);
			// The timeout, icon and sound level are sent as decimal text in exactly this order
			// after the two Unicode strings.
			mb.AddStringParameter(timeout.ToString());
			mb.AddStringParameter(icon.ToString());
			mb.AddStringParameter(soundLevel.ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_Prompt", transStatus, theReturnStrings[1]));
			}
		}
		
 		
 	    /// <summary>
	    /// Pops up a bitmap on the prompt display screen for a specified length of time
	    /// </summary>
		/// <param name="iconName">Bitmap name to be displayed</param>
		/// <param name="timeout">Timeout value (msecs)</param>
		/// <param name="soundLevel">Sound level (see DevicePromptSoundLevels)</param>
	    /// <returns></returns>	
		public void UI_PromptBM(string iconName, int timeout, int soundLevel)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_PromptBM");
			mb.AddStringParameter(iconName);
			mb.AddStringParameter(timeout.ToString());
			mb.AddStringParameter(soundLevel.ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_PromptBM", transStatus, theReturnStrings[1]));
			}
		}
		
		/// <summary>
	    /// Cancels any prompt on the prompt display screen 
	    /// </summary>
	    /// <returns></returns>	
		public void UI_PromptCancel()
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_CancelPrompt");
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_CancelPrompt", transStatus, theReturnStrings[1]));
			}
		}

		/// <summary>
    	/// Controls the appearance of the softkey arrows.
    	/// </summary>
    	/// <param name="sk">ARROWSOFTKEYS value.</param>
    	/// <returns></returns>
     	public void UI_SetSkArrows(ARROWSOFTKEYS sk)
     	{
			uint transStatus; 
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_SetSkArrows");
			// The enum's ordinal is sent: SK_NONE=0, SK_UPDOWN=1, SK_UP=2, SK_DOWN=3. The order of
			// the enum members must not change.
			mb.AddStringParameter (Convert.ToInt32 (sk).ToString ());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_SetSkArrows", transStatus, theReturnStrings[1]));
			}
    	}

		/// <summary>
		/// Controls the appearance of the softkey arrows.
		/// </summary>
    	/// <param name="leftUp">Set to UP, if true</param>
    	/// <param name="leftDown">Set to DOWN, if true</param>
    	/// <param name="rightUp">Set to UP, if true</param>
    	/// <param name="rightDown">Set to DOWN, if true</param>
		public void UI_SetSkArrows(bool leftUp, bool leftDown, bool rightUp, bool rightDown)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			// This overload uses a separate command that takes four 0/1 flags, sent in the order
			// leftUp, leftDown, rightUp, rightDown.
			mb.AddStringParameter("UI_SetSkArrows2");
			mb.AddStringParameter(Convert.ToInt32(leftUp).ToString());
			mb.AddStringParameter(Convert.ToInt32(leftDown).ToString());
			mb.AddStringParameter(Convert.ToInt32(rightUp).ToString());
			mb.AddStringParameter(Convert.ToInt32(rightDown).ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_SetSkArrows2", transStatus, theReturnStrings[1]));
			}
		}

 	   /// <summary>
 	   /// Controls the format for the time display.
 	   /// </summary>
    	/// <param name="tdf">TIMEDISP_FORMAT value determining the format of the time display.</param>
    	/// <returns></returns>
     	public void UI_SetTimeDisplayFormat(TIMEDISP_FORMAT tdf)
     	{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_SetTimeDispFmt");
			// The ordinal is sent: DISP_12HR=0, DISP_24HR=1, DISP_NONE=2.
			mb.AddStringParameter (Convert.ToInt32 (tdf).ToString ());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_SetTimeDispFmt", transStatus, theReturnStrings[1]));
			}
		}

    /// <summary>
    /// This function allows Player to force the instrument to sleep.
    /// </summary>
    /// <returns></returns>
     	public void UI_Sleep()
     	{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_Sleep");
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_Sleep", transStatus, theReturnStrings[1]));
			}
		}


	    /// <summary>
	    /// This function allows Player to force the instrument to wakeup.
	    /// </summary>
	    /// <returns></returns>
		public void UI_Wakeup()
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_Wakeup");
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_Wakeup", transStatus, theReturnStrings[1]));
			}
		}


    	/// <summary>
    	/// This function allows Player to force the instrument to shut down.
    	/// </summary>
    	/// <returns></returns>
    	public void UI_Shutdown()
    	{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_Shutdown");
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_Shutdown", transStatus, theReturnStrings[1]));
			}
		}


	    /// <summary>
	    /// Enables the display of the current volume in the cascade. 
	    /// </summary>
		/// <param name="enable">true (enabled) or false (disabled) </param>
	    /// <returns></returns>
		public void UI_EnableVolumeDisplay(bool enable)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_EnaVolDispPF");
			mb.AddStringParameter(Convert.ToInt32(enable).ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_EnaVolDispPF", transStatus, theReturnStrings[1]));
			}
		}


    	/// <summary>
    	/// Sets the volume offset
    	/// </summary>
		/// <param name="offsetNum">Offset number (see DeviceVolumeOffsetNumber enum)</param>
		/// <param name="offsetVolume"> Volume to add to the calculated volume to get the offset value (ex. 1 will add 1ul
		/// to the volume )</param>
    	/// <returns></returns>
    	public void UI_SetVolumeOffset(int offsetNum, float offsetVolume)
    	{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_VolOffPF");
			mb.AddStringParameter(offsetNum.ToString());
			// The float is formatted with the invariant culture, so a period decimal separator is
			// sent on every locale.
			mb.AddStringParameter(offsetVolume.ToString(CultureInfo.InvariantCulture));
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_VolOffPF", transStatus, theReturnStrings[1]));
			}
		}


	    /// <summary>
		/// Resets volume offsets to zero.
	    /// </summary>
	    /// <returns></returns>
		public void UI_ResetVolumeOffsets()
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_ResVolOffPF");
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_ResVolOffPF", transStatus, theReturnStrings[1]));
			}
		}


	    /// <summary>
	    /// Play a specified sound, for the number of repeats, at the specified volume level
	    /// </summary>
		/// <param name="id">DeviceSoundIds value indicating the sound to play</param>
		/// <param name="repeats">Number of repeats 0 to n</param>
		/// <param name="volume">Volume (0-100)</param>
	    /// <returns></returns>
		public void UI_PlaySound(DEVICE_SOUNDIDS id, int repeats, int volume)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_PlaySound");
			// The enum's underlying integer is sent, so these values must stay in step with the
			// device's sound table.
			mb.AddStringParameter(((int)id).ToString());
			// Only the low byte is sent, so a value of 256 repeats becomes 0 and -1 becomes 255.
			// The device sees a value from 0 to 255.
			mb.AddStringParameter((repeats & 0xFF).ToString());
			// The volume is masked the same way, so a value of 300 arrives as 44. Callers should
			// keep it within 0 to 100 themselves.
			mb.AddStringParameter((volume & 0xFF).ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_PlaySound", transStatus, theReturnStrings[1]));
			}
		}


    	/// <summary>
		/// Returns any pending events.
		/// </summary>
		/// <returns>Number of events in return array</returns>
		/// <param name="events">Preallocated array of events. Will be populated with up to 10 events.</param>
    	public int IO_GetRecentEvents(ref int [] events)
    	{
			uint transStatus;
			int numberReturned = 0;
			// The reply holds the transaction, return code and event count, then the events, in a
			// six-slot array.
			string[] theReturnStrings = new string[6];

			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("IO_GetRecentEvents");
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 6);
			if ((transStatus == 0) && (theReturnStrings [1].Equals ("0"))) {
				try {
					// An unparsable count is left at 0, so the call reports no events instead of
					// failing.
					numberReturned = Convert.ToInt32 (theReturnStrings [2]);
				} catch (Exception) {
					//ignore
				}
				if (numberReturned > 0) {
					// The count from the device is trusted as is. Events land at
					// theReturnStrings[3 + i], and the caller's array must be large enough for
					// them.
					for (int i = 0; i < numberReturned; i++) {
						try {
							// An event that does not parse is skipped, which leaves the caller's
							// previous value in that slot.
							events [i] = Convert.ToInt32 (theReturnStrings [(3 + i)]);
						} catch (Exception) {
							//Ignore
						}
					}
				}
			} else {
				throw new RapException (CreateExceptionString ("IO_GetRecentEvents", transStatus,
					theReturnStrings [1]));
			}
			// This is the count the device reported, even when some events did not parse.
			return numberReturned;
		}


		/// <summary>
		/// Resets Player instance back to current mode home page
		/// </summary>
		/// <returns></returns>
		public void UI_ResetScreen()
		{
			CallRemoteNoParm("UI_ResetScreen");
		}

		/// <summary>
		/// Notifies the UI manager of the current head state;
		/// used control topbar alert indications for continue with no head. 
		/// </summary>
		/// <param name="enable">true or false</param>
		/// <returns></returns>
		public void UI_NoHeadOperation(bool enable)
		{
			uint transStatus;
			string[] theReturnStrings = new string[2];
			mb.StartCommandMsg("IM", cc.NextMsgNumber());
			mb.AddStringParameter("UI_NoHeadOp");
			// The flag is sent as "1" or "0", in the same way as the Int32 conversions in the
			// other methods.
			mb.AddStringParameter(Convert.ToInt16(enable).ToString());
			transStatus = cc.ProcessCommandTransaction(mb.GetBytes(), ref theReturnStrings, 2);
			if ((transStatus != 0) || (!theReturnStrings[1].Equals("0")))
			{
				throw new RapException(CreateExceptionString("UI_NoHeadOp", transStatus, theReturnStrings[1]));
			}
		}
	}
}
