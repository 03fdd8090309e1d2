/*
 * Keeps up to MAX_ELEMENTS setup element definitions in fixed slots, mirrors each addition and
 * data change into the ISetupViewModel, and tracks which slot is selected. AddElement registers
 * DataUpdateHandler as an element's change listener unless it already has one, so a data change
 * first redraws the slot and then reaches the frame's own change listener. The selection moves
 * through CurrentIndex, SelectNext, SelectPrev and ELEMENT_SELECT events, and each move first asks
 * the event listener, which can claim the move and stop it. The view model must be set through
 * SetViewModel before elements are added or selected, because those calls write to it without a
 * null check.
 */
using System;

namespace Jalbevio.Development.UIApplication
{
    using Jalbevio.Development.UIEngine;

    //=============================================================
    // SetupFrameBase
    // --------------
    // class to hold elements in a setup comp.
    // creates, loads & cursors elements.
    // Knows nothing about screen display.
    //=============================================================
    public class SetupFrameBase
    {
        /// <summary>
        /// Fixed slot count: adding past it throws, and the display and search loops scan every
        /// slot rather than only the filled ones.
        /// </summary>
        public const int MAX_ELEMENTS = 22;
        /// <summary>
        /// Value of _selection when nothing is highlighted, and the result of FindFirstElement and
        /// FindLastElement when no slot is filled.
        /// </summary>
        public const int NO_SELECTION = -1;


        /// <summary>
        /// Count of filled slots; SelectNext and SelectPrev treat a count of 1 as an edge and
        /// report it instead of moving.
        /// </summary>
        private int _numElements;
        /// <summary>
        /// Slots may be sparse when elements are added by position, so every reader tests each slot
        /// for null.
        /// </summary>
        private SetupElementDef[] _elements;

        private int _selection;
        private SetupFrameEventListener _eventListener;
        private SetupElementChangeListener _changeListener;

        /// <summary>
        /// Lowest and highest filled slot, recomputed after every add; they bound ELEMENT_SELECT
        /// and mark where SelectNext and SelectPrev wrap.
        /// </summary>
        private int _firstElement;
        private int _lastElement;

        // object to manage setup page elements
        protected ISetupViewModel _svm;

        /// <summary>
        /// Mode given to unselected elements; CurrentIndex returns the previously selected slot to
        /// this mode.
        /// </summary>
        private SetupDispMode _defaultDispMode;


        public SetupFrameBase ()
        {
            // With this on, a touch on any element counts as SELECT; with it off, a touch on a
            // different element is only RANDOM and a second touch on it selects.
            SingleTouchSelection = true;

            _elements = new SetupElementDef[MAX_ELEMENTS];
            // At construction _svm is still null, so Clear skips the view-model reset here.
            Reset();
        }

        public bool SingleTouchSelection { get; set; }

        public void SetViewModel(ISetupViewModel setupViewModel)
        {
            _svm = setupViewModel;
        }

        // convenience function to clear all data. 
        public virtual void Reset()
        {
            // Clear leaves the listeners in place; Reset also drops both of them.
            Clear();
            _eventListener = null;
            _changeListener = null;
        }

        // add listener to detect events outside of SetupFrame
        public void SetEventListener(SetupFrameEventListener eventListener)
        {
            this._eventListener = eventListener;
        }

        // add listener to detect data changes
        public void SetChangeListener(SetupElementChangeListener changeListener)
        {
            this._changeListener = changeListener;
        }

        private bool NotifyEventListener(SetupFrameEvent sfEvent)
        {
            // Without a listener every event counts as unhandled, so the selection move goes
            // ahead.
            bool retVal = false;
            if (this._eventListener != null)
                retVal = this._eventListener(sfEvent);
            return retVal;
        }

        // updates screen elements from data

        public void DisplayData(SetupElementDef dispElement)
        {
            // The cast to bool requires a BOOLEAN element to hold a bool value.
            this._svm.UpdateElementContent(dispElement._index, dispElement.ToString());
            if (dispElement._format == FormatCode.BOOLEAN)
            {
               _svm.UpdateSwitchElementValue(dispElement._index, (bool)dispElement.DataObjectValue);
            }
            this._svm.UpdateElementOption(dispElement._index, (int)dispElement._option);
            this._svm.UpdateElementLabel1(dispElement._index, dispElement._label1); 
        }

        // change lintener calls this to update screen elements from data
        public void DataUpdateHandler(SetupElementDef dispElement)
        {
            //display data to update the content. Moved this from the if statement below to
            //prevent not displaying updated time.
            this.DisplayData(dispElement);

            // Called after the redraw, so the listener sees the screen already showing the new
            // value.
            if (this._changeListener != null)
                this._changeListener(dispElement);

        }

        // updates all elements from data
        public void DisplayAll()
        {
            for (int i = 0; i < MAX_ELEMENTS; i++)
            {
                if (_elements[i] != null)
                    DisplayData(_elements[i]);
            }
        }

