/*
 * Holds one lazily created, shared group of user settings, each kept in a LocalDataReference with
 * a storage key and a value string. The references are created in SetDataServer, and the
 * properties read and write through them on every access without caching anything here. Callers
 * must wait until SetDataServer has run, which IsReady reports, because before that every
 * reference field is null. At startup a language code of 9999 is swapped for the system default,
 * and the whole group is then pushed through UpdateAll.
 */
using System;
// Custodian
using Jalbevio.Development.E4Remote;	// for ILocalDataServer

namespace Jalbevio.Development.UIApplication
{
	public class TerminalUserData : LocalDataGroup
	{
		/// <summary>
		/// Double-checked locking on a volatile field gives racing callers of Instance the same
		/// object.
		/// </summary>
		private static volatile TerminalUserData instance;
		private static object syncRoot = new Object();
		public LocalDataReference<int> instLightingLevelRef;
		public LocalDataReference<int> termSoundLevelRef;
		public LocalDataReference<int> termDisplayBrightnessRef;
		public LocalDataReference<int> termAutoShutOffRef;
		public LocalDataReference<uint> languageCodeRef;
		public LocalDataReference<int> remoteSoundLevelRef;
		public LocalDataReference<int> remoteBrightnessRef;
		/// <summary>
		/// Active edit preset
		/// </summary>
		public LocalDataReference<string> advancedPresetNameRef;
		/// <summary>
		/// Active multi-dispense preset
		/// </summary>
		public LocalDataReference<string> multiDispensePresetNameRef;
		public LocalDataReference<string> reversePresetNameRef;
		public LocalDataReference<string> dilutePresetNameRef;
		public LocalDataReference<bool> defaultEditorIsKeyRef;
		public LocalDataReference<int> lastModeUsedRef;
		public LocalDataReference<int> autoDspTenthSecsSaveRef;
		public LocalDataReference<ushort> AdvancedMixCyclesSaveRef;
		public LocalDataReference<ushort> DiluteMixCyclesSaveRef;
		public LocalDataReference<ushort> ReverseMixCyclesSaveRef;
		private bool _isReady = false;

		public static TerminalUserData Instance
		{
			get {
				if (instance == null)
				{
					lock (syncRoot)
					{
						if (instance == null)
							instance = new TerminalUserData();
					}
				}
				return instance;
			}
		}
		/// <summary>
		/// The parent data server will be set after the LocalDataGroup constructor has completed.
		/// </summary>
		public TerminalUserData()
		{
		}

		/// <summary>
		/// Builds each reference against this group once the server is stored. Until the method
		/// finishes, any property getter or setter whose reference is still null throws
		/// NullReferenceException.
		/// </summary>
		public override void SetDataServer(ILocalDataServer lds)
		{
			// Set only when a value is replaced below, so UpdateAll runs only on a startup that
			// changed data, and only after every reference exists.
			bool setupDataUpdated = false;	// startup indicator

			// The references below are created against this group, so the server has to be stored
			// before any of them.
			base.SetDataServer(lds);	// saves LocalDataServer reference in LocalDataGroup

			instLightingLevelRef = new LocalDataReference<int>
				(this, "inst.lightingLevel", "1");
			termSoundLevelRef = new LocalDataReference<int>(this, "terminal.soundLevel", "2");
			termDisplayBrightnessRef = new LocalDataReference<int>(this, "terminal.displayBrightness", "2");
			termAutoShutOffRef = new LocalDataReference<int>(this, "terminal.autoShutoff", "0");
			languageCodeRef = new LocalDataReference<uint>(this, "terminal.languageCode", "9999");

			// A code equal to the 9999 string given to languageCodeRef is replaced by
			// TerminalSystemData's default language code. For example, a read of 9999 writes the
			// default code and sets setupDataUpdated.
			if (LanguageCode == 9999)
			{
				setupDataUpdated = true;
				LanguageCode = TerminalSystemData.Instance.DefaultLanguageCode;
			}

			remoteSoundLevelRef = new LocalDataReference<int>(this, "remote.soundLevel", "2");
			remoteBrightnessRef = new LocalDataReference<int>(this, "remote.brightness", "2");

			advancedPresetNameRef = new LocalDataReference<string>(this, "preset.advanced", "");
			multiDispensePresetNameRef = new LocalDataReference<string>(this, "preset.multiDispense", "");
			reversePresetNameRef = new LocalDataReference<string>(this, "preset.reverse", "");
			dilutePresetNameRef = new LocalDataReference<string>(this, "preset.dilute", "");
			defaultEditorIsKeyRef = new LocalDataReference<bool>(this, "terminal.defaultEditorIsKey", TRUE);
			lastModeUsedRef = new LocalDataReference<int>(this, "terminal.lastModeUsed", "0");
			autoDspTenthSecsSaveRef = new LocalDataReference<int>(this, "multi.autoDspTenthSecsSave", "10");
			AdvancedMixCyclesSaveRef = new LocalDataReference<ushort>(this, "advanced.mixCyclesSave", "1");
			DiluteMixCyclesSaveRef = new LocalDataReference<ushort>(this, "dilute.mixCyclesSave", "1");

			if (setupDataUpdated)
				UpdateAll();

			// Set last, so a true IsReady means every reference created above exists.
			_isReady = true;
		}

