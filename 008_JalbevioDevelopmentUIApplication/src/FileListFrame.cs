using Jalbevio.Development.UIEngine;
using System;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Class to support FileListView instance of SetFrame.
    /// Used by updates to display a list of available update files on removable media.
    /// </summary>
    class FileListFrame : SetupFrameBase, ISetupFrame
    {
        /// <summary>
        /// Captured once at construction, so this frame always forwards to the MainFrame instance
        /// that existed when it was first built.
        /// </summary>
        private MainFrame _mf;
        private static object _syncRoot = new Object();

        /// <summary>
        /// Volatile with the double-checked lock below, so a thread that sees a non-null reference
        /// also sees a fully constructed frame.
        /// </summary>
        private static volatile FileListFrame _instance;
        public static FileListFrame Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new FileListFrame();
                    }
                }
                return _instance;
            }
        }

        private FileListFrame()
        {
            _mf = MainFrame.Instance;
            // Reset runs before any caller can reach the instance, so the view model exists before
            // SetTitle or ShowFrame touch it.
            this.Reset();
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
        /// set title2, which is inside the frame
        /// </summary>
        /// <param name="title2">title</param>
        public void SetTitle2(string title2)
        {
            this._svm.Title2 = title2;
        }

        /// <summary>
        /// causes the frame be visible
        /// </summary>
        public void ShowFrame()
        {
            _mf.SetContentViewModel(_svm);
        }


        /// <summary>
        /// set label1, which is at the end of a list item
        /// </summary>
        /// <param name="label">the label</param>
        public void SetLabel1(string label)
        {
        }

        /// <summary>
        /// set label2, which is at the end of a list item
        /// </summary>
        /// <param name="label">the label</param>
        public void SetLabel2(string label)
        {
        }

        #region UI Events
        /****************************************************************
         * UI EVENT HANDLER
         */
        /// <summary>
        /// </summary>
        /// <param name="uiEvent"></param>
        /// <returns> true indicates event has been handled by this code. </returns>
        public override bool EventHandler(UIEvent uiEvent)
        {
            // The base class gets first refusal; only events it leaves unhandled go to MainFrame,
            // which handles soft keys.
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
