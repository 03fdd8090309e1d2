/*
 * Provides one shared setup frame for the editor screen. The lazily created instance takes the
 * MainFrame when it is built, clears its elements and listeners through Reset, shows its view
 * model as the MainFrame content, and passes any UI event the base frame leaves unhandled on to
 * the MainFrame. The view model must be set through SetViewModel before ShowFrame or SetTitle is
 * used, since both write to it directly.
 */
using System;

namespace Jalbevio.Development.UIApplication
{
    //=============================================================
    // EditorFrame
    //=============================================================
    // singleton to hold elements for editor screen
    //     object encompases frame which is used for editor
    //=============================================================

    using Jalbevio.Development.UIEngine;
    
    public sealed class EditorFrame : SetupFrameBase, ISetupFrame
    {
       private MainFrame _mf;

       private static volatile EditorFrame _instance;
       private static object _syncRoot = new Object();

       public static EditorFrame Instance
       {
          get
          {
             if (_instance == null)
             {
                // Double-checked locking: the second null test inside the lock stops two threads
                // that both saw null from building two instances.
                lock (_syncRoot)
                {
                   if (_instance == null) 
                      _instance = new EditorFrame();
                }
             }

             return _instance;
          }
      } 

        // creates a singleton instance

        private EditorFrame()
        {
            _mf = MainFrame.Instance;
            Reset();
        }

        public void ShowFrame()
        {
           _mf.SetContentViewModel(_svm);
        }

        public void SetTitle(string title)
        {
            _svm.Title = title;
        }

        public void SetTitle2(string title)
        {
           // Not yet used.
        }

        /// <summary>
        /// all ui events go through here
        /// </summary>
        /// <param name="uiEvent"></param>
        /// <returns></returns>
        public override bool EventHandler(UIEvent uiEvent)
        {
            bool retVal = base.EventHandler(uiEvent);
            if (retVal == false)
            {
                retVal = this._mf.EventHandler(uiEvent);
            }
           
            return retVal;
        }

    }
}
