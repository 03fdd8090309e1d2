/*
 * Builds fixed-point volume editors from the pipette model configuration held by
 * PipetteDataProxy.Instance: its minimum, total volume, decimal places and small and large steps.
 * The same configuration also supplies the maximum volume.
 */
using Jalbevio.Development.E4Remote;
using Jalbevio.Development.RAP;
using Jalbevio.Development.UIEngine;
namespace Jalbevio.Development.UIApplication
{
   public class EditHelper
   {
      public static EditDefFixedPtText GetModelVolumeEditDef(IObjectServer server)
      {
         ModelConfiguration modConfig = PipetteDataProxy.Instance.ModelConfiguration;
         // The model's total volume becomes the editor maximum.
         EditDefFixedPtText edf = new EditDefFixedPtText(modConfig.volumeMinFX,
            modConfig.totalVolumeFX, modConfig.fpDecPlaces, modConfig.volumeIncFx, modConfig.volumeMajIncFx, server);
         return edf;
      }
      public static EditDefFixedPtText GetModelVolumeEditDef()
      {
         return GetModelVolumeEditDef(null);
      }
      public static ushort GetModelMaxVolume()
      {
         ModelConfiguration modConfig = PipetteDataProxy.Instance.ModelConfiguration;
         return modConfig.totalVolumeFX;
      }
   }
}
