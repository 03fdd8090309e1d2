/*
 * Splits a sequence of setup element definitions, each with an optional reference object, into
 * pages of at most a fixed size, and tracks which page and which row on it is current. Callers
 * build the pages with AddElement, then call DisplayPage or the NextPage and PrevPage methods.
 * These clear the shared SetupFrame, load the current page's elements into it and set the
 * MainFrame subtitle. The current page and element indexes are shared by navigation, the clamping
 * setters and the CurrentElement and CurrentReference lookups, so at least one page must exist
 * before any of these run.
 */
using System;
using System.Collections.Generic;

namespace Jalbevio.Development.UIApplication
{
    public class SetupPageMgr
    {
        private MainFrame _mf;
        private SetupFrame _sf;

        /// <summary>
        /// Pages in display order; _lastPage is the final entry and receives new elements until it
        /// is full.
        /// </summary>
        private List<SetupPage> _pageList;
        private SetupPage _lastPage;
        /// <summary>
        /// Row index within the current page; NextPage resets it to 0 and PrevPage sets it to the
        /// page's last row.
        /// </summary>
        private int _currentElementNum;
        private int _currentPageNum;
        private int _maxPageSize;
        private String _subTitleId;
        private SetupDispMode _dispMode;

        public SetupPageMgr(int maxPageSize, string subTitleId)
        {
            _maxPageSize = maxPageSize;
            _subTitleId = subTitleId;
            _pageList = new List<SetupPage>();
            _lastPage = null;
            _mf = MainFrame.Instance;
            _sf = SetupFrame.Instance;
            _dispMode = SetupDispMode.VIEW;
        }

        public void ClearPageDefs()
        {
            _pageList.Clear();
            _lastPage = null;
            _currentPageNum = 0;
            _currentElementNum = 0;
        }

        /// <summary>
        /// Stores the mode and pushes it to the frame at once; DisplayPage reapplies the stored
        /// mode after each Clear, so every rendered page uses it.
        /// </summary>
        public void SetDefaultDispMode(SetupDispMode dispMode)
        {
            _dispMode = dispMode;
            _sf.DefaultDispMode = _dispMode;
        }

        /// <summary>
        /// A new page starts when one is requested, when no page exists yet, or when the last page
        /// is full. With a maximum of 3, adding four elements without requesting a page yields
        /// pages of 3 and 1. The element and its reference share the same slot index.
        /// </summary>
        public void AddElement(SetupElementDef element, Object reference, bool newPage)
        {
            if (newPage || _lastPage == null || _lastPage.Count >= _maxPageSize)
            {
                _lastPage = new SetupPage(_maxPageSize);
                _pageList.Add(_lastPage);
            }

            _lastPage.Elements[_lastPage.Count] = element;
            _lastPage.References[_lastPage.Count] = reference;
            _lastPage.Count++;
        }

        public void AddElement(SetupElementDef element, bool newPage)
        {
            AddElement(element, null, newPage);
        }

        public int CurrentPageNum
        {
            get
            {
                return _currentPageNum;
            }

            set
            {
                // A value at or past the page count is clamped to the last page.
                if (value < _pageList.Count)
                {
                    _currentPageNum = value;
                }
                else
                {
                    _currentPageNum = _pageList.Count - 1;
                }
            }
        }

        public int CurrentElementNum
        {
            get
            {
                return _currentElementNum;
            }

            set
            {
                // Clamped against the count of the page selected now, so set CurrentPageNum first.
                SetupPage currentPage = _pageList[_currentPageNum];
                if (value < currentPage.Count)
                {
                    _currentElementNum = value;
                }
                else
                {
                    _currentElementNum = currentPage.Count - 1;
                }
            }
        }

        public object CurrentReference()
        {
            SetupPage currentPage = _pageList[_currentPageNum];
            return currentPage.References[_currentElementNum];
        }

        public SetupElementDef CurrentElement()
        {
            SetupPage currentPage = _pageList[_currentPageNum];
            return currentPage.Elements[_currentElementNum];
        }

        public void DisplayPage()
        {
            _sf.Clear();
            _sf.DefaultDispMode = _dispMode;
            SetupPage currentPage = _pageList[_currentPageNum];
            
            String pageString = Localizer.Localize(_subTitleId);

            // display subtitle
            if (_pageList.Count > 1)
            {
                // With two pages and index 1 current, the page part shown is "2 OF 2".
                _mf.Subtitle = pageString + " " + (_currentPageNum + 1) + " OF " + _pageList.Count;
            }
            else
            {
                _mf.Subtitle = pageString;
            }

            // load elements
            for (int i = 0; i < currentPage.Count; i++)
            {
                _sf.AddElement(currentPage.Elements[i]);
            }
        }

        /// <summary>
        /// Wraps from the last page back to the first and selects its first row.
        /// </summary>
        public void NextPage()
        {
            _currentPageNum++;
            if (_currentPageNum >= _pageList.Count)
            {
                _currentPageNum = 0;
            }
            _currentElementNum = 0;
            DisplayPage();
        }

        /// <summary>
        /// Wraps from the first page to the last, and selects the bottom row of the page it lands
        /// on.
        /// </summary>
        public void PrevPage()
        {
            _currentPageNum--;
            if (_currentPageNum < 0)
            {
                _currentPageNum = _pageList.Count - 1;
            }
            SetupPage currentPage = _pageList[_currentPageNum];
            // Set to the last row of the page.
            _currentElementNum = currentPage.Count - 1;
            DisplayPage();
        }
    }
}
