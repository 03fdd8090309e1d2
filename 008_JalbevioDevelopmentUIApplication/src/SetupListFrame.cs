/*
 * Provides a shared setup-list screen for the whole program, built on SetupFrameBase. It matches
 * SetupFrame, but its title, second title and close option are written through to the base's _svm
 * view model. The single instance is created lazily under a lock. Its constructor takes the
 * MainFrame singleton and calls Reset, so _svm exists before any accessor is used. ShowFrame makes
 * _svm MainFrame's current content. The event handler tries the base navigation handling first and
 * passes anything unhandled to MainFrame, returning whichever result settles the event.
 */
using System;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    public sealed class SetupListFrame : SetupFrameBase, ISetupFrame
    {
        private static volatile SetupListFrame _instance;
        private static object _syncRoot = new Object();
        private MainFrame _mf;

        //------------------------------------------------------------------------
        // Instance - Singleton Reference
        //------------------------------------------------------------------------
        public static SetupListFrame Instance
        {
            get
            {
                // The null check is repeated inside the lock, so only the first thread to get the
                // lock constructs the frame; volatile publishes the reference safely.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new SetupListFrame();
                        }
                    }
                }
                return _instance;
            }
        }

        //------------------------------------------------------------------------
        // Private Constructor
        //------------------------------------------------------------------------
        private SetupListFrame()
        {
            // Reset comes after MainFrame is fetched, preparing _svm for ShowFrame and the title
            // and CloseOn accessors.
            _mf = MainFrame.Instance;
            Reset();
        }
        
        //------------------------------------------------------------------------
        // ShowFrame
        //------------------------------------------------------------------------
        public void ShowFrame()
        {
            _mf.SetContentViewModel(_svm);
        }

        //------------------------------------------------------------------------
        // Title - title accessors
        //------------------------------------------------------------------------
        public void SetTitle(string title)
        {
            // Titles go straight to the view model, so they show when ShowFrame makes it the
            // content, or immediately if it is already shown.
            _svm.Title = title;
        }

        public void SetTitle2(string title2)
        {
            _svm.Title2 = title2;
        }

        //------------------------------------------------------------------------
        // CloseOn - Accessor
        //------------------------------------------------------------------------
        public bool CloseOn
        {
            // CloseOn has no storage of its own; both get and set pass straight through to _svm.
            get
            {
                return _svm.CloseOn;
            }

            set
            {
                _svm.CloseOn = value;
            }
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
                // MainFrame sees an event only when base.EventHandler returned false.
                _handledEvent = _mf.EventHandler(uiEvent);
            }

            return _handledEvent;
        }
    }
}
