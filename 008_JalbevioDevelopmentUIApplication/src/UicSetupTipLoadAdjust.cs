using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Screen for nudging one head's engage and pull-up tip-load positions in steps of
    /// ADJUSTMENT_FACTOR motor steps. Each key press writes the new position to the model
    /// configuration at once; Save persists it, Cancel writes back the values captured on entry.
    /// </summary>
    public class UicSetupTipLoadAdjust : UIComponent
    {
        public const string ModuleID = "UicSetupTipLoadAdjust";

        #region Private_Members
        		private const int MAX_OFFSET = 20;
		private const int MIN_OFFSET = -20;
		/// <summary>
		/// One offset unit equals 32 steps, so the allowed range of -20..+20 spans -640..+640 steps
		/// from the default.
		/// </summary>
		private const int ADJUSTMENT_FACTOR = 32; //factor used to calculate ~2deg of rotation
        private MainFrame _mf;
        private RemoteDisplayProxy _rdp;
        private PipetteEngineProxy _pep;
        private TipLoadAdjustFrame _tlaf;
        private PipetteDataProxy _pdp;
        private E4Remote.ModelConfiguration _mc;
        private UicActiveSelector _selector;
		private int _engageOffset; 
		private int _retractOffset;  
		private int _saveEngageAbs;
		private int _saveRetractAbs;
        private uint _headNumber;

        #endregion Private_Members

        #region Constructors and Destructors

        public UicSetupTipLoadAdjust() : base(ModuleID)
        {
            this._mf = MainFrame.Instance;            
            this._rdp = RemoteDisplayProxy.Instance;
            this._pep = PipetteEngineProxy.Instance;
            this._tlaf = TipLoadAdjustFrame.Instance;
            this._pdp = PipetteDataProxy.Instance;
            this._mc = _pdp.ModelConfiguration;
            this._selector = (UicActiveSelector)this._uie.GetComponentById("ActiveSelector");
        }

        #endregion Constructors and Destructors

        #region EventHandler
        #region SoftKeys
        private void SKCancel()
        {
			RestoreParms();
            this._uie.Exit();
        }

        private void SKSave()
        {
            this._pdp.SavePersistData();
            this._uie.Exit();
        }
        #endregion SoftKeys 

        #region Setup Methods 

        /// <summary>
        /// The head number and the saved absolute values are read here on every Setup; Reentry
        /// after the tip eject or tip load popups keeps the saved values captured on Entry.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();

            this._tlaf.ShowFrame();
            this._tlaf.Heading = Resources.PID_LB_Adjust_Tip_Load_Positions;
            this._tlaf.ButtonsOn = true;
            this._tlaf.ResetButtonText = Resources.PID_ST_RESET;
            this._tlaf.Label1 = Resources.PID_LB_Engage_Position;
            this._tlaf.Label2 = Resources.PID_LB_Pull_Up_Distance;
            if (TerminalUserData.Instance.LanguageCode == (uint)LanguageCode.PORTUGUESE_BRAZIL || TerminalUserData.Instance.LanguageCode == (uint)LanguageCode.SPANISH)
            {
                this._tlaf.LabelFontSize = 24.0;
            }
            else
            {
                this._tlaf.LabelFontSize = 32.0;
            }
            // This first call shows offsets left over from the previous visit. The values are only
            // correct after the LoadParms call below.
            this.UpdateDisplay();
            this._mf.SetPopupMode(PopupMode.INFO_OK);
            this._mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_SAVE, new SoftKeyHandler(SKSave), true);
            this._mf.SetSoftKey(SoftKey.RIGHT, Resources.PID_SK_CANCEL, new SoftKeyHandler(SKCancel), true);
            this._rdp.DisplayPopupIcon("settings");
            _headNumber = _selector.HeadNumber;
            // Refresh before LoadParms so that the saved absolute values come from the current
            // configuration and not from a stale copy.
            _mc.RefreshAll();
			LoadParms();
			UpdateDisplay();
        }

		///<summary> Used by special TL Adj screen.  Checks if Offset angle is within limits.</summary>
		private int RangeCheckOffset(int value)
		{
			if(value > MAX_OFFSET) 
			{
				value = MAX_OFFSET;
			}
			else if(value < MIN_OFFSET)
			{
				value = MIN_OFFSET;
			}
			return value;
		}

		///<summary>
		///Used by special TL Adj screen.  Loads current values from modelconfiguration application and converts it to angular offset.
		///</summary>
		private void LoadParms()
		{
			// Head 0 maps to the 200 values, head 1 to the 20 values and head 2 to the 1000
			// values, and the other three methods use the same mapping.
			switch(_headNumber)
			{
				case 1:
					if(_mc.preTL20Steps == 0)
					{
						_mc.preTL20Steps = (ushort)_mc.defPreTL20Steps;
					}
					_saveEngageAbs = _mc.preTL20Steps;
					_engageOffset = RangeCheckOffset((_saveEngageAbs - _mc.defPreTL20Steps) / ADJUSTMENT_FACTOR); //2 about 2 degrees of rotation per offset value
					if(_mc.tL20Steps == 0)
					{
						_mc.tL20Steps = (ushort)_mc.defTL20Steps;
					}

					
					_saveRetractAbs = _mc.tL20Steps;
					_retractOffset = RangeCheckOffset((_saveRetractAbs - _mc.defTL20Steps) / ADJUSTMENT_FACTOR);

					break;
				case 0:
					if(_mc.preTL200Steps == 0)
					{
						_mc.preTL200Steps = (ushort)_mc.defPreTL200Steps;
					}
					_saveEngageAbs = _mc.preTL200Steps;
					_engageOffset = RangeCheckOffset((_saveEngageAbs - _mc.defPreTL200Steps) / ADJUSTMENT_FACTOR); //2 about 2 degrees of rotation per offset value

					if( _mc.tL200Steps == 0)
					{
						_mc.tL200Steps = (ushort)_mc.defTL200Steps;
					}
					_saveRetractAbs = _mc.tL200Steps;
					_retractOffset = RangeCheckOffset((_saveRetractAbs - _mc.defTL200Steps) / ADJUSTMENT_FACTOR);
					break;
				case 2:
					if(_mc.preTL1000Steps == 0)
					{
						_mc.preTL1000Steps = (ushort)_mc.defPreTL1000Steps;
					}
					_saveEngageAbs = _mc.preTL1000Steps;
					_engageOffset = RangeCheckOffset((_saveEngageAbs - _mc.defPreTL1000Steps) / ADJUSTMENT_FACTOR);

					if(_mc.tL1000Steps == 0)
					{
						_mc.tL1000Steps = (ushort)_mc.defTL1000Steps;
					}
					_saveRetractAbs = _mc.tL1000Steps;
					_retractOffset = RangeCheckOffset((_saveRetractAbs - _mc.defTL1000Steps) / ADJUSTMENT_FACTOR);
					break;
				// For any other head the screen exits and the saved fields keep their previous
				// contents, which a later RestoreParms would write for that head number.
				default:
					this._uie.Exit();
					break;

			}
		}

		/// <summary>
		/// Used by special TL Adj screen.  Puts values back into MC from current offset values
		/// </summary>
		private void UpdateParms()
		{
			switch(_headNumber)
			{
				case 1:
					_mc.preTL20Steps = (ushort)(_mc.defPreTL20Steps + (_engageOffset * ADJUSTMENT_FACTOR)); //TL20200
					_mc.tL20Steps = (ushort)(_mc.defTL20Steps + (_retractOffset * ADJUSTMENT_FACTOR)); //TL20200
					break;
				case 0:
					_mc.preTL200Steps = (ushort)(_mc.defPreTL200Steps + (_engageOffset * ADJUSTMENT_FACTOR));  //TL200
					_mc.tL200Steps = (ushort)(_mc.defTL200Steps + (_retractOffset * ADJUSTMENT_FACTOR)); //TL200
					break;
				case 2:
					_mc.preTL1000Steps = (ushort)(_mc.defPreTL1000Steps + (_engageOffset * ADJUSTMENT_FACTOR)); //TL1000
					_mc.tL1000Steps = (ushort)(_mc.defTL1000Steps + (_retractOffset * ADJUSTMENT_FACTOR)); //TL1000
					break;
			}
			_mc.UpdateAll();
		}
		
		/// <summary>
		/// Restores the absolute values that were initially loaded.
		/// </summary>
		private void RestoreParms()
		{
			switch(_headNumber)
			{
				case 1:
					_mc.preTL20Steps = (ushort)_saveEngageAbs; //TL20200
					_mc.tL20Steps = (ushort)_saveRetractAbs; //TL20200
					break;
				case 0:
					_mc.preTL200Steps = (ushort)_saveEngageAbs;  //TL200
					_mc.tL200Steps = (ushort)_saveRetractAbs; //TL200
					break;
				case 2:
					_mc.preTL1000Steps = (ushort)_saveEngageAbs; //TL1000
					_mc.tL1000Steps = (ushort)_saveRetractAbs; //TL1000
					break;
			}
			_mc.UpdateAll();
		}

		/// <summary>
		/// sets all values to default.
		/// </summary>
		private void SetDefaultValues()
		{
			switch(_headNumber)
			{	
				case 1:
					_mc.preTL20Steps = 0; //TL20200
					_mc.tL20Steps = 0; //TL20200

					break;
				case 0:
					_mc.preTL200Steps = 0;  //TL200
					_mc.tL200Steps = 0; //TL200

					break;
				case 2:
					_mc.preTL1000Steps = 0; //TL1000
					_mc.tL1000Steps = 0; //TL1000
					break;
			}
			_mc.UpdateAll();
			_retractOffset = 0;
			_engageOffset = 0;
		}
        private void Entry()
        {
            this._mf.EnterPopupWindow();
            this.Setup();
        }

        private void Reentry()
        {
            int saveEngageAbs = _saveEngageAbs;
            int saveRetractAbs = _saveRetractAbs;
            this.Setup();
            _saveEngageAbs = saveEngageAbs;
            _saveRetractAbs = saveRetractAbs;
        }

		/// <summary> Updates the GUI and adjusts for + values.
		/// </summary>
		private void UpdateDisplay()
		{
			if(this._engageOffset > 0) 
			{
				this._tlaf.Value1 = "+" + this._engageOffset.ToString();
			}
			else
			{
				this._tlaf.Value1 = this._engageOffset.ToString();
			}

            if (this._retractOffset > 0)
            {
                this._tlaf.Value2 = "+" + this._retractOffset.ToString();
            }
            else
            {
                this._tlaf.Value2 = this._retractOffset.ToString();
            }
		}
		#endregion Setup Methods 
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool ret = false;

            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    this.Entry();
                    break;
                case UIEventCode.COMP_REENTER:
                    this.Reentry();
                    break;
                case UIEventCode.COMP_UPDATE:
					if (!_selector.HeadIsValid())
					{
						this._uie.Exit();
					}
					break;
                case UIEventCode.BT_SINC: //TLADJUP_KEY
					// The guard keeps the offset within range, so UpdateParms never receives a
					// value outside -20..+20.
					if (this._engageOffset < MAX_OFFSET) 
                    {
                        this._engageOffset++;
						UpdateParms(); //saves values back to MC
						this.UpdateDisplay();
                    }
                    break;
                
                case UIEventCode.BT_SDEC: //TLADJDOWN_KEY
					if (this._engageOffset > MIN_OFFSET)
                    {
                        this._engageOffset--;
						UpdateParms(); //saves values back to MC
						UpdateDisplay();
                    }
                    break;
                case UIEventCode.BT_BINC: //TLADJUP_KEY
					if (this._retractOffset < MAX_OFFSET)
                    {
                        this._retractOffset++;
						UpdateParms(); //saves values back to MC
						UpdateDisplay();
                    }
                    break;
                case UIEventCode.BT_BDEC: //TLADJDOWN_KEY
					if (this._retractOffset > MIN_OFFSET)
                    {
                        this._retractOffset--;
						UpdateParms(); //saves values back to MC
						UpdateDisplay();
                    }
                    break;
                case UIEventCode.BT_RESET: //TAResetClick
					SetDefaultValues();
					UpdateDisplay();
                    break;
				// Eject and load open popups so the user can test the adjusted positions.
				// Returning from them triggers Reentry, which reloads the offsets from the
				// configuration and keeps the saved values captured on Entry.
				case UIEventCode.BT_TIP_EJECT:
					this._uie.Call("TipEjectPopUp");
					break;
				case UIEventCode.BT_TIP_LOAD:
					this._uie.Call("TipLoadPopUp");
					break;
                case UIEventCode.COMP_EXIT:
                    this._rdp.ClearPopupIcon();
                    this._rdp.Reset();
                    this._mf.ExitPopupWindow();
                    break;
                case UIEventCode.BT_CLOSE:
                    break;
                default:
                    ret = this._mf.EventHandler(uiEvent);
                    break;
            }
            return ret;
        }
        #endregion

    }

}
