/*
 * Collects data references that share one remote client and moves their values in batches.
 * RefreshAll reads every reference's definition through the client and loads the results into each
 * reference. UpdateAll writes only the pending references, clears their pending state and may pass
 * the written definitions to a registered callback. Both build their definition arrays through
 * UpdateDataDefs, which first copies any pending value into its definition's local string.
 * References join through AddDataReference, and Relink binds each one to its definition by id, so
 * Relink needs to run before a batch read or write.
 */
using System;
using System.Collections;

namespace Jalbevio.Development.RAP
{
    #region Public Delegates
    /// <summary>
    /// Receives the definitions just written by UpdateAll; the length passed always equals the
    /// array's length.
    /// </summary>
    public delegate void RemoteUpdateCallback(RemoteDataDef[] rdds, int length);
    /// <summary>
    /// Invoked by SetDefaults with the integer stored by SetDefaultValueMethod.
    /// </summary>
    public delegate void DefaultValueMethod(int methodParm);
    #endregion

    public class RemoteDataGroup
    {
        /// <summary>
        /// Public so that each reference can look up its own definition by id through the group's
        /// client.
        /// </summary>
        public RemoteDataClient _rdc;
        /// <summary>
        /// Keeps references in the order they were added, and every batch and index lookup walks
        /// them in that order; duplicates are not rejected.
        /// </summary>
        private ArrayList _referenceList;

        #region Public Methods
        public RemoteDataGroup(RemoteDataClient rdc, String id) {
            _rdc = rdc;
            _id = id;
            _referenceList = new ArrayList();
        }

        public String Id() {
            return _id;
        }

        /// <summary>
        /// Returns true only when a default method is registered, but RefreshAll runs in both cases
        /// and can throw a RapException.
        /// </summary>
        public bool SetDefaults() {
            bool returnStatus = false;
            if (_defaultValueMethod != null) {
                _defaultValueMethod(_defaultValueParm);
                returnStatus = true;
            }
            // refresh ALL whether defaults or not..
            RefreshAll();
            return returnStatus;
        }

        public void SetDefaultValueMethod(DefaultValueMethod method, int methodParm) {
            _defaultValueMethod = method;
            _defaultValueParm = methodParm;
        }

        public void SetRemoteDataCallback(RemoteUpdateCallback callback) {
            _remoteUpdateCallback = callback;
        }

        // ***********************************
        public void AddDataReference(IRemoteDataInterface rdi) {
            _referenceList.Add(rdi);
        }

        // ***********************************
        public void Relink() {
            foreach (IRemoteDataInterface rdi in _referenceList) {
                // Stops at the first reference whose id has no definition, so earlier references
                // stay linked and later ones are not tried.
                if (!rdi.RelinkToRemoteDef()) {
                    throw new RapException("Datagroup Relink Failed: Data definition for " + rdi.DataID + " was not found");
                }
            }
        }

        // ***********************************
        public uint UpdatesRequired() {
            uint updatesRequired = 0;
            foreach (IRemoteDataInterface rdi in _referenceList) {
                if (rdi.NeedsUpdate) {
                    updatesRequired++;
                }
            }
            return updatesRequired;
        }

        // ***********************************
        private RemoteDataDef[] UpdateDataDefs(bool requiringUpdate) {
            int count = _referenceList.Count;
            int index = 0;
            if (requiringUpdate) {
                // UpdateLocal leaves the pending flag set, so the filter below selects exactly as
                // many references as this count.
                count = (int)UpdatesRequired();
            }
            RemoteDataDef[] rdds = new RemoteDataDef[count];
            foreach (IRemoteDataInterface rdi in _referenceList) {
                if ((!requiringUpdate) ||rdi.NeedsUpdate) {
                    if (rdi.NeedsUpdate) {
                        // update the local strings so we don't read over any changes..
                        rdi.UpdateLocal();
                    }
                    rdds[index] = rdi.DataDefinition;
                    index++;
                }
            }
            return rdds;  
        }

        // ***********************************
        public void RefreshAll() {
            // get each data element we are referencing into their local places..
            RemoteDataDef[] rdds = UpdateDataDefs(false);
            // Only status 0 counts as success; any other value throws before any reference is
            // reloaded.
            uint status = _rdc.ReadDataElements(rdds, rdds.Length);
            if (status != 0) {
                throw new RapException("RemoteDataGroup.RefreshAll failed with status: " + status);
            }
            // load the read values into local variables..
            foreach (IRemoteDataInterface rdi in _referenceList) {
                // Clears every pending flag, including those whose values UpdateDataDefs just
                // copied into local strings.
                rdi.RefreshLocal();
            }
        }

        // ***********************************
        public void UpdateAll(bool allowCallback) {
            // just update those that need to be updated..
            RemoteDataDef[] rdds = UpdateDataDefs(true);
            // With nothing pending, no write is made and the callback is not called.
            if (rdds.Length > 0) {
                uint status = _rdc.WriteDataElements(rdds, rdds.Length);
                if (status != 0) {
                    throw new RapException("RemoteDataGroup.UpdateAll failed with status: " + status);
                }
                // the changes are written, so they are no longer pending..
                foreach (IRemoteDataInterface rdi in _referenceList) {
                    // Still true for exactly the references just written, since UpdateLocal did
                    // not clear the flag; RefreshLocal reloads each from its local string and
                    // clears it.
                    if (rdi.NeedsUpdate) {
                        rdi.RefreshLocal();
                    }
                }
                // update the remote data targets of the changes..
                if (_remoteUpdateCallback != null) {
                    if (allowCallback) {
                        _remoteUpdateCallback(rdds, rdds.Length);
                    }
                }
            }
        }
        /// <summary>
        /// Writes pending changes and notifies the callback if one is set.
        /// </summary>
        public void UpdateAll() {
            UpdateAll(true);
        }

        // ***********************************
        public int ElementCount() {
            return _referenceList.Count;
        }

        // ***********************************
        public IRemoteDataInterface GetDataReference(int index) {
            IRemoteDataInterface rdi = null;
            // Negative or too-large indexes return null instead of throwing.
            if ((index >= 0) && (index < _referenceList.Count)) {
                rdi = (IRemoteDataInterface)_referenceList[index];
            }
            return rdi;
        }

        // ***********************************
        public void SetupAsyncUpdate(AsyncMsgReceived callback) {
            // Unlike UpdateDataDefs, this takes every definition as it is, without copying pending
            // values into local strings.
            RemoteDataDef[] rdds = new RemoteDataDef[_referenceList.Count];
            int index = 0;
            foreach (IRemoteDataInterface rdi in _referenceList) {
                rdds[index++] = rdi.DataDefinition;
            }
            _rdc.SetupAsyncMessage(rdds, callback);
        }

        // ***********************************
        public void ClearAsyncUpdate() {
            _rdc.ClearAsyncMessage();
        }
        #endregion

        #region Private Attributes
        private RemoteUpdateCallback _remoteUpdateCallback;
        private DefaultValueMethod _defaultValueMethod;
        private int _defaultValueParm;
        private String _id;
        #endregion
    }
}
