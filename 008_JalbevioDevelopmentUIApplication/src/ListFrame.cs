using Jalbevio.Development.UIEngine;
using System;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Class to support ListView instance of SetFrame.
    /// </summary>
    public sealed class ListFrame : SetupFrameBase, ISetupFrame
    {
        /// <summary>
        /// Captured once, when the singleton is built.
        /// </summary>
        private MainFrame _mf;
        private static object _syncRoot = new Object();

        /// <summary>
        /// Volatile plus the double-checked lock ensures one instance is constructed and is seen
        /// fully built by all threads.
        /// </summary>
        private static volatile ListFrame _instance;
        public static ListFrame Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new ListFrame();
                    }
                }
                return _instance;
            }
        }

        private ListFrame()
        {
            _mf = MainFrame.Instance;
            // Reset here guarantees the view model exists before the first ShowFrame.
            this.Reset();
        }

        /// <summary>
        /// causes the frame be visible
        /// </summary>
        public void ShowFrame()
        {
            _mf.SetContentViewModel(_svm);
        }

        /// <summary>
        /// set the title
        /// </summary>
        /// <param name="title">title</param>
        public void SetTitle(string title)
        {
            this._svm.Title = title;
        }

        /// <summary>
        /// Set second title. Unused.
        /// </summary>
        /// <param name="title"></param>
        public void SetTitle2(string title)
        {
        }

        #region UI Events

        /// <summary>
        /// </summary>
        /// <param name="uiEvent"></param>
        /// <returns> true indicates event has been handled by this code. </returns>
        public override bool EventHandler(UIEvent uiEvent)
        {
            // The base class handles the event first; anything left over goes to MainFrame.
            bool eventHandled = base.EventHandler(uiEvent);
            if (!eventHandled)
            {
                // Pass off event to parent (MainFrame)
                eventHandled = _mf.EventHandler(uiEvent);
            }
            return eventHandled;
        }
        #endregion
    }
}
