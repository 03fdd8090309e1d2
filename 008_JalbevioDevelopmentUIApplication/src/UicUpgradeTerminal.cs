/*
 * Runs the terminal software upgrade with the same screen flow as the instrument upgrade, but for
 * JalbevioPipetteTerminalSetup files and with more work before launch. After the user picks a file
 * from the list selector, ExecUpgrade zips the current application directory as a backup. It then
 * copies PTInstaller.exe with its config and log4net assembly to the temp folder and starts the
 * installer from there with the chosen file. Entry resets the state flags, and COMP_REENTER clears
 * _selectingFile so only the first return after opening the list is read as a selection. When the
 * installer starts, _okToExit makes the next COMP_UPDATE set up program exit and go back to the
 * root component; otherwise the component exits.
 */
using log4net;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
	public class UicUpgradeTerminal : UIComponent 
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(UicUpgradeTerminal));

		/// <summary>
		/// The UI component ID.
		/// </summary>
		public const string ModuleID = "UpgradeTerminal";

		MainFrame _mf;
		TerminalSettings _ts;
		PipetteDataProxy _pdp;
		MessageFrame _msgf;
		PromptComp _pc;
		UicListSelector _ls;

		private String _upgradeFilePath;
		/// <summary>
		/// Set when the device holds no matching files; Entry clears it.
		/// </summary>
		private bool _noUpgradesFound;
		private bool _selectingFile;
		private int _installWaitCount;
		private bool _okToExit;
		/// <summary>
		/// The process returned by Process.Start for the temp copy of the installer.
		/// </summary>
		private Process _installerProc;
		
		//---------------------------
		public UicUpgradeTerminal() : base(ModuleID)
		{
			_mf = MainFrame.Instance;
			_msgf = MessageFrame.Instance;
			_pdp = PipetteDataProxy.Instance;
			_ts = TerminalSettings.Instance;
		}

		//---------------------------
		private void SKExit()
		{
			_uie.Exit();
		}

		//---------------------------
		private void SKContinue()
		{
			// A missing upgrade directory or no matching files shows a warning prompt and opens no
			// list.
			if (Directory.Exists(UIAppConstants.UPGRADE_PATH))
			{
				String[] files = Directory.GetFiles(UIAppConstants.UPGRADE_PATH, "JalbevioPipetteTerminalSetup*.exe");
				if (files.Length == 0)
				{
					_pc.InvokeContinue(MessageIconType.WARNING, Properties.Resources.PID_MT_TERMINAL_SOFTWARE_UPGRADE, Properties.Resources.PID_MS_Device_does_not_contain_any_upgrade_files + "\n" + Properties.Resources.PID_MS_Insert_another_device_before_continuing, 0, 0, null);
					_noUpgradesFound = true;
				}
				else
				{
					// Each path is cut down to its label by removing the first UPGRADE_PATH,
					// prefix and ".exe" occurrence, each only if present. For example, a name
					// ending in JalbevioPipetteTerminalSetup_3.0.exe leaves 3.0 once the directory
					// part is gone. EventHandler rebuilds the full name from that label.
					for (int i = 0; i < files.Length; i++)
					{
						int index = files[i].IndexOf(UIAppConstants.UPGRADE_PATH);
						if (index >= 0)
						{
							files[i] = files[i].Remove(index, UIAppConstants.UPGRADE_PATH.Length);
						}
						index = files[i].IndexOf("JalbevioPipetteTerminalSetup_");
						if (index >= 0)
						{
							files[i] = files[i].Remove(index, "JalbevioPipetteTerminalSetup_".Length);
						}

						index = files[i].IndexOf(".exe");
						if (index >= 0)
						{
							files[i] = files[i].Remove(index, ".exe".Length);
						}
					}

					_ls.Invoke(files, Properties.Resources.PID_MT_TERMINAL_SOFTWARE_UPGRADE, Properties.Resources.PID_MS_Select_the_upgrade_to_apply);
					_selectingFile = true;
				}
			}
			else
			{
				_pc.InvokeContinue(MessageIconType.WARNING, Properties.Resources.PID_MT_TERMINAL_SOFTWARE_UPGRADE, Properties.Resources.PID_MS_No_external_memory_device_or_upgrade_file + "\n" + Properties.Resources.PID_MS_Insert_a_device_containing_the_upgrade, 0, 0, null);
			}
		}

		//---------------------------
		private void CopyFile(string fromPath, string toPath, string fileName)
		{
			string fromFile = Path.Combine(fromPath, fileName);
			string toFile = Path.Combine(toPath, fileName);
			// Overwrites any file already at the target, so a copy left in the temp folder by an
			// earlier upgrade is replaced.
			File.Copy(fromFile, toFile, true);
		}

		//---------------------------
		private void ExecUpgrade()
		{
			_installWaitCount = 0;
			try
			{
				log.Warn("Terminal Software Upgrade Started: Upgrade file: " + _upgradeFilePath);

				// Try to back up current applications directory.
				try
				{
					// The backup is best effort: any failure here is logged and the upgrade
					// carries on.
					string savePath = _ts.GetApplicationUpgradeSavePath();
					string savedAppPath = Path.Combine(savePath, "UpgradeSave.zip");
					Directory.CreateDirectory(savePath);

					// Delete .zip if it already exists.
					if (File.Exists(savedAppPath))
					{
						File.Delete(savedAppPath);
					}

					// ZipFile.CreateFromDirectory throws if the archive already exists, which is
					// why any old archive is deleted first.
					ZipFile.CreateFromDirectory(_ts.GetApplicationFilePath(), savedAppPath);
				}
				catch (Exception e)
				{
					log.Error("Terminal upgrade backup failed: " + e.ToString());
				}

				// A missing upgrade file, a missing installer or any exception all leave _okToExit
				// unset by this method, so the component exits at the end.
				if (System.IO.File.Exists(_upgradeFilePath))
				{
					_msgf.Reset();
					
					string installerPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "PTInstaller.exe");
					// The installer, its config file and its log4net assembly are copied here and
					// run from this copy rather than from StartupPath.
					string tempPath = Path.GetTempPath();
					Directory.CreateDirectory(tempPath);
					string tmpInstallerPath = Path.Combine(tempPath, "PTInstaller.exe");
					string ptPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "PipetteTerminal.exe");

					if (File.Exists(installerPath))
					{
						CopyFile(System.Windows.Forms.Application.StartupPath, tempPath, "PTInstaller.exe");
						CopyFile(System.Windows.Forms.Application.StartupPath, tempPath, "PTInstaller.exe.config");
						CopyFile(System.Windows.Forms.Application.StartupPath, tempPath, "Log4net.dll");

						// Same four-argument layout as the instrument upgrade, with a two-line
						// caption split by the embedded newline.
						string arguments = "\"Installing Pipette Terminal Upgrade\nPlease Wait ...\" \"" + _upgradeFilePath + "\" \"/VERYSILENT /SUPPRESSMSGBOXES\" \"" + ptPath + "\"";
						_installerProc = Process.Start(tmpInstallerPath, arguments);
						log.Warn("Terminal Software Upgrade: Installer program successfully launched");

						// Reached only after Process.Start returned without throwing.
						_okToExit = true;
					}
					else
					{
						log.Error("Terminal Upgrade Failed - Installer: " + installerPath + " not found");
					}
				}
				else
				{
					log.Error("Terminal Upgrade Failed - Upgrade file: " + _upgradeFilePath + " not found");
				}

			}
			catch (Exception e)
			{
				log.Error("Terminal Upgrade Exception: " + e.ToString());
			}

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
			_msgf.SetHead(Properties.Resources.PID_MT_TERMINAL_SOFTWARE_UPGRADE);
			_msgf.SetBody(Properties.Resources.PID_MS_A_software_upgrade_requires_an_external + "\n" + Properties.Resources.PID_MS_Insert_the_device_and_press_CONTINUE_to, MessageFrame.Alignment.CENTER);
			_msgf.ShowFrame();
			
			_mf.SetSoftKey(SoftKey.LEFT, Properties.Resources.PID_SK_CONTINUE, SKContinue, true);
			_mf.SetSoftKey(SoftKey.RIGHT, Properties.Resources.PID_SK_CANCEL, SKExit, true);
		}

		//---------------------------
		private void Entry()
		{
			_mf.EnterPopupWindow();
			
			_pc = (PromptComp)_uie.GetComponentById("PromptComp");
			_ls = (UicListSelector)_uie.GetComponentById("ListSelector");

			_okToExit = false;
			_noUpgradesFound = false;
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

			switch (uiEvent.EventCode)
			{
				//---------------------------------
				case UIEventCode.COMP_ENTER:
					Entry();
					break;

				//---------------------------------
				case UIEventCode.COMP_REENTER:
					if (_selectingFile)
					{
						// Cleared before the selection is read, so any later return, such as from
						// a warning prompt, redraws the screen instead of reading the list again.
						_selectingFile = false;
						if (!_ls.WasCanceled())
						{
							String fileName = "JalbevioPipetteTerminalSetup_" + _ls.LastSelection() + ".exe";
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
					// Cleared first so the exit sequence runs once per successful launch.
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
					_mf.ExitPopupWindow();
					break;

				//---------------------------------
				default:
					// Cases handled above leave handled false; only this path reports MainFrame's
					// result.
					handled = _mf.EventHandler(uiEvent);
					break;
			}

			return handled;
		}
	}
}