		public bool IsReady()
		{
			return _isReady;
		}

		/// <summary>
		/// Each property below reads or writes its reference directly on every access, so two reads
		/// may differ if the stored value changed between them.
		/// </summary>
		public int InstLightingLevel
		{
			get
			{
				return instLightingLevelRef.ReadValue();
			}
			set
			{
				instLightingLevelRef.WriteValue(value);
			}
		}

		public int TermSoundLevel
		{
			get
			{
				return termSoundLevelRef.ReadValue();
			}
			set
			{
				termSoundLevelRef.WriteValue(value);
			}
		}

		public int TermDisplayBrightness
		{
			get
			{
				return termDisplayBrightnessRef.ReadValue();
			}
			set
			{
				termDisplayBrightnessRef.WriteValue(value);
			}
		}

		public int TermAutoShutOff
		{
			get
			{
				return termAutoShutOffRef.ReadValue();
			}
			set
			{
				termAutoShutOffRef.WriteValue(value);
			}
		}

		/// <summary>
		/// Writes go through languageCodeRef.WriteValue like the other settings; SetDataServer
		/// writes this one itself when it reads 9999.
		/// </summary>
		public uint LanguageCode
		{
			get
			{
				return languageCodeRef.ReadValue();
			}

			set
			{
				languageCodeRef.WriteValue(value);
			}
		}

		public int RemoteSoundLevel
		{
			get
			{
				return remoteSoundLevelRef.ReadValue();
			}
			set
			{
				remoteSoundLevelRef.WriteValue(value);
			}
		}

		public int RemoteBrightness
		{
			get
			{
				return remoteBrightnessRef.ReadValue();
			}
			set
			{
				remoteBrightnessRef.WriteValue(value);
			}
		}

		/// <summary>
		/// Current Advanced Preset by name.
		/// </summary>
		public string AdvancedPresetName
		{
			get { return advancedPresetNameRef.ReadValue(); }
			set { advancedPresetNameRef.WriteValue(value); }
		}

		/// <summary>
		/// Current Multi-dispense Preset by name.
		/// </summary>
		public string MultiDispensePresetName
		{
			get { return multiDispensePresetNameRef.ReadValue(); }
			set { multiDispensePresetNameRef.WriteValue(value); }
		}

		/// <summary>
		/// Current Reverse Preset by name.
		/// </summary>
		public string ReversePresetName
		{
			get { return reversePresetNameRef.ReadValue(); }
			set { reversePresetNameRef.WriteValue(value); }
		}

		/// <summary>
		/// Current Dilute Preset by name.
		/// </summary>
		public string DilutePresetName
		{
			get { return dilutePresetNameRef.ReadValue(); }
			set { dilutePresetNameRef.WriteValue(value); }
		}
		/// <summary>
		/// Selects Key or Preset editor for MODES.
		/// </summary>
		public bool DefaultEditorIsKey
		{
			get { return defaultEditorIsKeyRef.ReadValue(); }
			set { defaultEditorIsKeyRef.WriteValue(value); }
		}

		/// <summary>
		/// Mode setting in user data file
		/// </summary>
		public int LastModeUsed
		{
			get { return lastModeUsedRef.ReadValue(); }
			set { lastModeUsedRef.WriteValue(value); }
		}
	}
}
