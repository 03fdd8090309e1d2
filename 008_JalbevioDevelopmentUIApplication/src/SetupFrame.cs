/*
 * Provides one shared setup screen for the whole program, built on SetupFrameBase. The instance is
 * created lazily and takes a reference to the MainFrame singleton, then calls Reset. ShowFrame
 * hands the base class's _svm view model to MainFrame as its content. Events go to the base
 * handler first; only the ones it leaves unhandled reach MainFrame. The ISetupFrame title setters
 * leave this frame unchanged.
 */
using System;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public sealed class SetupFrame : SetupFrameBase, ISetupFrame
    {
        private static volatile SetupFrame _instance;
        private static object _syncRoot = new Object();
        private MainFrame _mf;

        //------------------------------------------------------------------------
        // Instance - Singleton Reference
        //------------------------------------------------------------------------
        public static SetupFrame Instance
        {
            get
            {
                // Double-checked locking: the second test inside the lock stops two threads that
                // both saw null from each creating a frame. The volatile field makes the finished
                // instance visible to all threads.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new SetupFrame();
                        }
                    }
                }
                return _instance;
            }
        }

        //------------------------------------------------------------------------
        // Private Constructor
        //------------------------------------------------------------------------
        private SetupFrame()
        {
            // Reset runs during construction, so the base's view model is prepared before the
            // singleton is first handed out.
            _mf = MainFrame.Instance;
            Reset();
        } 

        //------------------------------------------------------------------------
        // ISetupFrame Methods:
        //------------------------------------------------------------------------
        public void SetTitle(string title)
        {
        }

        public void SetTitle2(string title)
        {
        }

        public void ShowFrame()
        {
            _mf.SetContentViewModel(_svm);
        }

        //------------------------------------------------------------------------
        // EventHandler:
        //------------------------------------------------------------------------
        public override bool EventHandler(UIEvent uiEvent)
        {
            // handle navigation events first
            bool _handledEvent = base.EventHandler(uiEvent);

            // pass unhandled events to main frame
            if (!_handledEvent)
            {
                // Only events the base navigation handling rejected are passed on, and MainFrame's
                // result becomes this handler's result.
                _handledEvent = _mf.EventHandler(uiEvent);
            }

            return _handledEvent;
        }
    }
}
