/*
 * Copies values between a RemoteDataGroup and an ILocalDataServer, matching elements by DataID.
 * RefreshAll pulls stored values into the group's elements, and UpdateAll pushes element values to
 * the store. The optional callback writes pushed definitions straight into the store. Save and
 * Restore chain these with the group's own RefreshAll and UpdateAll in opposite orders.
 */
namespace Jalbevio.Development.UIApplication
{
    using Jalbevio.Development.RAP;

    public class RemoteDataGroupServer
    {
        private RemoteDataGroup _dataGroup;
        private ILocalDataServer _server;

        /// <summary>
        /// The callback is registered only when useCallback is true; otherwise the store changes
        /// only through the explicit methods.
        /// </summary>
        public RemoteDataGroupServer(RemoteDataGroup dataGroup, ILocalDataServer server, bool useCallback)
        {
            _dataGroup = dataGroup;
            _server = server;
            if (useCallback)
            {
                _dataGroup.SetRemoteDataCallback(RemoteUpdateCallback);
            }
        }

        /// <summary>
        /// Null values from the server leave the element untouched, so IDs missing from the store
        /// keep their current value.
        /// </summary>
        public void RefreshAll()
        {
            int max = _dataGroup.ElementCount();

            for (int i = 0; i < max; i++)
            {
                IRemoteDataInterface rdi = _dataGroup.GetDataReference(i);
                string value = _server.ReadDataElement(rdi.DataID);
                if (value != null)
                {
                    rdi.StringValue = value;
                }
            }
        }

        public void UpdateAll()
        {
            int max = _dataGroup.ElementCount();

            for (int i = 0; i < max; i++)
            {
                IRemoteDataInterface rdi = _dataGroup.GetDataReference(i);
                _server.WriteDataElement(rdi.DataID, rdi.StringValue);
            }
        }

        /// <summary>
        /// Handles the first count definitions only; a count above the array length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void RemoteUpdateCallback(RemoteDataDef[] rdds, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _server.WriteDataElement(rdds[i].Id, rdds[i].StringValue);
            }
        }

        /// <summary>
        /// The group's RefreshAll runs before values are copied to the server, so the store
        /// receives the group's values as they stand after that call.
        /// </summary>
        public void SaveRemoteData()
        {
            _dataGroup.RefreshAll();
            UpdateAll();
        }

        /// <summary>
        /// Element values are loaded from the server first, so the group's UpdateAll acts on the
        /// restored values.
        /// </summary>
        public void RestoreRemoteData()
        {
            RefreshAll();
            _dataGroup.UpdateAll();
        }
    }
}
