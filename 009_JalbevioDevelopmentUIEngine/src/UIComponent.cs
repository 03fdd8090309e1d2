/*
 * Abstract base for screens run by the UIEngine singleton. Each subclass receives its events
 * through EventHandler. Constructing a component registers it with the engine under its id, so
 * every id must be unique. Invoke asks the engine to push this component, and the help hooks
 * report whether GetHelpPage returns a page.
 */
using System;

namespace Jalbevio.Development.UIEngine
{
    public abstract class UIComponent
    {
        protected string _id;
        protected UIEngine _uie;
        private bool _locked;

        public UIComponent(string id)
        {
            _id = id;
            _locked = false;

            _uie = UIEngine.Instance;
            // Registration runs inside the base constructor, so a duplicate id throws here before
            // the subclass constructor body runs.
            _uie.AddComponent(this);
        }

        public abstract bool EventHandler(UIEvent uiEvent);

        public string Id { get { return _id; } }

        public bool IsLocked
        {
            get
            {
                return _locked;
            }
            set
            {
                _locked = value;
            }
        }

        public void DebugEvent(UIEvent uiEvent)
        {
            uint e = (uint)uiEvent.EventCode;
        }//DebugEvent

        protected virtual Object GetHelpPage()
        {
            return null;
        }//GetHelpPage

        protected virtual void Setup()
        {
            Object help = GetHelpPage();
            // Help is enabled exactly when this component supplies a page; the base GetHelpPage
            // returns null, which disables it.
            _uie.EnableHelp((help != null));
        }//Setup

        public void ExecHelp()
        {
            Object help = GetHelpPage();
            if (help != null)
            {
                _uie.ExecHelp(help);
            }
        }//ExecHelp

        public void Invoke()
        {
            _uie.Call(_id);
        }

    }//UIComponent
}
