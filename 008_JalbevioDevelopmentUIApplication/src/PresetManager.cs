/*
 * Saves and loads named parameter presets as rmp files, one folder per user, model and mode, under
 * PTUsers in the application file path. A lazily created singleton holds the current user name,
 * model ID and mode. Each method that touches preset files first sets ModeID from its argument, so
 * the folder depends on that argument plus the user and model set earlier. Loading and saving pair
 * a ConfigFileServer on the preset file with the mode's RemoteDataGroup from PipetteDataProxy. The
 * active preset name for each mode is kept in TerminalUserData.
 */
using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;
using System;
using System.IO;
using Jalbevio.Development.UIEngine;

namespace Jalbevio.Development.UIApplication
{
    class PresetManager
    {
        public const String PRESET_EXTENSION_STR = "rmp";

        #region Singleton
        /// <summary>
        /// Double-checked locking on a volatile field, so concurrent first calls create only one
        /// instance.
        /// </summary>
        private static volatile PresetManager instance;
        private static object syncRoot = new Object ();
        private ConfigFileServer _presetDataServer;
        private RemoteDataGroupServer _modeDataServer;
        private RemoteDataGroup _modeDataGroup;
        /// <summary>
        /// Holds the active preset name for each mode, written by SetCurrentPreset and read by
        /// GetCurrentPreset.
        /// </summary>
        private TerminalUserData _tud;
        private TerminalSettings _ts;

