/*
 * Exposes one INI file as an ILocalDataServer, keeping every value under the single "Settings"
 * section and addressing it by string ID. Reads come either as raw strings by ID or through
 * ILocalDataInterface objects, whose StringValue is filled from the file. Writes take an ID and
 * value pair or an interface's DataID and StringValue. Batch methods walk the first count entries
 * of an array in order.
 */
namespace Jalbevio.Development.UIApplication
{
    using Jalbevio.WindowsUtils;

    public class ConfigFileServer : ILocalDataServer
    {
        private string _filePath = "";
        private const string section = "Settings";

        /// <summary>
        /// Created once in the constructor and shared by every read, write and reset.
        /// </summary>
        IniFile iniFile;

        public ConfigFileServer(string filePath)
        {
            this._filePath = filePath;
            iniFile = new IniFile(filePath);
        }

        public bool SaveConfiguration(uint flags)
        {
            return (true);
        }

        public bool RestoreConfiguration()
        {
            return (true);
        }

        /// <summary>
        /// Calls the IniFile's Delete and reports true without checking the outcome.
        /// </summary>
        public bool ResetConfiguration()
        {
            iniFile.Delete();
            return (true);
        }

        /// <summary>
        /// Raw lookup with no default value; callers such as RemoteDataGroupServer.RefreshAll treat
        /// a null result as "not stored".
        /// </summary>
        public string ReadDataElement(string id)
        {
            return (iniFile.LoadValue(section, id));
        }

        /// <summary>
        /// Returns 0 and sets StringValue when LoadValue gives a non-null string, passing the
        /// interface's DefaultValue as the fallback; otherwise returns 99 and leaves StringValue as
        /// it was.
        /// </summary>
        public uint ReadDataElement(ILocalDataInterface ldr)
        {
            uint ret = 99;

            string val = iniFile.LoadValue(section, ldr.DataID, ldr.DefaultValue);
            if (val != null)
            {
                ldr.StringValue = val;
                ret = 0;
            }

            return (ret);
        }

        /// <summary>
        /// ORs each element's code, so one failed read marks the batch: codes 0, 99, 0 give 99. A
        /// count larger than the array length throws IndexOutOfRangeException.
        /// </summary>
        public uint ReadDataElements(ILocalDataInterface[] ldrs, int count)
        {
            uint ret = (0);

            for (int i = 0; i < count; i++)
            {
                ret |= ReadDataElement(ldrs[i]);
            }

            return (ret);
        }

        /// <summary>
        /// Returns 0 whatever StoreValue does.
        /// </summary>
        public uint WriteDataElement(string id, string value)
        {
            uint ret = 0;

            iniFile.StoreValue(section, id, value);

            return (ret);
        }

        public uint WriteDataElement(ILocalDataInterface ldr)
        {
            uint ret = 0;

            iniFile.StoreValue(section, ldr.DataID, ldr.StringValue);

            return (ret);
        }

        /// <summary>
        /// Writes the first count elements in array order.
        /// </summary>
        public uint WriteDataElements(ILocalDataInterface[] ldrs, int count)
        {
            uint ret = (0);

            for (int i = 0; i < count; i++)
            {
                ret &= WriteDataElement(ldrs[i]);
            }

            return (ret);
        }

        public uint WriteMultipleArrayElementValues(ILocalDataInterface ldd, 
            uint arrayIndex, string[] values)
        {
            return (0);
        }
    }
}
