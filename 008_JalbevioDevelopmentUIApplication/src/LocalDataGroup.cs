/*
 * Keeps a list of ILocalDataInterface references and drives them as a group: refresh all, update
 * those that need it, count pending updates, or look a value up by ID. Attaching a data server
 * through SetDataServer refreshes every registered reference at once. References should therefore
 * be added before the server is set if they are to load then.
 */
namespace Jalbevio.Development.UIApplication
{
    using System.Collections;

    public class LocalDataGroup
    {
        public const string TRUE = ("True");
        public const string FALSE = ("False");
        /// <summary>
        /// Public and null until SetDataServer is called.
        /// </summary>
        public ILocalDataServer _lds;
        private ArrayList _referenceList;

        public LocalDataGroup()
        {
            _lds = null;
            _referenceList = new ArrayList();
        }

        /// <summary>
        /// Virtual, so subclasses can hook attachment; the refresh runs after the server is stored.
        /// </summary>
        public virtual void SetDataServer(ILocalDataServer lds)
        {
            _lds = lds;
            RefreshAll();
        }

        /// <summary>
        /// Linear scan with no early exit, so with duplicate IDs the last match wins; returns null
        /// when no ID matches.
        /// </summary>
        public object GetDataById(string id)
        {
            object rda = null;

            foreach (ILocalDataInterface ldr in _referenceList)
            {
                if (ldr.DataID.Equals(id))
                {
                    rda = ldr.DataObjectValue;
                }
            }

            return(rda);
        }

        public void AddDataReference(ILocalDataInterface ldi)
        {
            _referenceList.Add(ldi);
        }

        public void Relink()
        {
        }

        /// <summary>
        /// Counts only references reporting NeedsUpdate; 3 references with 1 flagged gives 1.
        /// </summary>
        public uint UpdateCount()
        {
            uint cnt = 0;

            foreach (ILocalDataInterface ldr in _referenceList)
            {
                if (ldr.NeedsUpdate)
                {
                    cnt++;
                }
            }

            return(cnt);
        }

        public void RefreshAll()
        {
            foreach (ILocalDataInterface ldr in _referenceList)
            {
                ldr.Refresh();
            }
        }

        /// <summary>
        /// With forceUpdate true every reference is updated whatever its NeedsUpdate flag says.
        /// </summary>
        public void UpdateAll(bool forceUpdate)
        {
            foreach (ILocalDataInterface ldr in _referenceList)
            {
                if (ldr.NeedsUpdate || forceUpdate)
                {
                    ldr.Update();
                }
            }
        }

        public void UpdateAll()
        {
            UpdateAll(false);
        }
    }
}
