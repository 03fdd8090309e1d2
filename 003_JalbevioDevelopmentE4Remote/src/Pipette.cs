/*
 * Maps numeric pipette model codes to part-number strings and maximum volumes, and lists the
 * numeric mode codes. ModelId and modelVolumes are parallel arrays, so the entry at the same index
 * in each describes one model. NUMBER_OF_MODELS is taken from ModelId's length and bounds both
 * lookups. Callers pass 1-based model codes, which the lookups shift down by one. Out-of-range
 * codes throw in GetMaxVolume but give a placeholder string in GetModelString.
 */
using System;
namespace Jalbevio.Development.E4Remote
{
    /// <summary>
    /// This class stores static information about pipettes and their capabilities.
    /// </summary>
    public static class Pipette
    {
        // Pipette Part Numbers
        public static string[] ModelId = { "E4-10XLS", "E4-20XLS", "E4-100XLS", "E4-200XLS", "E4-300XLS",  // 0-4
                                            "E4-1000XLS", "E4-2000XLS", "E4-5000XLS", "E4-10MLXLS","E4-20MLXLS",  // 5-9
                                            "SE4-10XLS", "SE4-20XLS", "SE4-100XLS", "SE4-200XLS", "SE4-300XLS", // 10-14
                                            "SE4-1000XLS", "SE4-2000XLS", "SE4-5000XLS", "SE4-10MLXLS", // 15-18
                                            "E8-10XLS", "E8-20XLS", "E8-50XLS", "E8-200XLS", "E8-300XLS", "E8-1200XLS", // 19-24
                                            "E12-10XLS", "E12-20XLS", "E12-50XLS", "E12-200XLS", "E12-300XLS", "E12-1200XLS", // 25-30 
                                            "EA6-300XLS", "EA6-1200XLS", "EA8-50XLS", "EA8-300XLS", "EA8-1200XLS", // 31-35
                                            "E8-10XLS+", "E8-20XLS+", "E8-50XLS+", "E8-200XLS+", "E8-300XLS+", "E8-1200XLS+", // 36-41
                                            "E12-10XLS+", "E12-20XLS+", "E12-50XLS+", "E12-200XLS+", "E12-300XLS+", "E12-1200XLS+", // 42-47
                                            "E4-10XLS+", "E4-20XLS+", "E4-100XLS+", "E4-200XLS+", "E4-300XLS+", "E4-1000XLS+", "E4-2000XLS+",  // 48-54
                                            "SE4-10XLS+", "SE4-20XLS+", "SE4-100XLS+", "SE4-200XLS+", "SE4-300XLS+", "SE4-1000XLS+", "SE4-2000XLS+", // 55-61
                                            "A96-20", "A96-200", "A96-1000", "A96-NOHEAD"  // 62-65
        };

        /// <summary>
        /// CM_PROTOCOLS, CM_LABTIMER, CM_WIRELESS and CM_NONE all share the value 255, so a raw 255
        /// matches every one of them in a comparison or cast.
        /// </summary>
        public enum PipetteModes {
            CM_BASIC = 0, CM_ADVANCED = 1, CM_MULTI = 2, CM_MANUAL = 3, CM_REVERSE = 4,
            CM_DILUTE = 5, CM_TITRATE = 6, CM_SETUP = 7, CM_GLP = 8, CM_REMOTE = 9,
            CM_SHUTDOWN = 10, CM_USBDRIVE = 11, CM_ADMIN = 12, CM_FUNCTIP = 13,
            CM_CAROUSEL = 254, CM_ARCHIVE = 253, CM_PROTOCOLS = 255, CM_LABTIMER = 255,
            CM_WIRELESS = 255, CM_NONE = 255
        }
        // Number of pipette models
        public static int NUMBER_OF_MODELS { get { return ( ModelId.GetLength(0)); } }
      
        // Array storing maximum volume per model
        public static double[] modelVolumes = { 10.0, 20.0, 100.0, 200.0, 300.0, // 0-4
                                                1000.0, 2000.0, 5000.0, 10000.0, 20000.0, // 5-9 
                                                10.0, 20.0, 100.0, 200.0, 300.0, // 10-14
                                                1000.0, 2000.0, 5000.0, 10000.0, // 15-18
                                                10.0, 20.0, 50.0, 200.0, 300.0, 1200.0, // 19-24
                                                10.0, 20.0, 50.0, 200.0, 300.0, 1200.0, // 25-30
                                                300.0, 1200.0, // 31-32
                                                50.0, 300.0, 1200.0,// 33-35
                                                10.0, 20.0, 50.0, 200.0, 300.0, 1200.0, // 36-41
                                                10.0, 20.0, 50.0, 200.0, 300.0, 1200.0, // 42-47
                                                10.0, 20.0, 100.0, 200.0, 300.0, 1000.0, 2000.0,  // 48-54
                                                10.0, 20.0, 100.0, 200.0, 300.0, 1000.0, 2000.0, // 55-61
                                                20.0, 200.0, 1000.0, 200.0 // 62-65  A96 models, same for adv and standard
        };
       
        /// <summary>
        /// Get the max volume for a pipette model.
        /// </summary>
        /// <param name="modelCode">Pipette model code index number, as interpreted by the pipette</param>
        /// <returns>Maximum volume of the model</returns>
        public static double GetMaxVolume(int modelCode)
        {
            // If modelCode not in range, throw exception
            if ((modelCode < 1) || (modelCode > NUMBER_OF_MODELS))
            {
               // Only codes from 1 to NUMBER_OF_MODELS get past the check above; 0 or any negative
               // code lands here as a plain Exception carrying the bad code.
               throw new Exception("GetMaxVolumeEU: invalid model code: " + modelCode.ToString());
           }
           // Return the model volume code index - 1, as file code starts at 1
           return modelVolumes[modelCode - 1];
        }

        /// <summary>
        /// Returns the part-number string for a 1-based model code, using the same index shift as
        /// GetMaxVolume so the name and the volume always describe the same model.
        /// </summary>
        public static string GetModelString(int modelCode)
        {
            // The range check is the same as in GetMaxVolume, so ModelId[modelCode - 1] below can
            // never go out of bounds.
            if ((modelCode < 1) || (modelCode > Pipette.NUMBER_OF_MODELS))
            {
                // Unlike GetMaxVolume, a bad code does not throw here, so callers can display the
                // result directly.
                return "UNKNOWN";
            }
            // Example: code 1 gives index 0, "E4-10XLS" (10.0 in modelVolumes). The highest valid
            // code, equal to NUMBER_OF_MODELS, gives the last entry, "A96-NOHEAD".
            return Pipette.ModelId[modelCode - 1];
        }

    }


}