        public void UpdateLabel(SetupElementDef dispElement)
        {
            this._svm.UpdateElementLabel1(dispElement._index, dispElement._label1);
        }

        // reset in preparation for subclass loading
        public void Clear()
        {
            _selection = NO_SELECTION;
            _numElements = 0;
            _firstElement = 0;
            _lastElement = 0;
            _defaultDispMode = SetupDispMode.VIEW;

            for (int i = 0; i < MAX_ELEMENTS; i++)
            {
                _elements[i] = null;
            }

            if (null != _svm)
            {
               _svm.ResetElements();
            }
        }

        // configures all elements to a display mode
        public SetupDispMode DefaultDispMode
        {
            get {return _defaultDispMode;}
            set
            {
                _defaultDispMode = value;
                // Only filled slots get the new mode, and that includes the selected slot,
                // although _selection itself is not changed.
                for (int i = 0; i < MAX_ELEMENTS; i++)
                {
                    if (_elements[i] != null)
                        _svm.UpdateElementMode(i, (int)_defaultDispMode);
                }
                
            }
        }

        public void SetElementMode(int index, SetupDispMode mode)
        {
            // Out-of-range indexes are ignored without error; the slot does not need to be filled.
            if (index >= 0 && index < MAX_ELEMENTS)
                _svm.UpdateElementMode(index, (int)mode);
        }

        public void SetElementOption(int index, int option)
        {
            if (index >= 0 && index < MAX_ELEMENTS)
                _svm.UpdateElementOption(index, option);
        }

        public void SetElementVisibility(int index, bool visible)
        {
            if (index >= 0 && index < MAX_ELEMENTS)
                _svm.UpdateElementVisibility(index, visible);
        }

        public int GetElementIndex (SetupElementDef sed)
        {
            int retVal = NO_SELECTION;
            // Compares by reference, so an equal but distinct definition is not found and the
            // result is NO_SELECTION.
            for (int i = 0; i < MAX_ELEMENTS; i++)
            {
                if (sed == _elements[i])
                {
                    retVal = i;
                    break;
                }
            }
            return retVal;
        }
        
        // add a new setup element at the next empty position, set index properly
        public void AddElement(SetupElementDef element)
        {
           // Uses the first empty slot, which may lie below slots filled by a positional add.
           if (_numElements < MAX_ELEMENTS)
           {
               // Example: with slots 0 and 2 filled, the new element gets index 1, not 3.
               element._index = Array.IndexOf(_elements, null);
               if (element._changeListener == null)
                    element._changeListener = DataUpdateHandler;
               // The returned string is not used; the call runs before the element's _valueStr is
               // passed to the view model.
               element.ToString();
               _elements[element._index] = element;
               _svm.LoadSetupElement(element._index, element._label1, element._label2, element._valueStr, (int)_defaultDispMode, (int)element._option);
               if (element._format == FormatCode.BOOLEAN)
               {
                 _svm.UpdateSwitchElementValue(element._index, (bool)element.DataObjectValue);
               }
               _numElements++;

               // Recomputed after each add, so an add at a slot below the current first one moves
               // FirstIndex down.
               _lastElement = FindLastElement();
               _firstElement = FindFirstElement();
           }
           else
           {
              throw new Exception("SetupFrame AddSettingsElement max elements exceeded!");
           }
        }

        // add a new setup element at a selected position, set index properly
        public void AddElement(SetupElementDef element, int indexPosition)
        {
            // The slot must be in range and empty; otherwise this throws rather than replacing an
            // element.
            if ((indexPosition >= 0) && 
                (indexPosition < MAX_ELEMENTS) &&
                (_elements[indexPosition] == null))
            {
                element._index = indexPosition;
                if (element._changeListener == null)
                    element._changeListener = DataUpdateHandler;
                element.ToString();
                _elements[indexPosition] = element;
                _svm.LoadSetupElement(indexPosition, element._label1, element._label2, element._valueStr, (int)_defaultDispMode, (int)element._option);
                if (element._format == FormatCode.BOOLEAN)
                {
                  _svm.UpdateSwitchElementValue(element._index, (bool)element.DataObjectValue);
                }
                _numElements++;

                _lastElement = FindLastElement();
                _firstElement = FindFirstElement();
            }
            else
            {
                throw new Exception("SetupFrame AddSettingsElement index specified is out of range or contains an entry");
            }
        }

        public bool ElementIsLast()
        {
            // False while nothing is selected, since _lastElement is never negative after Clear or
            // an add.
            return (_selection == _lastElement);
        }

        public virtual bool EventHandler(UIEvent uiEvent)
        {
            bool retVal = false;
            int index;
            switch (uiEvent.EventCode)
            {
                case UIEventCode.ELEMENT_SELECT:
                    index = (int)uiEvent.EventReference;
                    // Indexes outside FirstIndex to LastIndex leave the event unhandled, so
                    // EditorFrame passes it on to the MainFrame.
                    if (index >= FirstIndex && index <= LastIndex)
                    {
                        // Example: with SingleTouchSelection off and slot 3 selected, a touch on 5
                        // selects 5 and sends RANDOM; a second touch on 5 sends SELECT.
                        if ((index == CurrentIndex) || (SingleTouchSelection))
                        {
                            this.CurrentIndex = index;
                            retVal = NotifyEventListener(SetupFrameEvent.SELECT);
                        }
                        else
                        {
                            this.CurrentIndex = index;
                            retVal = NotifyEventListener(SetupFrameEvent.RANDOM);
                        }
                    }
                    break;
                default:
                    break;
            }
            return retVal;
        }

