using System;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Edits an array of setup elements in either the editor frame or the list frame. When the
    /// valid count is not -1, it also offers an end-volume soft key that marks the elements past
    /// the count as invalid.
    /// </summary>
    class ArrayEditComp : UIComponent
    {
        public new const string ModuleID = ("ArrayEditComp");

        public ArrayEditComp()
            : base(ModuleID)
        {
            _mf = MainFrame.Instance;
            _ef = EditorFrame.Instance;
            _lf = ListFrame.Instance;
        }

        private MainFrame _mf;
        private ISetupFrame _ef;
        private ISetupFrame _lf;
        private ISetupFrame _af;	// Points to either _ef or _lf
        private EditDefArray _editDef;
        private EditArrayEndVolCallback _endVolCallback;
        private EditArrayEditSetupCallback _editSetupCallback;
        private string _saveTitle;
        private int _currentElement;
        private EditDefBase _lastEditDef = null;
        private EditComp _editComp;
        private string _rskLabel;
        private SoftKeyHandler _rskHandler;
        private bool _endVolChanged;
        private bool _endVolActive;
        private SetupElementDef _editElement;
        private int _editIndex;
        private LocalDataReference<UInt16> _mixSaveRef;

        private void InvokeEdit(SetupElementDef sed, int elementIndex)
        {
            _editElement = sed;  // For use by TIP capacity calculation
            _editIndex = elementIndex;
            if (_editSetupCallback != null)
                _editSetupCallback(sed, elementIndex);
            _editComp.Invoke(sed, elementIndex);
        }

        public bool EditorFrameCallback(SetupFrameEvent sfEvent)
        {
            bool invokeCalled = false;
            switch (sfEvent)
            {
                case SetupFrameEvent.SELECT:
                    // With end volume active, the first tap on a new element only moves the
                    // selection, and a second tap on the same element starts the edit. Without end
                    // volume, every tap edits at once.
                    if ((_af.CurrentIndex == _currentElement) || (!_endVolActive))
                    {
                        SetupElementDef sed = _af.GetCurrentElement();
                        _currentElement = _af.CurrentIndex;
                        if (sed != null)
                        {
                            _lastEditDef = sed._editDef;
                            if (_lastEditDef != null)
                            {

                                // HACK ALERT!
                                // The MIX_CYCLES format is treated as a toggle.
                                // Tapping the entry toggles the set to either zero or to a saved
                                // value that was remembered the last time it was enabled.
                                // Note also the the array frame doesn't seem to give us a proper
                                // select event covering the zero-->set part of the toggle.  
                                // This is why we must explicitly change the element mode and 
                                // call InvokeEdit().
                                if (sed._format == FormatCode.MIX_CYCLES)
                                {
                                    // The cast assumes that a MIX_CYCLES element holds a boxed
                                    // UInt16. Any other boxed type throws InvalidCastException.
                                    UInt16 mixCyclesValue = (UInt16)sed.DataObjectValue;

                                    if (0 == mixCyclesValue)
                                    {   // Value is zero, turn on dark square
                                        _af.SetElementMode(_currentElement, SetupDispMode.ACTIVE);
                                        if (_mixSaveRef != null)
                                        {   // Bump local value to the saved version
                                            sed.DataObjectValue = _mixSaveRef.DataObjectValue;
                                        }
                                        else
                                        {   // Just use 1 as the enabled value
                                            sed.DataObjectValue = (UInt16)1;
                                        }
                                        InvokeEdit(sed, _currentElement);

                                        // Because this path never calls back to the edit comp
                                        // reentry path, we just want to close things back up
                                        // here and continue operations.
                                        invokeCalled = true;
                                    }
                                    else
                                    {   // Value not zero.  Save it and write back a zero
                                        if (_mixSaveRef != null)
                                        {
                                            _mixSaveRef.DataObjectValue = (ushort)mixCyclesValue;
                                        }
                                        sed.DataObjectValue = (UInt16)0;	// Toggle it off
                                    }
                                }
                                else
                                {
                                    // If we aren't doing the MIX CYCLES toggle thing, just edit it.
                                    _af.SetElementMode(_currentElement, SetupDispMode.ACTIVE);
                                    InvokeEdit(sed, _currentElement);
                                    invokeCalled = true;
                                }
                            }

                        }
                    }
                    else
                    {
                        // The old element goes back to selectable before the index moves, so only
                        // one element is ever shown as selected.
                        _af.SetElementMode(_currentElement, SetupDispMode.SELECTABLE);
                        _currentElement = _af.CurrentIndex;
                        _af.SetElementMode(_currentElement, SetupDispMode.SELECTED);
                        // We get the edit start via another method
                    }
                    break;
                case SetupFrameEvent.NAV_DONE:
                    break;
            }
            return invokeCalled;
        }

        void Exit()
        {
            _currentElement = _af.CurrentIndex;
            _editDef._activeElement = _currentElement;
            _mf.OptionIconsOn(true);
            _uie.Exit();
        }

        /// <summary>
        /// The callback may replace the requested count; if it does, a correction sound plays and
        /// the returned count is used. _endVolChanged is set only when the stored count really
        /// changes.
        /// </summary>
        void SetEndVol(int validCount)
        {
            if (_endVolCallback != null)
            {
                int possiblyNewValidCount = _endVolCallback(validCount);
                if (possiblyNewValidCount != validCount)
                {
                    // Rejected, play a sound to explain.
                    _mf.PlaySound(TermSound.EDIT_CORRECTION);
                    validCount = possiblyNewValidCount;	// Use what was returned - we may adjust it!
                }
            }
            if (_editDef._validCount != validCount)
            {
                _editDef._validCount = validCount;
                _endVolChanged = true;
            }
            for (int i = 0; i < _editDef._arraySize; ++i)
            {
                if (i < _editDef._validCount)
                    _af.SetElementOption(i, (int)SetupDispOption.NORMAL);
                else
                    _af.SetElementOption(i, (int)SetupDispOption.INVALID);
            }
        }

        private void SK_EndVol()
        {
            // The element under the cursor becomes the last valid one, e.g. index 2 gives a count
            // of 3.
            int newValidCount = _af.CurrentIndex + 1;
            SetEndVol(newValidCount);
            _af.SetElementMode(_currentElement, SetupDispMode.VIEW);
            _currentElement = 0;
            _af.SetElementMode(_currentElement, SetupDispMode.SELECTED);
            _af.CurrentIndex = 0;
        }

        protected override void Setup()
        {
            base.Setup();
            _af.SetEventListener(EditorFrameCallback);
            _af.SetTitle(_editDef._editTitle);
            _mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_DONE, Exit, true);
            // A valid count of -1 means the array has no end position, so the right soft key is
            // left to the caller's handler or is cleared.
            if (_editDef._validCount != -1)
            {
                _endVolActive = true;
                _mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_END_VOL, SK_EndVol, true);
            }
            else
            {
                _endVolActive = false;
                if (_rskHandler != null)
                    _mf.SetSoftKey(SoftKey.RIGHT, _rskLabel, _rskHandler, true);
                else
                    _mf.ClearSoftKey(SoftKey.RIGHT);
            }
            _af.ShowFrame();
        }

        void Enter()
        {
            _endVolChanged = false;
            _editComp = (EditComp)_uie.GetComponentById(EditComp.ModuleID);
            _mf.OptionIconsOn(false);
            Setup();

            _af.Clear();
            _af.DefaultDispMode = SetupDispMode.SELECTABLE;
            // Stuff the array into the frame
            for (int i = 0; i < _editDef._arraySize; ++i)
            {
                // Assumes every entry is a SetupElementDef; any other type makes this cast throw.
                SetupElementDef sed = (SetupElementDef)_editDef._editDefinitions[i];
                if (_editDef._validCount != -1)
                {	// Valid count is set
                    if (i < _editDef._validCount)
                        sed._option = SetupDispOption.NORMAL;
                    else
                        sed._option = SetupDispOption.INVALID;
                }
                _af.AddElement(sed);
            }
            // A stale active element is reset to 0 only when it is too large. A negative value is
            // not checked here.
            _af.CurrentIndex = _editDef._activeElement;
            // Protect against an active element that is outside of the array.
            // This shouldn't happen, but can in the absense of clean-up or 
            // in the event of an application change (different array size)
            if (_af.CurrentIndex >= _editDef._arraySize)
                _af.CurrentIndex = 0;
            _currentElement = _af.CurrentIndex;
        }

        private void Reentry(bool editDone)
        {
            // Setup must run before the title is restored and the element is reselected, because
            // it reshows the frame and resets the soft keys.
            Setup();
            _mf.Title = _saveTitle;
            _af.SetElementMode(_currentElement, SetupDispMode.SELECTED);

            // Check events from the edit component.  It might want to advance
            // to a different TIP cycle afterwards (TIP Cycles set to zero --
            // set a cycle, advance to the next position).  This event
            // gets processed before we re-enter this component, so we
            // can just make the index right and let the rest of the
            // code continue unmolested.
            if (editDone)
            {
                UIEvent le = _editComp.LastEditEvent();
                // The EF_GOTO_ELEMENT event is posted again at priority only when the target
                // differs from the current index, so a jump to the current element does not
                // repeat.
                if ((le.EventCode == UIEventCode.ELEMENT_SELECT) &&
                    ((int)le.EventReference != _af.CurrentIndex))
                {
                    _af.CurrentIndex = (int)le.EventReference;
                    _uie.QueuePriorityEvent(new UIEvent(UIEventCode.ELEMENT_SELECT, _af.CurrentIndex));
                }
            }
        }


        public override bool EventHandler(UIEvent uiEvent)
        {
            bool eventConsumed = true;		// this is the default response
            switch (uiEvent.EventCode)
            {
                case UIEventCode.COMP_ENTER:
                    Enter();
                    break;
                case UIEventCode.COMP_REENTER:
                    // Only a return from the edit component re-applies the end volume, because an
                    // edit may have changed which elements are valid.
                    if (uiEvent.EventReference == _editComp)
                    {
                        if (_editDef._validCount != -1)
                            SetEndVol(_editDef._validCount);
                        Reentry(true);
                    }
                    else
                    {
                        Reentry(false);
                    }
                    break;
                case UIEventCode.COMP_EXIT:
                    break;
                default:
                    eventConsumed = _af.EventHandler(uiEvent);
                    break;
            }
            return eventConsumed;
        }
        public void SetEndVolCallback(EditArrayEndVolCallback callback)
        {
            _endVolCallback = callback;
        }

        public void SetEditSetupCallback(EditArrayEditSetupCallback editSetupCallback)
        {
            _editSetupCallback = editSetupCallback;
        }

        public void Invoke(EditDefArray aed, SoftKeyHandler rskHandler, string rskLabel)
        {
            _rskLabel = rskLabel;
            _rskHandler = rskHandler;
            _editDef = aed;
            // Arrays of four elements or fewer use the editor frame, and larger arrays use the
            // list frame.
            if (aed._editDefinitions.Length <= 4)
                _af = _ef;
            else
                _af = _lf;
            // The title is saved here so that Reentry can restore it after the nested edit
            // component has changed it.
            _saveTitle = _mf.Title;
            _uie.Call(_id);
        }

        public void Invoke(EditDefArray aed)
        {
            Invoke(aed, null, "");
        }
        public void SetMixSaveReference(LocalDataReference<ushort> mixSaveRef)
        {
            _mixSaveRef = mixSaveRef;
        }
        public bool EndVolChanged()
        {
            return _endVolChanged;
        }

    }
}
