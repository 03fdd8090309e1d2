/*
 * Guides the user through changing or loading a pipette head with a looping image and a step list,
 * then starts the pipette. Entry records whether a head was loaded, fetches UicMonCtrl and starts
 * the animation. Each COMP_UPDATE advances frames by elapsed milliseconds and highlights the
 * matching step. DONE, or the remote HEADCHANGEDONE, stops the animation and hands off to
 * UicMonCtrl; when it returns, RunStartup launches the startup program. The next return relinks
 * pipette data, records the head change and notifies UicActiveSelector, then exits. CANCEL aborts,
 * homes a valid loaded head or exits at once, and skips the head-change completion.
 */
using System;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
	public class UicHeadChangeComplete : UIComponent
	{
		#region MEMBERS
		public const string ModuleID = "HeadChangeComplete";

		private const int STEP_TIME = 3000;// miliseconds
		/// <summary>
		/// Size of both step-text arrays: index 0 is the weight warning header and indices 1 to 9
		/// are the nine numbered steps.
		/// </summary>
		private const int TEXTLINES = 10;
		private MainFrame _mf;
		private PipetteDataProxy _pdp;
		private RemoteDisplayProxy _rdp;
		private MessageFrame _msgf;
		private PipetteEngineProxy _pep;
		private ModeManagerProxy _mmp;
		private UicMonCtrl _monCtrl;
		private UicActiveSelector _selector;
		private ButtonManager _bm;

		/// <summary>
		/// False after DONE, so the next monitor return runs RunStartup; true once a startup or a
		/// cancel-time home program is running, so the following return finishes and exits.
		/// </summary>
		private bool _startupRun;
		/// <summary>
		/// Set by CANCEL so that the final monitor return exits without relinking or recording a
		/// head change; Setup clears it.
		/// </summary>
		private bool _changeCanceled;
		
		private bool _animateOn;
		/// <summary>
		/// Milliseconds accumulated since the current frame was shown, reset to 0 on each frame
		/// change.
		/// </summary>
		private int _msPassed;
		/// <summary>
		/// One index shared by _animFrameFiles, _delayTimes and _highLightLine.
		/// </summary>
		private int _currFrame;

		/// <summary>
		/// Whether a head was loaded at entry; COMP_UPDATE uses it to clear the CANCEL key once,
		/// after that head is removed.
		/// </summary>
		private bool _headLoadedOnStart;

		/// <summary>
		/// Frame images in play order, with some repeated so that a picture stays across several
		/// steps; this array must keep the same length as _delayTimes and _highLightLine.
		/// </summary>
		private string[] _animFrameFiles=
			{"../images/animheadload0.png",
			 "../images/animheadload0.png",
			 "../images/animheadload1.png",
			 "../images/animheadload7.png",
			 "../images/animheadload2.png",
			 "../images/animheadload3.png",
			 "../images/animheadload4.png",
			 "../images/animheadload5.png",
			 "../images/animheadload5.png",
			 "../images/animheadload6.png",
			 "../images/animheadload5.png",
			 "../images/animheadload4.png",
			 "../images/animheadload7.png",
			 "../images/animheadload3.png",
			 "../images/animheadload2close.png",
			 "../images/animheadload1.png",
			 "../images/animheadload0.png",
			 "../images/animheadload0.png"};

		/// <summary>
		/// Milliseconds each frame stays up: frame 0 until more than 3000 ms have passed, the last
		/// frame 6000 ms before wrapping to frame 0.
		/// </summary>
		private int[] _delayTimes = {3000,1500,1500,1500,1500,1500,1500,1500,1500,1500,1000,1000,1000,1500,1500,1500,1500,6000};

		/// <summary>
		/// Step index highlighted for each frame; HighlightText adds one for the header, so 0 shows
		/// step 1 and 8 shows step 9.
		/// </summary>
		private int[] _highLightLine =
			{0,1,1,2,2,2,3,3,4,4,5,5,5,6,6,7,7,8};
		private string[] _animLabels;

		/// <summary>
		/// _backText holds every line; _bodyText is the displayed copy, in which only the header
		/// and one step are non-empty.
		/// </summary>
		private string[] _bodyText;
		private string[] _backText;
		private string _bodyOffset=
			"\nWARNING!: Head weighs 5.2 lbs [2.4 kg]\n";
		#endregion
		
		#region CONSTRUCTION
		///-------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public UicHeadChangeComplete() : base(ModuleID)
		{
			_mf = MainFrame.Instance;
			_msgf = MessageFrame.Instance;
			_pdp = PipetteDataProxy.Instance;
			_mmp = ModeManagerProxy.Instance;
			_pep = PipetteEngineProxy.Instance;
			_rdp = RemoteDisplayProxy.Instance;
			_bm = ButtonManager.Instance;
			_animLabels = new string[_animFrameFiles.Length];

			_bodyText = new string[TEXTLINES];
			_backText = new string[TEXTLINES];

			// The selector is looked up once here, while _monCtrl is fetched again on each entry.
			_selector = (UicActiveSelector)_uie.GetComponentById(UicActiveSelector.ModuleID);
		}
		#endregion
		
		#region METHODS
		///-------------------------
		/// <summary>
		/// HighlightText.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void HighlightText(int lineNumber)
		{
			// Index 0 is never changed, so the header set by Setup stays. For lineNumber 2 only
			// _backText[3] (step 3) is copied and every other step becomes empty; a value of 9 or
			// more blanks every step.
			lineNumber++;// offset for title
			for(int i=1;i<TEXTLINES;i++)
			{

				if(i==lineNumber)
				{
					_bodyText[i]=_backText[i];
				}
				else
				{
					_bodyText[i]="";
				}
			}
			_msgf.SetBody(_bodyText);
		}
		///-------------------------
		/// <summary>
		/// Exit.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Exit()
		{
			_uie.Exit();
		}
		///-------------------------
		/// <summary>
		/// RunStartup.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void RunStartup()
		{
			// Setting _startupRun makes the next return from UicMonCtrl complete the head change.
			_mmp.StartupProgram();
			_pep.ExecuteProgram();
			_monCtrl.InvokeSimple(true,true);
			_startupRun = true;
		}
		///-------------------------
		/// <summary>
		/// SKDone.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void SKDone()
		{
			// The animation stops first, otherwise COMP_UPDATE would redraw the image and step
			// list over the wait message.
			_animateOn = false;

			_msgf.Reset();
			_mf.SetPopupMode(MainFrameMode.NORMAL);
			_mf.ClearSoftKey(SoftKey.RIGHT);
			_mf.ClearSoftKey(SoftKey.LEFT);
			if(ButtonManager.Instance.HeadLoaded)
			{
				_msgf.SetHead(Properties.Resources.PID_MT_HEAD_CHANGE);
			}
			else
			{
				_msgf.SetHead(Properties.Resources.PID_MT_HEAD_LOAD);
			}
			_msgf.SetTextAlignmentCenter();
			_msgf.SetBody(Properties.Resources.PID_MS_Completing_head_initialization,(int)MessageStyle.HEAD_WIMAGE_BODY);
			_msgf.WaitOn = true;
			_pep.ContinueNotify();
			_monCtrl.Invoke(null,false,true,0);	
			// Cleared so that the monitor's return goes to RunStartup rather than finishing.
			_startupRun = false;
		}
		///-------------------------
		/// <summary>
		/// SKCancel.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void SKCancel()
		{
			// The cancel flag is set before anything else so that a later monitor return skips the
			// head-change completion.
			_changeCanceled = true;
			_animateOn = false;

			_msgf.Reset();
			_mf.SetPopupMode(MainFrameMode.NORMAL);
			_mf.ClearSoftKey(SoftKey.RIGHT);
			_mf.ClearSoftKey(SoftKey.LEFT);
			if(ButtonManager.Instance.HeadLoaded)
			{
				_msgf.SetHead(Properties.Resources.PID_MT_HEAD_CHANGE);
			}
			else
			{
				_msgf.SetHead(Properties.Resources.PID_MT_HEAD_LOAD);
			}
			_msgf.SetTextAlignmentCenter();
			_msgf.SetBody(Properties.Resources.PID_MS_Canceling_head_change,(int)MessageStyle.HEAD_WIMAGE_BODY);
			_msgf.WaitOn = true;
			// Clears the animation image and its label, which stay empty because _animateOn is
			// off.
			_msgf.SetMsgImageName("");
			_msgf.SetMsgImageLabel("");
			_pep.AbortProgram();
			// Only a loaded head that the selector accepts is homed under the monitor; _startupRun
			// makes its return exit at once, since _changeCanceled is set.
			if(_bm.HeadNumber!=ButtonManager.NO_HEAD_LOADED &&
				_selector.HeadIsValid())
			{
				_mmp.HomeProgram();
				_pep.ExecuteProgram();
				_monCtrl.Invoke(null,false,true,0);
				_startupRun = true;
			}
			else
			{
				_uie.Exit();
			}
		}
		#region UIMETHODS
		///-------------------------
		/// <summary>
		/// Setup.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		protected override void Setup()
		{
			base.Setup();


			_mf.SetPopupMode(MainFrameMode.POPUP);
			// Resets the animation to frame 0 and clears the cancel flag; Setup runs on every
			// entry and on reenter.
			_currFrame = 0;
			_msPassed = 0;
			_changeCanceled = false;// reuse used on reenter

			int i=0;
			// Fills all TEXTLINES entries: the header at index 0 and steps 1 to 9 after it.
			_backText[i++] = "\n" + Properties.Resources.PID_MS_WARNING_Head_weighs + "\n";
			_backText[i++] = "1. " + Properties.Resources.PID_MS_Move_head_to_the_top;
			_backText[i++] = "2. " + Properties.Resources.PID_MS_Open_the_head_cover;
			_backText[i++] = "3. " + Properties.Resources.PID_MS_Lift_handles_on_both_sides;
			_backText[i++] = "4. " + Properties.Resources.PID_MS_Slide_head_out_of_carriage;
			_backText[i++] = "5. " + Properties.Resources.PID_MS_Place_head_in_storage_box;
			_backText[i++] = "6. " + Properties.Resources.PID_MS_Slide_replacement_head_into_carriage;
			_backText[i++] = "7. " + Properties.Resources.PID_MS_Close_two_handles;
			_backText[i++] = "8. " + Properties.Resources.PID_MS_Replace_head_cover;
			_backText[i++] = "9. " + Properties.Resources.PID_MS_Press_DONE_when_completed;

			_bodyText[0] = _backText[0];
			
			_msgf.Reset();
			if(ButtonManager.Instance.HeadLoaded)
			{
				_msgf.SetHead(Properties.Resources.PID_MT_HEAD_CHANGE);
			}
			else
			{
				_msgf.SetHead(Properties.Resources.PID_MT_HEAD_LOAD);
			}
			_msgf.SetMsgImageName(_animFrameFiles[0]);
			_msgf.SetTextAlignmentLeft();
			_msgf.SetFontSize(24);
			// The full list is given as the body background, then only the header and step 1 are
			// shown.
			_msgf.SetBodyBack(_backText);
			HighlightText(0);

			_mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CANCEL, SKCancel, true);
			_mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_DONE, SKDone, true);
		}
		///-------------------------
		/// <summary>
		/// Entry.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Entry()
		{
			// Recorded before Setup; _monCtrl must be fetched here, because SKDone, SKCancel and
			// COMP_REENTER all use it.
			_headLoadedOnStart = _bm.HeadLoaded;
			_mf.EnterPopupWindow();
			_msgf.ShowFrame();
			_monCtrl = (UicMonCtrl)_uie.GetComponentById(UicMonCtrl.ModuleID);
			_rdp.DisplayPopupIcon("headload");
			_animateOn = true;
			Setup();
		}
		///-------------------------
		/// <summary>
		/// Reentry.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Reentry()
		{
			Setup();
		}
		#region ANIMATION
		///-------------------------
		/// <summary>
		/// Animate.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		private void Animate(int millisecondsPassed)
		{
			// Adds elapsed time and advances once a frame's delay is exceeded, dropping any
			// leftover time. For example, on frame 1 (1500 ms) with 100 ms updates, the 16th
			// update reaches 1600 and moves to frame 2, which highlights step 2.
			_msPassed += millisecondsPassed;
			if(_msPassed>_delayTimes[_currFrame])
			{
				_msPassed = 0;

				_currFrame++;
				if(_currFrame>=_animFrameFiles.Length)
				{
					_currFrame = 0;
				}
				_msgf.SetMsgImageName(_animFrameFiles[_currFrame]);
				HighlightText(_highLightLine[_currFrame]);
			}
		}
		#endregion
		///-------------------------
		/// <summary>
		/// EventHandler.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public override bool EventHandler(UIEvent uiEvent)
		{
			bool ret = false;
			switch(uiEvent.EventCode)
			{
				case UIEventCode.COMP_ENTER: Entry(); break;
				case UIEventCode.COMP_REENTER:
					// Only a return from UicMonCtrl drives the change sequence; any other reenter
					// just rebuilds the popup.
					if(_monCtrl.IsReturnFrom(uiEvent.EventReference))
					{
						if(_startupRun)
						{
							if(!_changeCanceled)
							{
								PipetteDataProxy.Instance.Relink();
								UserManager.Instance.HeadChange();
								_msgf.WaitOn = false;
								_selector.HeadChangeComplete();
							}
							Exit();
						}
						else
						{
							RunStartup();
						}
					}
					else
					{
						Reentry();
					}
					break;
				case (UIEventCode)RemoteMethodsCode.HEADCHANGEDONE: SKDone(); break;
				case UIEventCode.COMP_UPDATE:
					// force clearing of left softkey if head loaded on entry has been unloaded
					if(_headLoadedOnStart && !ButtonManager.Instance.HeadLoaded)
					{
						_mf.ClearSoftKey(SoftKey.LEFT);
						_headLoadedOnStart = false;
					}
					if(_animateOn)
					{
						// The update event's reference carries the elapsed milliseconds.
						Animate((int)uiEvent.EventReference);
					}
					break;
				case UIEventCode.COMP_EXIT:
					// Exit clears the remote icon and resets the shared message frame for the next
					// component.
					_rdp.ClearPopupIcon();
					_msgf.Reset();
					_mf.ExitPopupWindow();
					break;
				default: ret = _mf.EventHandler(uiEvent); break;
			}
			return ret;

		}
#endregion UIMETHODS
		#endregion
	}
}
