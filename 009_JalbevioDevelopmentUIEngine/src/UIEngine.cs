/*
 * Runs a stack of UIComponents as a single process-wide engine. StartExec puts the start component
 * at level 0. Each Update queues a COMP_UPDATE and then drains the event queue, passing every
 * event to the component on top of the stack. Call and Exit only record one pending navigation
 * request; the engine carries it out after the current handler returns, pushing or popping the
 * stack and sending COMP_INIT, COMP_ENTER, COMP_EXIT and COMP_REENTER. Only the queue operations
 * take a lock. An exception component can be pushed over the stack and unwound on its own, and
 * help requests go to an optional handler.
 */
using System;
using System.Collections.Generic;
using System.Collections;


namespace Jalbevio.Development.UIEngine
{
    public class UIEngine : UIEngineInterface
    {
        /// <summary>
        /// Size of _execStack; SysCall compares _activeLevel against it before pushing.
        /// </summary>
        private const int MAX_LEVEL = 100;
        /// <summary>
        /// Marks _callerLevel as being outside any EventToCaller delivery.
        /// </summary>
        private const int LEVEL_UNDEFINED = -1;

        // Member variables
        private Hashtable _compTable;
        /// <summary>
        /// Component stack indexed by level, with _activeLevel as the top; popping only lowers the
        /// level and leaves the slot's old entry in place.
        /// </summary>
        private UIComponent[] _execStack;
        private LinkedList<UIEvent> _eventQueue;
        private int _activeLevel;
        /// <summary>
        /// One deferred navigation request, set by Call, Exit or ExitToCaller; the field's default
        /// zero value is NULL, meaning none.
        /// </summary>
        private UIEventCode _pendingCode;
        private string _pendingId;
        /// <summary>
        /// Component pushed by RunExceptionComponent, cleared again when SysExit pops it; Swap
        /// refuses to replace it.
        /// </summary>
        private UIComponent _exceptionComponent;
        private UIComponent _resetComponent;
        private Object _sync;
        private UIHelpInterface _helpHandler;
        /// <summary>
        /// False until StartExec completes; while false, pending requests are not processed and
        /// Update stops draining the queue.
        /// </summary>
        private bool _isRunning;

        //Member Objects
        private static volatile UIEngine instance;
        private static object syncRoot = new Object();

        //Instance Method :: singleton access to UIEngine
        public static UIEngine Instance
        {
            get
            {
                if (instance == null)
                {
                    // Checked again inside the lock so two threads racing on first access create
                    // only one engine; the volatile field lets other threads see the finished
                    // instance.
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new UIEngine();
                    }
                }

                return instance;
            }

        }//Instance

        //Private Methods
        //Constructor :: all construction is done on the first call the Instance
        private UIEngine()
        {
            _compTable = new Hashtable();
            _execStack = new UIComponent[MAX_LEVEL];
            _eventQueue = new LinkedList<UIEvent>();
            _helpHandler = null;
            _sync = (Object)new Object();
            
        }//private Constructor

        #region NULL

        public void QueueEvent(UIEvent anEvent)
        {
            lock (_sync)
            {
                    _eventQueue.AddLast(anEvent);

            }
        }//QueueEvent

        public void QueueEvent(UIEventCode eventCode, Object objReference)
        {
            QueueEvent(new UIEvent(eventCode, objReference));

        }//QueueEvent

        public void QueuePriorityEvent(UIEvent anEvent)
        {
            lock (_sync)
            {
                // Goes to the front, so it is dequeued before every event already waiting.
                _eventQueue.AddFirst(anEvent);
            }
        }//QueuePriorityEvent

        public void QueuePriorityEvent(UIEventCode eventCode, Object objReference)
        {
            QueuePriorityEvent(new UIEvent(eventCode, objReference));

        }//QueuePriorityEvent

        private bool EventQueueIsReady()
        {
            return _eventQueue.Count > 0;
        }//EventQueueIsReady

        /// <summary>
        /// Reading First and calling RemoveFirst under one lock keeps a concurrent QueueEvent from
        /// interleaving; returns null when the queue is empty.
        /// </summary>
        private UIEvent EventDequeue()
        {

            UIEvent dequeueEvent = null;
            LinkedListNode<UIEvent> firstInQueue;
            lock (_sync)
            {
                if (EventQueueIsReady())
                {
                    firstInQueue = _eventQueue.First;
                    _eventQueue.RemoveFirst();
                    dequeueEvent = firstInQueue.Value;
                }

            }//lock


            return dequeueEvent;
        }//EventDequeue

