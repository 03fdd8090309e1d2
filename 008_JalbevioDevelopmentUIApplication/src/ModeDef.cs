/*
 * Holds the settings for one operating mode: its description, module name, active flag, access ID,
 * icon file and whether a head is needed. accessCode always starts at 0 and is not a constructor
 * parameter.
 */
using System;

namespace Jalbevio.Development.UIApplication
{
	public class ModeDef
	{
		public String modeDesc;
		public String moduleName;
		public bool isActive;
		public String accessID;
		public String iconFilename;
		public int accessCode;
		public bool headRequired;
        

		public ModeDef(String modeDesc, String moduleName, bool isActive, String accessID, String iconFilename, bool headRequired)
		{
			this.modeDesc = modeDesc;
			this.moduleName = moduleName;
			this.isActive = isActive;
			this.accessID = accessID;
			this.iconFilename = iconFilename;
			this.accessCode = 0;
			this.headRequired = headRequired;
		}
	}
}