        //////////////////////////////////////////////////
        // selection methods
        ////////////////////////////////////////////////

        public SetupElementDef GetCurrentElement()
        {
            SetupElementDef retVal = null;
            // Returns null when nothing is selected.
            if (this.CurrentIndex >= 0)
            {
                retVal = this._elements[CurrentIndex];
            }
            return retVal;
        }

        // set currentIndex (also dehilight the previous one)
        public int CurrentIndex
        {
            get { return _selection; }
            set
            {
                // The old slot goes back to the default mode before the new value is checked; if
                // the new slot is empty, _selection keeps its old value.
                if (this._selection >= 0)
                {
                    _svm.UpdateElementMode(_selection, (int)_defaultDispMode);
                }

                //  set current to none
                if (value == NO_SELECTION)
                {
                    _selection = NO_SELECTION;
                }
                    // set current and mark as selected
                else 
                {
                    // Only a filled slot below MAX_ELEMENTS becomes the selection.
                    if (value < MAX_ELEMENTS && this._elements[value] != null)
                    {
                        this._selection = value;
                        this._svm.UpdateElementMode(this._selection, (int)SetupDispMode.SELECTED);
                    }
                }
            }
        }

        public int FirstIndex
        {
            get { return _firstElement; }
            set
            {
                // Empty or too-large slots are rejected, and the stored value is overwritten again
                // by the next add.
                if (value < MAX_ELEMENTS && _elements[value] != null)
                {
                    this._firstElement = value;
                }
            }
        }

        public int LastIndex
        {
            get { return _lastElement; }
            set
            {
                // Besides being filled and in range, the value must not lie below FirstIndex.
                if (value < MAX_ELEMENTS && _elements[value] != null && value >= _firstElement)
                {
                    _lastElement = value;
                }
            }
        }

        public int FindFirstElement()
        {
            for (int i = 0; i < SetupFrameBase.MAX_ELEMENTS; i++)
            {
                if (this._elements[i] != null)
                {
                    return i;
                }
            }
            return NO_SELECTION;
        }

        public int FindLastElement()
        {

            for (int i = MAX_ELEMENTS - 1; i >= 0; i--)
            {

                if (this._elements[i] != null)
                {
                    return i;
                }
            }
            return NO_SELECTION;
        }


        // move highlight to next element
        public bool SelectNext()
        {
            bool retVal = true;

            // With one element there is nowhere to move, so only BOF is reported and the
            // listener's answer is returned.
            if (_numElements == 1)
            {
                retVal = NotifyEventListener(SetupFrameEvent.BOF);
                return retVal;
            }

            // At the last slot, BOF is offered to the listener first; if the listener declines,
            // the selection wraps to the first slot. With nothing selected this test fails and the
            // search starts at slot 0.
            if (_selection == this._lastElement)
            {
                retVal = NotifyEventListener(SetupFrameEvent.BOF);
                if (retVal)
                    return retVal;
                this.CurrentIndex = _firstElement;
            }
            else
            {
                retVal = NotifyEventListener(SetupFrameEvent.NEXT);
                if (retVal)
                    return retVal;
                // Example: slots 1, 4 and 6 filled with selection 1: next tries 2 and 3, then
                // stops at 4.
                int next = this._selection + 1;
                while ((next < MAX_ELEMENTS) && (this._elements[next] == null))
                    next++;
                this.CurrentIndex = next;
            }
            return retVal;
        }

        public bool SelectPrev()
        {
            bool retVal = true;

            if (_numElements == 1)
            {
                retVal = NotifyEventListener(SetupFrameEvent.TOF);
                return retVal;
            }


            if (_selection == this._firstElement)
            {
                // At the first slot, TOF is offered to the listener; if it declines, the selection
                // wraps to the last slot.
                retVal = NotifyEventListener(SetupFrameEvent.TOF);
                if (retVal)
                    return retVal;
                this.CurrentIndex = this._lastElement;
            }
            else
            {
                retVal = NotifyEventListener(SetupFrameEvent.PREV);
                if (retVal)
                    return retVal;
                // With nothing selected, the search starts at the last element rather than at
                // _selection - 1.
                int prev = (this._selection < 0) ? this._lastElement : this._selection - 1;
                // Example: slots 1, 4 and 6 filled with selection 6: prev tries 5, then stops at
                // 4.
                while ((prev > 0) && (this._elements[prev] == null))
                    prev--;
                this.CurrentIndex = prev;
            }
            return retVal;
        }
        
    }
}
