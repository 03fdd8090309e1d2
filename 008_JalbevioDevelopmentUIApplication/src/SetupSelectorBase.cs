using System;
using Jalbevio.Development.UIEngine;
using Jalbevio.Development.UIApplication.Properties;
using Jalbevio.Development.E4Remote;

namespace Jalbevio.Development.UIApplication
{
	/// <summary>
	/// Provides base functionality for simple item selection
	/// </summary>
	public class SetupSelectorBase : UIComponent
	{
		protected MainFrame _mf;
		protected SetupListFrame _slf;
		protected string _dispName;
		protected int _selection;			// the selected one
		/// <summary>
		/// 0 means idle. It becomes 1 on SELECT and is then counted up on each timer tick.
		/// </summary>
		protected int _selectionPending;	// enough honor time to act
		protected int _lastSelection;	// -1 means none made

		public SetupSelectorBase(string moduleId, string dispName)
			: base(moduleId)
		{
			_dispName = dispName;
			
			_mf = MainFrame.Instance;
			_slf = SetupListFrame.Instance;
		}

		public bool SingleTouchSelection
		{
			get { return _slf.SingleTouchSelection;  }
			set { _slf.SingleTouchSelection = value; }
		}

		/*****************************************************************

			CALLBACKS

		*****************************************************************/
		protected virtual void SKExit()
		{
			Exit();
		}

		protected void CallModule(string moduleId)
		{
			_uie.Call(moduleId);
		}

		public bool IsRepeat(int selection)
		{
			return (selection == _lastSelection);
		}

		protected int GetLastSelection()
		{
			return _lastSelection;
		}

		protected void ClearSelection()
		{
			_selection = -1;
		}

		/// <summary>
		/// Returning true keeps this component focused.
		/// </summary>
		protected virtual bool HandleSelection(int selection)
		{
			_slf.CurrentIndex = selection;

			return true;	// we're still here
		}

		/*****************
		  CallbacK - called directly by setup frame
		 *****************/
		public bool SetupFrameCallback(SetupFrameEvent sfEvent)
		{
			bool rv = false;	// return value: if true, stay focused

			switch (sfEvent)
			{
				case SetupFrameEvent.SELECT:
					// Further SELECT events are ignored while one is pending, so a single press is
					// counted once.
					if (_selectionPending == 0)
					{
						_selection = _slf.CurrentIndex;
						_selectionPending = 1;	// let idle cycle through a bit
					}
					break;
			}

			return rv;
		}

		/*****************
		  SETUP
		 *****************/
		protected virtual void LoadSetupElements()
		{
			// do nothing here; each class should define its own setup elements
		}

		protected void SetTitle(string title)
		{
			_slf.SetTitle(title);
		}

		/// <summary>
		/// The frame is reset before the elements load, so they replace the old list rather than
		/// add to it. The listener is attached after that, before the frame is shown.
		/// </summary>
		protected virtual void Setup()
		{
			SetTitle(Localizer.Localize(_dispName));
			_slf.CloseOn = false;

			// RemoteDisplay PP version has no additional buttons
			_mf.SetSoftKey(SoftKey.LEFT, Resources.PID_SK_DONE, new SoftKeyHandler(SKExit), true);
			_mf.ClearSoftKey(SoftKey.RIGHT);

			_slf.Reset();
			LoadSetupElements();

			// Select event when using hard key; single-touch mode when using touch
			_slf.SetEventListener(new SetupFrameEventListener(this.SetupFrameCallback));			

			_slf.ShowFrame();
		}

		/*****************
		  EVENT HANDLERS
		 *****************/
		protected virtual void Entry()
		{
			// -1 makes IsRepeat false for the first selection.
			_lastSelection = -1;	// no selections made yet
			_selectionPending = 0;

			_mf.EnterPopupWindow();
			_slf.SingleTouchSelection = true;
			_slf.ShowFrame();

			Setup();
		}

		protected virtual void Reentry(UIEvent uiEvent)
		{
			Setup();
		}

		protected virtual void Exit()
		{
			_mf.ClearSoftKey(SoftKey.LEFT);
			_mf.ClearSoftKey(SoftKey.RIGHT);

			_uie.Exit();
		}

		protected virtual void ExitHandler()
		{
			_slf.Reset();
			_mf.ExitPopupWindow();
			_slf.SingleTouchSelection = true;
		}

		protected virtual void Update()
		{
		}

		public override bool EventHandler(UIEvent uiEvent)
		{
			bool rv = false;

			switch (uiEvent.EventCode)
			{
				case UIEventCode.COMP_ENTER:
					Entry();
					break;
				case UIEventCode.COMP_REENTER:
					Reentry(uiEvent);
					break;
				case UIEventCode.COMP_EXIT:
					ExitHandler();
					break;
				case UIEventCode.BT_CLOSE:
					SKExit();
					break;
				case UIEventCode.COMP_UPDATE:
					// A select sets the counter to 1, and the next three ticks raise it to 4. The
					// fourth tick after the select runs HandleSelection.
					if (_selectionPending > 3)
					{
						_selectionPending = 0;
						rv = HandleSelection(_selection);
						// This is recorded after handling, so IsRepeat compares against the
						// previous selection.
						_lastSelection = _selection;
					}
					else if (_selectionPending > 0)
					{
						_selectionPending++;
					}

					Update();
					break;
				default:
					// Message events are not passed on to the setup frame.
					if (uiEvent.EventCode != UIEventCode.COMP_INIT)
					{
						rv = _slf.EventHandler(uiEvent);
					}
					break;
			}

			return rv;
		}
	}
}
