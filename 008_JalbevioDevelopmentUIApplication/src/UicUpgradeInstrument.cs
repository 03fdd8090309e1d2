/*
 * Guides the user through an instrument firmware upgrade from an external device. It shows a
 * prompt screen, lists the matching setup files found under UIAppConstants.UPGRADE_PATH, then
 * starts PTInstaller.exe with the chosen file. The engine drives everything through EventHandler.
 * COMP_ENTER runs Entry and Setup; the CONTINUE soft key runs SKContinue, which opens the list
 * selector and sets _selectingFile; the next COMP_REENTER reads the selection and calls
 * ExecUpgrade. If the installer starts, _okToExit is set and the next COMP_UPDATE sets up program
 * exit and returns to the root component; otherwise the component exits.
 */
using log4net;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
	public class UicUpgradeInstrument : UIComponent 
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UicUpgradeTerminal));

		/// <summary>
		/// The UI component ID.
		/// </summary>
		public const string ModuleID = "UpgradeInstrument";

		MainFrame _mf;
		PipetteDataProxy _pdp;
		MessageFrame _msgf;
		PromptComp _pc;
		UicListSelector _ls;

		/// <summary>
		/// Full path of the chosen setup file. EventHandler builds it from the list selection and
		/// ExecUpgrade reads it.
		/// </summary>
		private String _upgradeFilePath;
		/// <summary>
		/// Set once the list selector has been opened, so the next COMP_REENTER is read as a return
		/// from that list.
		/// </summary>
		private bool _selectingFile;
		/// <summary>
		/// Set by ExecUpgrade when the installer started; COMP_UPDATE reads it and clears it to
		/// leave the program.
		/// </summary>
		private bool _okToExit;
		
		//---------------------------
		public UicUpgradeInstrument() : base(ModuleID)
		{
			_mf = MainFrame.Instance;
			_msgf = MessageFrame.Instance;
			_pdp = PipetteDataProxy.Instance;
		}

		/// <summary>
		/// Launches the instrument upgrade.
		/// </summary>
		public static bool LaunchInstrumentUpgrade(string upgradeFilePath)
		{
			// Gives true only when the installer file exists and Process.Start returns without
			// throwing. A missing installer or any exception is logged and gives false.
			bool result = false;

			string installerPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "PTInstaller.exe");
			string ptPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "PipetteTerminal.exe");

			try
			{
				if (File.Exists(installerPath))
				{
					// Four quoted arguments: a caption, the upgrade file path, both setup switches
					// as a single argument, and the path of PipetteTerminal.exe.
					string arguments = "\"Installing Instrument Firmware Upgrade\" \"" + upgradeFilePath + "\" \"/VERYSILENT /SUPPRESSMSGBOXES\" \"" + ptPath + "\"";
					Process.Start(installerPath, arguments);
					log.Warn("Instrument Firmware Upgrade: Installer program successfully launched");

					result = true;
				}
				else
				{
					log.Error("Instrument Firware Upgrade Failed: Installer file " + installerPath + " not found");
				}
			}
			catch (Exception e)
			{
				log.Error("Firmware Upgrade Exception: " + e.ToString());
			}

			return result;
		}

		//---------------------------
		private void SKExit()
		{
			_uie.Exit();
		}

		//---------------------------
		private void SKContinue()
		{
			// A missing upgrade directory and a directory with no matching files both show a
			// warning prompt and open no list.
			if (Directory.Exists(UIAppConstants.UPGRADE_PATH))
			{
				String[] files = Directory.GetFiles(UIAppConstants.UPGRADE_PATH, "JalbevioBST96UpgradeSetup*.exe");
				if (files.Length == 0)
				{
					_pc.InvokeContinue(MessageIconType.WARNING, Properties.Resources.PID_MT_UPGRADE_INSTRUMENT_FIRMWARE, Properties.Resources.PID_MS_Device_does_not_contain_any_upgrade_files + "\n" + Properties.Resources.PID_MS_Insert_another_device_before_continuing, 0, 0, null);
				}
				else
				{
					// Reduces each path to the label the user picks by removing the first
					// occurrence of UPGRADE_PATH, of the prefix and of ".exe", each only if
					// present. For example, a name ending in JalbevioBST96UpgradeSetup_1.2.exe
					// leaves 1.2 once the directory part is gone. EventHandler later rebuilds the
					// file name from the same prefix and suffix.
					for (int i = 0; i < files.Length; i++)
					{
						int index = files[i].IndexOf(UIAppConstants.UPGRADE_PATH);
						if (index >= 0)
						{
							files[i] = files[i].Remove(index, UIAppConstants.UPGRADE_PATH.Length);
						}
						index = files[i].IndexOf("JalbevioBST96UpgradeSetup_");
						if (index >= 0)
						{
							files[i] = files[i].Remove(index, "JalbevioBST96UpgradeSetup_".Length);
						}

						index = files[i].IndexOf(".exe");
						if (index >= 0)
						{
							files[i] = files[i].Remove(index, ".exe".Length);
						}
					}

					_ls.Invoke(files, Properties.Resources.PID_MT_UPGRADE_INSTRUMENT_FIRMWARE, Properties.Resources.PID_MS_Select_the_upgrade_to_apply);
					_selectingFile = true;
				}
			}
			else
			{
				_pc.InvokeContinue(MessageIconType.WARNING, Properties.Resources.PID_MT_UPGRADE_INSTRUMENT_FIRMWARE, Properties.Resources.PID_MS_No_external_memory_device_or_upgrade_file + "\n" + Properties.Resources.PID_MS_Insert_a_device_containing_the_upgrade, 0, 0, null);
			}
		}

		//---------------------------
		private void ExecUpgrade()
		{
			// On failure the component leaves at once; on success it stays until the next
			// COMP_UPDATE.
			_okToExit = LaunchInstrumentUpgrade(_upgradeFilePath);
			if (!_okToExit)
			{
				_uie.Exit();
			}
		}

		//---------------------------
		protected override void Setup()
		{
			base.Setup();
			_mf.SetPopupMode(0);
			_msgf.Reset();
			_msgf.SetHead(Properties.Resources.PID_MT_UPGRADE_INSTRUMENT_FIRMWARE);
			_msgf.SetBody(Properties.Resources.PID_MS_A_firmware_upgrade_requires_an_external + "\n" + Properties.Resources.PID_MS_Insert_the_device_and_press_CONTINUE_to, MessageFrame.Alignment.CENTER);
			_msgf.ShowFrame();

			// The soft keys are bound again on every Setup, so returning from a prompt or a
			// canceled list restores CONTINUE and CANCEL.
			_mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CONTINUE, SKContinue, true);
			_mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CANCEL, SKExit, true);
		}

		//---------------------------
		private void Entry()
		{
			_mf.EnterPopupWindow();

			// The prompt and list components are looked up on every entry under these IDs. The
			// cast throws if a component of another type is registered there.
			_pc = (PromptComp)_uie.GetComponentById("PromptComp");
			_ls = (UicListSelector)_uie.GetComponentById("ListSelector");

			_selectingFile = false;

			_msgf.ShowFrame();
			Setup();
		}

		//---------------------------
		private void Reentry()
		{
			Setup();
		}
		
		//---------------------------
		public override bool EventHandler(UIEvent uiEvent)
		{
			bool handled = false;

			// Only the default case can return true; the cases handled here leave handled false.
			switch (uiEvent.EventCode)
			{
				//---------------------------------
				case UIEventCode.COMP_ENTER:
					Entry();
					break;

				//---------------------------------
				case UIEventCode.COMP_REENTER:
					// _selectingFile tells a return from the list selector apart from a return
					// from a warning prompt, which only redraws the screen.
					if (_selectingFile)
					{
						if (!_ls.WasCanceled())
						{
							String fileName = "JalbevioBST96UpgradeSetup_" + _ls.LastSelection() + ".exe";
							_upgradeFilePath = Path.Combine(UIAppConstants.UPGRADE_PATH, fileName);
							ExecUpgrade();
						}
						else
						{
							Reentry();
						}
					}
					else
					{
						Reentry();
					}
					break;

				//---------------------------------
				case UIEventCode.COMP_UPDATE:
					// _okToExit is cleared first so the exit sequence runs once even if
					// COMP_UPDATE arrives again.
					if (_okToExit)
					{
						_okToExit = false;
						UicActiveSelector uacTmp = (UicActiveSelector)_uie.GetComponentById("ActiveSelector");
						uacTmp.SetupProgramExit(false, true);
						_uie.ExitToRoot();
					}
					break;

				//---------------------------------
				case UIEventCode.BT_CLOSE:
					SKExit();
					break;
				
				//---------------------------------
				case UIEventCode.COMP_EXIT:
					// Undoes the EnterPopupWindow call made in Entry.
					_mf.ExitPopupWindow();
					break;

				//---------------------------------
				default:
					handled = _mf.EventHandler(uiEvent);
					break;
			}

			return handled;
		}
	}
}
