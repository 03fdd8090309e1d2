/*
 * Shows eight instrument settings held in TerminalSystemData: six button flags and the tip-load
 * sensor as on/off switches, and the tip-load mode as Automatic or Manual text. Each selection
 * flips the matching flag at once, updates that row's switch state and text, and redraws the list.
 * Rows 6 and 7 keep one rule between them: automatic tip loading is allowed only while the sensor
 * is enabled. On exit the flags are saved and the six button flags are applied to the instrument
 * buttons.
 */
using System.Diagnostics;
using System.Windows.Forms;

using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

using Jalbevio.Development.E4Remote;


//  ====================================================

namespace Jalbevio.Development.UIApplication
{
	class UicSetupInstButtons : SetupSelectorBase
	{
		public const string ModuleID = "SetupInstButtons";

		private string title = Resources.PID_MT_INSTRUMENT_BUTTON_SETUP;

		private TerminalSystemData _tsd;

		private SetupElementDef InstLeftAspButtonOn;
		private SetupElementDef InstRightAspButtonOn;
		private SetupElementDef InstLeftDspButtonOn;
		private SetupElementDef InstRightDspButtonOn;
		private SetupElementDef InstLoadButtonDual;
		private SetupElementDef InstEjectButtonDual;
		private SetupElementDef BasketSensorEnabled;
		private SetupElementDef TipLoadAutomatic;
		
		public UicSetupInstButtons()
			: base("SetupInstButtons", "PID_MT_INSTRUMENT_BUTTON_SETUP")
		{
			_tsd = TerminalSystemData.Instance;
		}

		protected override void LoadSetupElements()
		{
			// Each switch row takes its text and its SW_ON or SW_OFF option from the same flag, so
			// they start in agreement, and HandleSelection keeps them that way.
			string str = TextSelectors.GetStringForValue(TextSelectors.OnOff, _tsd.InstLeftAspButtonOn);
			SetupDispOption sdo;
			if (_tsd.InstLeftAspButtonOn) 
			{
				sdo = SetupDispOption.SW_ON;
			} 
			else 
			{
				sdo = SetupDispOption.SW_OFF; 
			}
			
			InstLeftAspButtonOn = new SetupElementDef(Resources.PID_LB_Left_Aspirate_Button, "", str, FormatCode.TEXT, null, sdo);
			_slf.AddElement(InstLeftAspButtonOn);

			str = TextSelectors.GetStringForValue(TextSelectors.OnOff, _tsd.InstRightAspButtonOn);
			if (_tsd.InstRightAspButtonOn) 
			{
				sdo = SetupDispOption.SW_ON;
			} 
			else 
			{
				sdo = SetupDispOption.SW_OFF; 
			}
			
			InstRightAspButtonOn = new SetupElementDef(Resources.PID_LB_Right_Aspirate_Button, "", str, FormatCode.TEXT, null, sdo);
			_slf.AddElement(InstRightAspButtonOn);

			str = TextSelectors.GetStringForValue(TextSelectors.OnOff, _tsd.InstLeftDspButtonOn);
			if (_tsd.InstLeftDspButtonOn) 
			{
				sdo = SetupDispOption.SW_ON;
			} 
			else 
			{
				sdo = SetupDispOption.SW_OFF; 
			}
			
			InstLeftDspButtonOn = new SetupElementDef(Resources.PID_LB_Left_Dispense_Button, "", str, FormatCode.TEXT, null, sdo);
			_slf.AddElement(InstLeftDspButtonOn);

			str = TextSelectors.GetStringForValue(TextSelectors.OnOff, _tsd.InstRightDspButtonOn);
			if (_tsd.InstRightDspButtonOn) 
			{
				sdo = SetupDispOption.SW_ON;
			} 
			else 
			{
				sdo = SetupDispOption.SW_OFF; 
			}
			
			InstRightDspButtonOn = new SetupElementDef(Resources.PID_LB_Right_Dispense_Button, "", str, FormatCode.TEXT, null, sdo);
			_slf.AddElement(InstRightDspButtonOn);

			str = TextSelectors.GetStringForValue(TextSelectors.OnOff, _tsd.InstLoadButtonDual);
			if (_tsd.InstLoadButtonDual) 
			{
				sdo = SetupDispOption.SW_ON;
			}
			else
			{
				sdo = SetupDispOption.SW_OFF;
			}
			
			InstLoadButtonDual = new SetupElementDef(Resources.PID_LB_Tip_Load_Buttons, "", str, FormatCode.TEXT, null, sdo);
			_slf.AddElement(InstLoadButtonDual);
			
			str = TextSelectors.GetStringForValue(TextSelectors.OnOff, _tsd.InstEjectButtonDual);
			if (_tsd.InstEjectButtonDual) 
			{
				sdo = SetupDispOption.SW_ON;
			}
			else
			{
				sdo = SetupDispOption.SW_OFF;
			}
			
			InstEjectButtonDual = new SetupElementDef(Resources.PID_LB_Tip_Eject_Buttons, "", str, FormatCode.TEXT, null, sdo);
			_slf.AddElement(InstEjectButtonDual);
			
			str = TextSelectors.GetStringForValue(TextSelectors.OnOff, _tsd.BasketSensorEnabled);
			if (_tsd.BasketSensorEnabled) 
			{
				sdo = SetupDispOption.SW_ON;
			}
			else
			{
				sdo = SetupDispOption.SW_OFF;
			}
			
			BasketSensorEnabled = new SetupElementDef(Resources.PID_LB_Tip_Load_Sensor, "", str, FormatCode.TEXT, null, sdo);
			_slf.AddElement(BasketSensorEnabled);
			
			// The mode row uses NORMAL display rather than a switch, so HandleSelection updates
			// only its text.
			str = TextSelectors.GetStringForValue(TextSelectors.AutomaticManual, _tsd.TipLoadAutomatic);

			TipLoadAutomatic = new SetupElementDef(Resources.PID_LB_Tip_Load_Mode, "", str, FormatCode.TEXT, null, SetupDispOption.NORMAL);
			_slf.AddElement(TipLoadAutomatic);

			SingleTouchSelection = false;
		}
		