        /// <summary>
        /// Dequeues until empty, which also discards events that other threads add while it runs.
        /// </summary>
        public void PurgeEvents()
        {
            UIEvent someEvent;

            someEvent = EventDequeue();

            while (someEvent != null)
            {
                someEvent = EventDequeue();
            }

        }//PurgeEvents
        #endregion NULL

        #region NULL

        /// <summary>
        /// Returns the number of registered components after the add; a repeated id throws before
        /// the table is changed.
        /// </summary>
        public int AddComponent(UIComponent component)
        {
            if (ComponentExists(component.Id))
            {
                throw new Exception("Component id: " + component.Id + " is already defined");
            }

            _compTable.Add(component.Id, component);
            return _compTable.Count;

        }//AddComponent

        public bool ComponentExists(string compId)
        {
            return (_compTable.ContainsKey(compId));
        }//ComponentExists

        /// <summary>
        /// Resets the level to 0 and clears the exception component, then runs the root's COMP_INIT
        /// and COMP_ENTER before setting _isRunning. Unless the engine was already running,
        /// navigation those handlers request stays pending and is carried out at the start of the
        /// next Update.
        /// </summary>
        public void StartExec(string startCompID)
        {
            if (ComponentExists(startCompID))
            {
                _resetComponent = GetComponentById(startCompID);
                _activeLevel = 0;
                _exceptionComponent = null;

                StartComponent(_resetComponent);

                _isRunning = true;
            }
            else
            {
                throw new Exception("UIEngine.StartExec - Start component does not exist");
            }

        }//StartExec

        #region  OTHER

        /// <summary>
        /// Update finishes the event in hand and then stops; the events still queued stay there.
        /// </summary>
        public void HaltExec()
        {
            _isRunning = false;
        }

        /// <summary>
        /// The handler's navigation request is carried out as soon as it returns, so the next event
        /// reaches the new top component.
        /// </summary>
        private bool ProcessEvent(UIEventCode code, object objRef)
        {
            bool handled;

            handled = SendEventToTopComponent(code, objRef);
            ProcessPendingOperation();

            return handled;
        }//ProcessEvent

        #endregion OTHER

        /// <summary>
        /// A request left pending, for example by StartExec's handlers, runs first. The
        /// COMP_UPDATE, carrying intervalMS as a boxed int, goes behind events already queued. The
        /// loop also drains events that handlers queue during the drain.
        /// </summary>
        public void Update(int intervalMS)
        {
            int operationTicks = 0; //count of events processed in this update

            if (TestPendingOperation()) { ProcessPendingOperation(); }

            QueueEvent(UIEventCode.COMP_UPDATE, (Object)(intervalMS));

            UIEvent currEvent = EventDequeue();
            while (currEvent != null && _isRunning)
            {
                bool handled = ProcessEvent(currEvent.EventCode, currEvent.EventReference);
                
                currEvent = EventDequeue();
                operationTicks++;
            }
        }//Update


        private bool TestPendingOperation()
        {
            return (_pendingCode != UIEventCode.NULL);
        }//TestPendingOperation

        public UIComponent GetComponentById(string compId)
        {
            if (!ComponentExists(compId))
            {
                throw new Exception("Component does not exist");
            }
            else
            {
                return (UIComponent)_compTable[compId];
            }
        }//GetComponentById

        /// <summary>
        /// There is only one slot, so a second request made before the first is processed throws
        /// with both codes and ids in the message.
        /// </summary>
        private void SetPendingOperation(UIEventCode eventCode, string compId)
        {
            if (_pendingCode != UIEventCode.NULL)
            {
                throw new Exception("SetPendingOperation called while pending is active; pending code: " + _pendingCode.ToString() + " from compID: " + _pendingId + " New event code: " + eventCode.ToString() + " from compID: " + compId);
            }
            else
            {
                _pendingCode = eventCode;
                _pendingId = compId;
            }

        }//private SetPendingOperation


        //WARNING: if the component fails to return to handle the operation this will cause an out of bounds exception
        private bool SendEventToTopComponent(UIEventCode eventId, Object eventRef)
        {
            // Reads whatever slot _activeLevel indexes and wraps each event in a new UIEvent.
            UIComponent currComponent = _execStack[_activeLevel];

            return currComponent.EventHandler(new UIEvent(eventId, eventRef));
        }//private SendEventToTopComponent


