/*
 * Passes label, value, heading and button state through to an injected view model, and shows that
 * view model as the main frame's content. The single instance comes from Instance. SetViewModel
 * has to run before ShowFrame or any property is used, because each member dereferences _tlavm.
 */
namespace Jalbevio.Development.UIApplication
{
    public class TipLoadAdjustFrame
    {
        //Singleton pattern
        private static volatile TipLoadAdjustFrame _instance;
        private static object _syncRoot = new object();

        private MainFrame _mf;
        private ITipLoadAdjustViewModel _tlavm;

        public static TipLoadAdjustFrame Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new TipLoadAdjustFrame();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the frame; it caches the main frame
        /// singleton for ShowFrame.
        /// </summary>
        private TipLoadAdjustFrame()
        {
            _mf = MainFrame.Instance;
        }
        /// <summary>
        /// Replaces the view model for every later property access and ShowFrame call; the previous
        /// one is not kept.
        /// </summary>
        public void SetViewModel(ITipLoadAdjustViewModel tlavm)
        {
            _tlavm = tlavm;
        }

        /// <summary>
        /// Hands the current view model to the main frame. Property changes made afterwards go to
        /// the same object, so they do not require another ShowFrame call.
        /// </summary>
        public void ShowFrame()
        {
            _mf.SetContentViewModel(_tlavm);
        }

        /// <summary>
        /// Each property reads and writes the view model directly and holds no copy of its own.
        /// </summary>
        public string Label1
        {
            get { return _tlavm.Label1; }
            set { _tlavm.Label1 = value; }
        }
        public string Label2
        {
            get { return _tlavm.Label2; }
            set { _tlavm.Label2 = value; }
        }
        public double LabelFontSize
        {
            get { return _tlavm.LabelFontSize; }
            set { _tlavm.LabelFontSize = value; }
        }
        public string Value1
        {
            get { return _tlavm.Value1; }
            set { _tlavm.Value1 = value; }
        }
        public string Value2
        {
            get { return _tlavm.Value2; }
            set { _tlavm.Value2 = value; }
        }
        public string ResetButtonText
        {
            get { return _tlavm.ResetButtonText; }
            set { _tlavm.ResetButtonText = value; }
        }
        public string Heading
        {
            get { return _tlavm.Heading; }
            set { _tlavm.Heading = value; }
        }
        public bool ButtonsOn
        {
            get { return _tlavm.ButtonsOn; }
            set { _tlavm.ButtonsOn = value; }
        }
    }
}
