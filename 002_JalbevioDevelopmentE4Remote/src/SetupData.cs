/*
 * Holds user settings as properties over references under the "usr." prefix, registered in the
 * "SetupData" group. It also defines int constants named for languages, level limits, and date and
 * time display formats.
 */
using System;
using Jalbevio.Development.RAP;

namespace Jalbevio.Development.E4Remote
{
    public class SetupData : RemoteDataGroup
    {
        public const int LANG_ENGLISH = 0;
        public const int LANG_GERMAN = 1;
        public const int LANG_SPANISH = 2;
        public const int LANG_FRENCH = 3;
        public const int LANG_CHINESE = 4;
        public const int LANG_JAPANESE = 5;
        /// <summary>
        /// Sits outside the run of 0 to 5 above and has the value 99.
        /// </summary>
        public const int LANG_DISPID = 99;

        /// <summary>
        /// Nothing in this class clamps values to these limits, since the properties pass values
        /// straight to WriteValue.
        /// </summary>
        public const int MAX_SOUND_LEVEL = 10;
        public const int MAX_BRIGHTNESS_LEVEL = 10;

        public const int DATE_FMT_MDY = 0;
        public const int DATE_FMT_DMY = 1;
        public const int DATE_FMT_YMD = 2;

        public const int TIME_DISP_12HR = 0;
        public const int TIME_DISP_24HR = 1;
        public const int TIME_DISP_NONE = 2;

        #region Remote Data Properties
        /// <summary>
        /// The constants are int while the properties are byte or short, so assigning one needs a
        /// cast such as (byte)SetupData.LANG_FRENCH.
        /// </summary>
        public byte usLangCode { get { return usLangCodeRef.ReadValue(); } set { usLangCodeRef.WriteValue(value); } }
        /// <summary>
        /// Signed short, unlike the byte settings beside it.
        /// </summary>
        public short usBrightness { get { return usBrightnessRef.ReadValue(); } set { usBrightnessRef.WriteValue(value); } }
        public byte usSoundLevel { get { return usSoundLevelRef.ReadValue(); } set { usSoundLevelRef.WriteValue(value); } }
        /// <summary>
        /// Write-only, since it has no getter, although usTimeDispFormatRef.ReadValue can still be
        /// called directly.
        /// </summary>
        public byte usTimeDispFormat { set { usTimeDispFormatRef.WriteValue(value); } }
        public byte usDateFormat { get { return usDateFormatRef.ReadValue(); } set { usDateFormatRef.WriteValue(value); } }
        #endregion

        #region Remote Data Object References
        public RemoteDataReference<byte> usSoundLevelRef;
        public RemoteDataReference<short> usBrightnessRef;
        public RemoteDataReference<byte> usDateFormatRef;
        public RemoteDataReference<byte> usTimeDispFormatRef;
        public RemoteDataReference<byte> usLangCodeRef;
        #endregion

        /// <summary>
        /// Passes the group name "SetupData" to the base before the five references are created.
        /// </summary>
        public SetupData(RemoteDataClient rdc)
            : base(rdc, "SetupData")
        {
            usSoundLevelRef = new RemoteDataReference<byte>(this, "usr.sndLvl");
            usBrightnessRef = new RemoteDataReference<short>(this, "usr.usBrghtns");
            usDateFormatRef = new RemoteDataReference<byte>(this, "usr.dateFmt");
            usTimeDispFormatRef = new RemoteDataReference<byte>(this, "usr.timDspFmt");
            usLangCodeRef = new RemoteDataReference<byte>(this, "usr.langCode");
        }
    }
}
