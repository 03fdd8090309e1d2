/*
 * Modal list picker built on SetupSelectorBase. Invoke stores the items, title and prompt, then
 * calls this component; LoadSetupElements fills the list, adding a prompt row first when the
 * prompt is not empty. A selection is mapped back to an index into the caller's array and exits,
 * and the caller then reads LastSelection and WasCanceled.
 */
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
	public class UicListSelector : SetupSelectorBase
	{
		#region MEMBERS
		public const string ModuleID = "ListSelector";

		private string[] _theList;

		private bool _wasCanceled;
		private string _selectString;
		private int _theSelection;
		private string _title;
		private string _prompt;

		/// <summary>
		/// Set to -1 when a prompt row is inserted, so list row 1 maps to item 0.
		/// </summary>
		private int _selectionOffset;

		#endregion MEMBERS
		
		#region CONSTRUCTION
		///-------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public UicListSelector() : base(ModuleID,"")
		{
		}
		#endregion CONSTRUCTION
		
		#region UIMETHODS
		///-------------------------
		/// <summary>
		/// SKCancel.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public void SKCancel()
		{
			_wasCanceled = true;
			Exit();
		}
		///-------------------------
		/// <summary>
		/// LoadSetupElements.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		protected override void LoadSetupElements()
		{
			_wasCanceled = false;
			_selectString = null;// clear this to ensure LastSelection() does not return a bad value if cancel pressed.
			_selectionOffset = 0;
			_mf.Title = _title;
			_mf.ClearSoftKey(SoftKey.LEFT);
			_mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CANCEL, SKCancel, true);
			// _prompt must not be null; an empty prompt adds no extra row and leaves the offset at
			// 0.
			if(_prompt.Length>0)
			{
				_slf.AddElement(new SetupElementDef("","","",FormatCode.TEXT,null));
				_slf.SetTitle2(_prompt);
				_selectionOffset = -1;
			}
			int send = _theList.Length;
			for(int c=0;c<send;c++)
			{
				_slf.AddElement(new SetupElementDef("","",_theList[c],FormatCode.TEXT,null));
			}
		}
		///-------------------------
		/// <summary>
		/// HandleSelection.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		protected override bool HandleSelection(int selection)
		{
			// With a prompt, selecting row 0 gives -1 and returns false without exiting; row 3
			// gives item 2.
			_theSelection = selection+_selectionOffset;
			if(_theSelection<0)
			{
				return false;
			}
			_selectString = _theList[_theSelection];
			Exit();
			return true;
		}
		///-------------------------
		/// <summary>
		/// Invoke.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public void Invoke(string[] theList, string title, string prompt)
		{
			_theList = theList;
			_title = title;
			_prompt = prompt;
			// Invoke sets the fields before _uie.Call, because LoadSetupElements reads them.
			_uie.Call(_id);
		}
		///-------------------------
		/// <summary>
		/// LastSelection.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public string LastSelection()
		{
			// Null after a cancel, because LoadSetupElements clears the value on every load.
			return _selectString;
		}
		///-------------------------
		/// <summary>
		/// WasCanceled.
		/// </summary>
		/// <returns>_</returns>
		///-------------------------
		public bool WasCanceled()
		{
			return _wasCanceled;
		}
		#endregion UIMETHODS
	}
}