        public static PresetManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null) 
                            instance = new PresetManager();
                    }
                }

                return instance;
            }
        }
        #endregion Singleton

        #region Fields
        /// <summary>
        /// Empty until set. Path.Combine returns the first path when the second is empty, so with
        /// no user or model the mode folder sits directly under PTUsers.
        /// </summary>
        private string _modelID = "";
        private string _userName = "";
        private UI_Mode _modeID = UI_Mode.CM_BASIC;
        private PipetteDataProxy _pdp;
        #endregion Fields

        #region Constructor
        private PresetManager()
        {
            _pdp = PipetteDataProxy.Instance;
            _tud = TerminalUserData.Instance;
            _ts = TerminalSettings.Instance;
        }
        #endregion Constructor

        public string ModelID
        {
            get { return _modelID; }
            set { _modelID = value; }
        }

        public UI_Mode ModeID
        {
            get { return _modeID; }
            set { _modeID = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public bool GetPresetEnabled()
        {
            return true;
        }

        /// <summary>
        /// Folder name for a mode; any other mode gives "", which leaves the path ending at the
        /// model folder.
        /// </summary>
        public string ModeName(UI_Mode modeId)
        {
            string name = "";
            switch (modeId)
            {
                case UI_Mode.CM_BASIC:
                    name = "BASIC";
                    break;
                case UI_Mode.CM_ADVANCED:
                    name = "ADVANCED";
                    break;
                case UI_Mode.CM_MULTI:
                    name = "MULTIDISP";
                    break;
                case UI_Mode.CM_REVERSE:
                    name = "REVERSE";
                    break;
                case UI_Mode.CM_DILUTE:
                    name = "DILUTE";
                    break;
            }
            return name;
        }

        private string PresetsDataFilePath()
        {
            String guts = Path.Combine(TerminalSettings.Instance.GetApplicationFilePath(), "PTUsers");
            guts = Path.Combine(guts, _userName);
            guts = Path.Combine(guts, _modelID);
            guts = Path.Combine(guts, ModeName(ModeID));
            // Creates every missing folder in the chain and does nothing if it exists, so each
            // path lookup also ensures the folder exists.
            Directory.CreateDirectory(guts);
            return guts;
        }

        private string PresetFilePath(String presetName)
        {
            // For preset "A" in basic mode this gives the mode folder, a backslash, then "A.rmp".
            return this.PresetsDataFilePath() + @"\" + presetName + "." + PRESET_EXTENSION_STR;
        }

        #region File/Ref Management
        /// <summary>
        /// Only the first 20 entries are reduced to bare preset names; the array keeps its full
        /// length.
        /// </summary>
        private static string[] GetFileNames(String path, String extension)
        {
            string[] names = System.IO.Directory.GetFiles(path, "*." + extension);
            int maxEntries = names.Length;
            if (maxEntries > 20)
            {
                maxEntries = 20;
            } 
            for (int i = 0; i < maxEntries; i++)
            {
                names[i] = Path.GetFileName(names[i]);
                names[i] = names[i].Replace("." + extension, "");
            }
            return names;
        }

        /// <summary>
        /// Returns an array with emptySlots leading null entries before the preset names, and
        /// returns the file count. With 3 files and one empty slot the array has 4 entries and
        /// index 0 is null.
        /// </summary>
        public int GetModePresets(int modeId, out string[] names, int emptySlots)
        {
            ModeID = (UI_Mode)modeId;
            String filePath = PresetsDataFilePath();
            
            string[] files = GetFileNames(filePath, PRESET_EXTENSION_STR);
            
            names = new string[files.Length + emptySlots];

            for (int i = 0; i < files.Length; i++)
            {
                names[i + emptySlots] = files[i];
            }

            return files.Length;
        }

        public int GetModePresetCount(int modeId)
        {
            ModeID = (UI_Mode)modeId;
            String filePath = PresetsDataFilePath();
            
            string[] names = GetFileNames(filePath, PRESET_EXTENSION_STR);
            
            return names.Length;
        }

        /// <summary>
        /// Pairs a file server for the preset with the data group of the current ModeID; any other
        /// mode throws.
        /// </summary>
        private void SetupDataServer(string presetName)
        {
            String filePath = PresetFilePath(presetName);
            _presetDataServer = new ConfigFileServer(filePath);

            switch(ModeID)
            {
                case UI_Mode.CM_BASIC:
                    _modeDataGroup = _pdp.BasicModeData;
                    break;
                case UI_Mode.CM_ADVANCED:
                    _modeDataGroup = _pdp.AdvancedModeData;
                    break;
                case UI_Mode.CM_MULTI:
                    _modeDataGroup = _pdp.MultiDispModeData;
                    break;
                case UI_Mode.CM_REVERSE:
                    _modeDataGroup = _pdp.ReverseModeData;
                    break;
                case UI_Mode.CM_DILUTE:
                    _modeDataGroup = _pdp.DiluteModeData;
                    break;
                default:
                    throw new Exception("PresetManager Invalid Mode ID: " + ModeID);
            }

            _modeDataServer = new RemoteDataGroupServer(_modeDataGroup, _presetDataServer, false);
        }
        #endregion File/Ref Management

        #region Preset Management Methods
        /// <summary>
        /// Matches names exactly, case included.
        /// </summary>
        public bool PresetExists(int modeID, string presetName)
        {
            bool returnMe = false;
            ModeID = (UI_Mode)modeID;
            String filePath = PresetsDataFilePath();
            
            string[] names = GetFileNames(filePath, PRESET_EXTENSION_STR);

            foreach (string name in names)
            {
                if (name.Equals(presetName))
                {
                    returnMe = true;
                    break;
                }
            }
            return returnMe;
        }

        /// <summary>
        /// Basic mode has no stored preset name here, but UpdateAll still runs for every mode.
        /// </summary>
        private void SetCurrentPreset(int modeID, string name)
        {
            switch ((UI_Mode)modeID)
            {
                case UI_Mode.CM_ADVANCED:
                    _tud.AdvancedPresetName = name;
                    break;
                case UI_Mode.CM_MULTI:
                    _tud.MultiDispensePresetName = name;
                    break;
                case UI_Mode.CM_REVERSE:
                    _tud.ReversePresetName = name;
                    break;
                case UI_Mode.CM_DILUTE:
                    _tud.DilutePresetName = name;
                    break;
            }
            _tud.UpdateAll();
        }

        /// <summary>
        /// ModeID must be set before SetupDataServer, because both the file path and the data group
        /// come from it. Loading calls RefreshAll on the paired server where saving calls
        /// UpdateAll.
        /// </summary>
        public void SelectPreset(int modeID, string presetName)
        {
            ModeID = (UI_Mode)modeID;
            SetupDataServer(presetName);
            _modeDataServer.RefreshAll();
            _modeDataGroup.UpdateAll(false);
            SetCurrentPreset(modeID, presetName);
        }

        public bool SavePreset(int modeID, string presetName)
        {
            bool returnMe = false;
            ModeID = (UI_Mode)modeID;
            // Overwriting an existing preset is always allowed; a new name is saved only while
            // fewer than 20 presets exist.
            if (PresetExists(modeID, presetName) || (this.CanAddPreset(modeID)))
            {
                SetupDataServer(presetName);
                _modeDataServer.UpdateAll();
                returnMe = true;
            }
            return returnMe;
        }

        public bool CanAddPreset(int modeID)
        {
            bool returnMe = false;
            int count = this.GetModePresetCount(modeID);
            // Twenty presets per mode, the same number GetFileNames trims.
            if (count < 20)
            {
                returnMe = true;
            }
            return returnMe;
        }

        public void DeletePreset(int modeID, string presetName)
        {
            ModeID = (UI_Mode)modeID;
            String filePath = PresetFilePath(presetName);
            // File.Delete does not throw for a missing file, and the folder is created by the path
            // lookup. The stored active preset name is left as it is.
            System.IO.File.Delete(filePath);
        }

        public void DisableCurrentPreset(int modeID)
        {
            // Saves the user's mode data before clearing the active name, while SelectNonPreset
            // restores it first; both leave the mode with no preset.
            UserManager.Instance.SaveUserModeData(modeID);
            SetCurrentPreset(modeID, "");
        }

        public void SelectNonPreset(int modeID)
        {
            UserManager.Instance.RestoreUserModeData(modeID);
            SetCurrentPreset(modeID, "");
        }
        #endregion Preset Management Methods

        public string GetCurrentPreset(int modeID)
        {
            string name = "";
            // Basic and any other mode give "".
            switch ((UI_Mode)modeID)
            {
                case UI_Mode.CM_ADVANCED:
                    name = _tud.AdvancedPresetName;
                    break;
                case UI_Mode.CM_MULTI:
                    name = _tud.MultiDispensePresetName;
                    break;
                case UI_Mode.CM_REVERSE:
                    name = _tud.ReversePresetName;
                    break;
                case UI_Mode.CM_DILUTE:
                    name = _tud.DilutePresetName;
                    break;
            }
            return name;
        }


        public TextSelector LoadModePresetSelector(int modeID)
        {
            uint selection = 0;
            TextSelector returnMe = null;
            
            string[] titles;

            // One empty slot is reserved at index 0 for the count label.
            int count = GetModePresets(modeID, out titles, 1);
            
            string name = GetCurrentPreset(modeID);
            // Slot 0 holds the count label, such as "3 " followed by the resource text; the
            // presets follow from index 1.
            titles[0] = count + " " + Properties.Resources.PID_LB_Preset_s;
            
            for (uint i = 0; i < count; i++)
            {
                // The selection is the index of the active preset, or 0, the label, when no name
                // matches, including an empty name.
                if (titles[i+1].Equals(name))
                {
                    selection = i + 1;
                }
            }

            // The index is passed as a boxed uint, which TextSelector unboxes as its starting
            // selection.
            returnMe = new TextSelector(titles, selection);
            return returnMe;
        }
    }
}