        /// <summary>
        /// Loops because carrying out a request runs handlers that may make a new one. The code is
        /// cleared before dispatch so those handlers can set the slot without throwing.
        /// StartComponent calls back in here, so a chain of Calls nests, each level with its own
        /// count; a call that uses all ten rounds ends by throwing.
        /// </summary>
        private void ProcessPendingOperation()
        {
            int ticks = 10;

            while ((_pendingCode != UIEventCode.NULL)
                    && ticks > 0
                    && _isRunning)
            {
                ticks--;

                UIEventCode currPendingCode = _pendingCode;
                _pendingCode = UIEventCode.NULL;

                // Any code other than SYS_CALL or SYS_EXIT is cleared and dropped.
                switch (currPendingCode)
                {
                    case UIEventCode.SYS_CALL:
                        SysCall(_pendingId);
                        break;
                    case UIEventCode.SYS_EXIT:
                        SysExit();
                        break;
                }//switch
            }//while

            if (ticks == 0)
            {
                throw new Exception("UIEngine.ProcessePendingOperation exceeded active pending events - please check for program errors");
            }
        }//ProcessPendingOperation

        /// <summary>
        /// Overwrites the slot at the current level, so callers adjust _activeLevel first. A
        /// request made during COMP_INIT is carried out before COMP_ENTER is sent.
        /// </summary>
        private void StartComponent(UIComponent component)
        {
            _execStack[_activeLevel] = component;

            SendEventToTopComponent(UIEventCode.COMP_INIT, null);
            ProcessPendingOperation();

            SendEventToTopComponent(UIEventCode.COMP_ENTER, null);
            ProcessPendingOperation();

        }//StartComponent

        /// <summary>
        /// The level is raised only after the id check, so an unknown id leaves the stack
        /// unchanged.
        /// </summary>
        private void SysCall(string compId)
        {
            if (_activeLevel >= MAX_LEVEL)
            {
                throw new Exception("SysCall - max UI level exceeded... infinate loop?");
            }

            UIComponent nextComponent;
            if (ComponentExists(compId))
            {
                nextComponent = GetComponentById(compId);
            }
            else
            {
                throw new Exception("SysCall - component with Id: " + compId + " was not found");
            }

            _activeLevel++;
            StartComponent(nextComponent);

        }//SysCall

        /// <summary>
        /// Level 0 is never popped. COMP_EXIT goes to the leaving component while it is still on
        /// top; after the decrement, the caller gets COMP_REENTER with that component as the event
        /// reference. Pending requests from these handlers are not processed here.
        /// </summary>
        private void SysExit()
        {
            if (_activeLevel <= 0)
            {
                throw new Exception("SysExit - exit request on empty stack");
            }

            UIComponent targetComponent = _execStack[_activeLevel];
            if (targetComponent == _exceptionComponent)
            {
                _exceptionComponent = null;
            }

            SendEventToTopComponent(UIEventCode.COMP_EXIT, null);
            _activeLevel--;
            SendEventToTopComponent(UIEventCode.COMP_REENTER, targetComponent);

        }//SysExit
        #endregion NULL

        #region NULL

        public void Call(string compId)
        {
            // Deferred: the push happens when ProcessPendingOperation next runs, after the calling
            // handler returns.
            SetPendingOperation(UIEventCode.SYS_CALL, compId);
        }

        /// <summary>
        /// Acts at once rather than through the pending slot. The top gets COMP_EXIT, and
        /// newComponent takes the same level and gets COMP_INIT and COMP_ENTER; the component below
        /// gets no COMP_REENTER. The lookup comes first, so an unknown id throws before anything is
        /// exited.
        /// </summary>
        public void Swap(string compId)
        {
            UIComponent newComponent = GetComponentById(compId);

            if (_execStack[_activeLevel] == _exceptionComponent)
            {
                throw new Exception("Can't swap out exception component");
            }

            SendEventToTopComponent(UIEventCode.COMP_EXIT, null);
            StartComponent(newComponent);
        }

        public void Exit()
        {
            SetPendingOperation(UIEventCode.SYS_EXIT, GetActiveComponentId());
        }

        public bool OperationPending()
        {
            return (_pendingCode != UIEventCode.NULL);
        }