		/// <summary>
		/// The index is the row's position in LoadSetupElements: 0 to 3 are the aspirate and
		/// dispense buttons, 4 is load, 5 is eject, 6 is the sensor and 7 is the mode. Each toggle
		/// updates the stored flag first, then sets the switch and text from it.
		/// </summary>
		protected override bool HandleSelection(int selection)
		{
			switch (selection)
			{
				case 0:
					_tsd.InstLeftAspButtonOn = ! _tsd.InstLeftAspButtonOn;
					InstLeftAspButtonOn.SetOnOffOption (_tsd.InstLeftAspButtonOn);
					InstLeftAspButtonOn._dataRef = TextSelectors.GetStringForValue (TextSelectors.OnOff, _tsd.InstLeftAspButtonOn);
					break;
				
				case 1:
					_tsd.InstRightAspButtonOn = ! _tsd.InstRightAspButtonOn;
					InstRightAspButtonOn.SetOnOffOption(_tsd.InstRightAspButtonOn);
					InstRightAspButtonOn._dataRef = TextSelectors.GetStringForValue (TextSelectors.OnOff, _tsd.InstRightAspButtonOn);
					break;
				
				case 2:
					_tsd.InstLeftDspButtonOn = ! _tsd.InstLeftDspButtonOn;
					InstLeftDspButtonOn.SetOnOffOption(_tsd.InstLeftDspButtonOn);
					InstLeftDspButtonOn._dataRef = TextSelectors.GetStringForValue (TextSelectors.OnOff, _tsd.InstLeftDspButtonOn);
					break;
				
				case 3:
					_tsd.InstRightDspButtonOn = ! _tsd.InstRightDspButtonOn;
					InstRightDspButtonOn.SetOnOffOption(_tsd.InstRightDspButtonOn);
					InstRightDspButtonOn._dataRef = TextSelectors.GetStringForValue (TextSelectors.OnOff, _tsd.InstRightDspButtonOn);
					break;
				
				case 4:
					_tsd.InstLoadButtonDual = ! _tsd.InstLoadButtonDual;
					InstLoadButtonDual.SetOnOffOption(_tsd.InstLoadButtonDual);
					InstLoadButtonDual._dataRef = TextSelectors.GetStringForValue (TextSelectors.OnOff, _tsd.InstLoadButtonDual);
					break;
					
				case 5:
					_tsd.InstEjectButtonDual = ! _tsd.InstEjectButtonDual;
					InstEjectButtonDual.SetOnOffOption(_tsd.InstEjectButtonDual);
					InstEjectButtonDual._dataRef = TextSelectors.GetStringForValue (TextSelectors.OnOff, _tsd.InstEjectButtonDual);
					break;
					
				case 6:
					_tsd.BasketSensorEnabled = ! _tsd.BasketSensorEnabled;
					BasketSensorEnabled.SetOnOffOption(_tsd.BasketSensorEnabled);
					BasketSensorEnabled._dataRef = TextSelectors.GetStringForValue (TextSelectors.OnOff, _tsd.BasketSensorEnabled);

					// Turning the sensor on leaves the mode alone. Turning it off while the mode
					// is Automatic forces Manual, rewrites the mode text and plays the correction
					// sound.
					if (! _tsd.BasketSensorEnabled && _tsd.TipLoadAutomatic)
					{
						// require that tip load is manual when sensor is disabled
						_tsd.TipLoadAutomatic = false;
						TipLoadAutomatic._dataRef = TextSelectors.GetStringForValue (TextSelectors.AutomaticManual, _tsd.TipLoadAutomatic);

						_mf.PlaySound (TermSound.EDIT_CORRECTION);
					}
					break;
				
				case 7:
					// With the sensor off, the mode is forced to Manual and the sound plays on
					// every press, even if it was already Manual. With the sensor on, the mode
					// simply flips.
					if (! _tsd.BasketSensorEnabled)
					{
						// if sensor is disabled, require manual load mode
						_tsd.TipLoadAutomatic = false;
						_mf.PlaySound (TermSound.EDIT_CORRECTION);
					}
					else
					{
						_tsd.TipLoadAutomatic = ! _tsd.TipLoadAutomatic;
					}

					// The text is rewritten after both branches, so it always matches the stored
					// mode.
					TipLoadAutomatic._dataRef = TextSelectors.GetStringForValue (TextSelectors.AutomaticManual, _tsd.TipLoadAutomatic);
					break;
			}

			_slf.DisplayAll();
			
			return true;
		}

		protected override void Exit()
		{
			base.Exit ();

			// Flags are saved before they are applied. The sensor and mode flags are saved but not
			// passed to ButtonManager.
			_tsd.UpdateAll ();

			//  =============
			// Process buttons
			ButtonManager.Instance.EnableInstButtons(_tsd.InstLeftAspButtonOn, _tsd.InstRightAspButtonOn,
													 _tsd.InstLeftDspButtonOn, _tsd.InstRightDspButtonOn,
													 _tsd.InstLoadButtonDual, _tsd.InstEjectButtonDual);
		}
	}
}