        #endregion NULL

        #region OTHER
        /// <summary>
        /// Drops any pending request, then pops one level at a time. Clearing after each SysExit
        /// discards requests made by the COMP_EXIT and COMP_REENTER handlers, because SysExit
        /// itself does not run them.
        /// </summary>
        public void ExitToRoot()
        {
            _pendingCode = UIEventCode.NULL;

            while (_activeLevel > 0)
            {
                SysExit();
                _pendingCode = UIEventCode.NULL;
            }
        }//ExitToRoot

        /// <summary>
        /// Inside Update, ProcessEvent carries out the exit right after the current handler
        /// returns. The event then comes off the front of the queue and reaches the caller, which
        /// is now on top.
        /// </summary>
        public void ExitToCaller(UIEvent uiEvent)
        {
            SetPendingOperation(UIEventCode.SYS_EXIT, GetActiveComponentId());
            QueuePriorityEvent(uiEvent);
        }//ExitToCaller

        /// <summary>
        /// Level whose component is handling an EventToCaller delivery, or LEVEL_UNDEFINED outside
        /// one.
        /// </summary>
        private int _callerLevel = LEVEL_UNDEFINED;

        /// <summary>
        /// Delivers straight to the handler one level below the sender, bypassing the queue. From
        /// active level 3, the first call reaches level 2; if level 2's handler calls again,
        /// _callerLevel is already 2, so level 1 receives it. Each return restores the level, and
        /// it resets to undefined once back at the active level. At level 0 nothing is sent and
        /// false is returned.
        /// </summary>
        public bool EventToCaller(UIEvent uiEvent)
        {
            bool handled = false;

            if (_callerLevel == LEVEL_UNDEFINED)
            {
                _callerLevel = _activeLevel;
            }

            if (_callerLevel != 0)
            {
                _callerLevel--;

                UIComponent component = _execStack[_callerLevel];
                handled = component.EventHandler(uiEvent);

                _callerLevel++;

                if (_callerLevel == _activeLevel)
                {
                    _callerLevel = LEVEL_UNDEFINED;
                }
            }

            return handled;
        }//EventToCaller

        public string GetActiveComponentId()
        {
            return _execStack[_activeLevel].Id;
        }//GetActiveComponentId

        /// <summary>
        /// Pushes immediately through SysCall, not as a pending request, and only when no exception
        /// component is active; otherwise it returns false and the stack is unchanged. An unknown
        /// id throws in either case.
        /// </summary>
        public bool RunExceptionComponent(string compId)
        {
            bool runStatus = false;

            UIComponent compToRun = GetComponentById(compId);

            if (_exceptionComponent == null)
            {
                _exceptionComponent = compToRun;
                SysCall(compId);
                runStatus = true;
            }

            return runStatus;
        }//RunExceptionComponent

        /// <summary>
        /// Pops levels until SysExit pops the exception component and clears the field, so
        /// components called above it are exited as well.
        /// </summary>
        public void CancelExeceptionComponent()
        {
            while (_exceptionComponent != null)
            {
                SysExit();
            }
        }//CancelExceptionComponent

        public UIComponent GetExceptionComponent()
        {
            return _exceptionComponent;
        }//GetExceptionComponent

        public bool IsExceptionComponentActive()
        {
            bool isActive = false;

            if (_exceptionComponent != null)
            {
                isActive = true;
            }

            return isActive;
        }//IsExceptionComponentActive

        public void SetModeFlags(uint flags)
        {

        }//SetModeFlags

        public uint ResetModeFlags()
        {
            return 0;
        }//ResetModeFlags

        public bool TestModeFlags(uint flags)
        {
            return true;
        }//TestModeFlags

        /// <summary>
        /// May be null; EnableHelp and ExecHelp then do nothing.
        /// </summary>
        public void SetHelpHandler(UIHelpInterface helpHandler)
        {
            _helpHandler = helpHandler;

        }//SetHelpHandler

        public void EnableHelp(bool enabled)
        {
            if (_helpHandler != null)
            {
                _helpHandler.EnableHelp(enabled);
            }
        }//EnableHelp

        public void ExecHelp(Object helpDef)
        {
            if (_helpHandler != null)
            {
                _helpHandler.ExecHelp(helpDef);
            }
        }//ExecHelp

        #endregion OTHER
    }//ClassUIEngine
}
