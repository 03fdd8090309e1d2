/*
 * Exposes the "ModelConfiguration" group: values keyed under "pdmCfg." plus step counts keyed
 * "a96.<n>.<name>" for the three groups named 20, 200 and 1000. Each key gets its own private
 * RemoteDataReference, built in the constructor after the base receives the client. Model code,
 * strings, volume fields, totalEU, maximumEU, numSpeeds and all default step values have getters
 * only. mdPUExtraEU through revPUExtraEU and the stpsTL and stpsPreTL steps have both a getter
 * calling ReadValue and a setter calling WriteValue. Each group has four step keys: stpsTL,
 * defStpsTL, stpsPreTL and defStpsPreTL, and only the two non-default ones can be written.
 */
using Jalbevio.Development.RAP;
namespace Jalbevio.Development.E4Remote
{
    public class ModelConfiguration : RemoteDataGroup
    {
        /// <summary>
        /// The reference fields are private, so the properties below alone decide which keys
        /// callers can read or write.
        /// </summary>
        RemoteDataReference<ushort> modelCdRef;
        RemoteDataReference<string> modelStrRef;
        RemoteDataReference<string> volStrRef;
        RemoteDataReference<string> unitStrRef;
        RemoteDataReference<ushort> totalVolumeFXRef;
        RemoteDataReference<byte> fpDecPlacesRef;
        RemoteDataReference<ushort> volumeIncFXRef;
        RemoteDataReference<ushort> volumeMajIncFxRef;
        RemoteDataReference<ushort> volumeMinFXRef;
        RemoteDataReference<ushort> totalEURef;
        RemoteDataReference<ushort> maximumEURef;
        RemoteDataReference<byte> numSpeedsRef;
        RemoteDataReference<ushort> mdPUExtraEURef;
        RemoteDataReference<ushort> mdOvrShtEURef;
        /// <summary>
        /// This is the only signed reference in the group; its property is a short, so negative
        /// values can be read and written.
        /// </summary>
        RemoteDataReference<short> mdAliqOneCorEURef;
        RemoteDataReference<ushort> dltAirEURef;
        RemoteDataReference<ushort> revPUExtraEURef;
        /// <summary>
        /// These hold the stpsTL keys; each has a read-only counterpart in the def fields below.
        /// </summary>
        RemoteDataReference<ushort> tL20StepsRef;
        RemoteDataReference<ushort> tL200StepsRef;
        RemoteDataReference<ushort> tL1000StepsRef;

        /// <summary>
        /// The defStpsTL keys have getters but no setters in this class.
        /// </summary>
        RemoteDataReference<ushort> defTL20StepsRef;
        RemoteDataReference<ushort> defTL200StepsRef;
        RemoteDataReference<ushort> defTL1000StepsRef;

        /// <summary>
        /// The stpsPreTL keys can be written through properties, like the stpsTL ones.
        /// </summary>
        RemoteDataReference<ushort> preTL20StepsRef;
        RemoteDataReference<ushort> preTL200StepsRef;
        RemoteDataReference<ushort> preTL1000StepsRef;

        /// <summary>
        /// The defStpsPreTL keys are read-only here.
        /// </summary>
        RemoteDataReference<ushort> defPreTL20StepsRef;
        RemoteDataReference<ushort> defPreTL200StepsRef;
        RemoteDataReference<ushort> defPreTL1000StepsRef;


        /// <summary>
        /// Adding a key takes three matching pieces: a field, a construction line here, and a
        /// property below.
        /// </summary>
        public ModelConfiguration(RemoteDataClient rdc) : base(rdc, "ModelConfiguration")
        {
            modelCdRef = new RemoteDataReference<ushort>(this, "pdmCfg.modelCd");
            modelStrRef = new RemoteDataReference<string>(this, "pdmCfg.modelStr");
            volStrRef = new RemoteDataReference<string>(this, "pdmCfg.volStr");
            unitStrRef = new RemoteDataReference<string>(this, "pdmCfg.unitStr");
            totalVolumeFXRef = new RemoteDataReference<ushort>(this, "pdmCfg.totalVolumeFX");
            fpDecPlacesRef = new RemoteDataReference<byte>(this, "pdmCfg.fpDecPlaces");
            volumeIncFXRef = new RemoteDataReference<ushort>(this, "pdmCfg.volumeIncFX");
            // The reference is identified by the key string "pdmCfg.volMajIncFX", not by the field
            // name, which differs from it.
            volumeMajIncFxRef = new RemoteDataReference<ushort>(this, "pdmCfg.volMajIncFX");
            volumeMinFXRef = new RemoteDataReference<ushort>(this, "pdmCfg.volumeMinFX");
            totalEURef = new RemoteDataReference<ushort>(this, "pdmCfg.totalEU");
            maximumEURef = new RemoteDataReference<ushort>(this, "pdmCfg.maximumEU");
            numSpeedsRef = new RemoteDataReference<byte>(this, "pdmCfg.numSpeeds");
            mdPUExtraEURef = new RemoteDataReference<ushort>(this, "pdmCfg.mdPUExtraEU");
            mdOvrShtEURef = new RemoteDataReference<ushort>(this, "pdmCfg.mdOvrShtEU");
            mdAliqOneCorEURef = new RemoteDataReference<short>(this, "pdmCfg.mdAliqOneCorEU");
            dltAirEURef = new RemoteDataReference<ushort>(this, "pdmCfg.dltAirEU");
            revPUExtraEURef = new RemoteDataReference<ushort>(this, "pdmCfg.revPUExtraEU");
            tL20StepsRef = new RemoteDataReference<ushort>(this, "a96.20.stpsTL");
            tL200StepsRef = new RemoteDataReference<ushort>(this, "a96.200.stpsTL");
            tL1000StepsRef = new RemoteDataReference<ushort>(this, "a96.1000.stpsTL");

            defTL20StepsRef = new RemoteDataReference<ushort>(this, "a96.20.defStpsTL");
            defTL200StepsRef = new RemoteDataReference<ushort>(this, "a96.200.defStpsTL");
            defTL1000StepsRef = new RemoteDataReference<ushort>(this, "a96.1000.defStpsTL");

            preTL20StepsRef = new RemoteDataReference<ushort>(this, "a96.20.stpsPreTL");
            preTL200StepsRef = new RemoteDataReference<ushort>(this, "a96.200.stpsPreTL");
            preTL1000StepsRef = new RemoteDataReference<ushort>(this, "a96.1000.stpsPreTL");

            defPreTL20StepsRef = new RemoteDataReference<ushort>(this, "a96.20.defStpsPreTL");
            defPreTL200StepsRef = new RemoteDataReference<ushort>(this, "a96.200.defStpsPreTL");
            defPreTL1000StepsRef = new RemoteDataReference<ushort>(this, "a96.1000.defStpsPreTL");
        }

        /// <summary>
        /// These identity values are read-only, and each get calls ReadValue again.
        /// </summary>
        public ushort modelCd { get { return modelCdRef.ReadValue(); } }
        public string modelStr { get { return modelStrRef.ReadValue(); } }
        public string volStr { get { return volStrRef.ReadValue(); } }
        public string unitStr { get { return unitStrRef.ReadValue(); } }

        public ushort totalVolumeFX { get { return totalVolumeFXRef.ReadValue(); } }
        /// <summary>
        /// The reference holds a byte but the property returns int; implicit widening keeps values
        /// from 0 to 255 unchanged, so a stored 3 reads as the int 3.
        /// </summary>
        public int fpDecPlaces { get { return fpDecPlacesRef.ReadValue(); } }
        public ushort volumeIncFx { get { return volumeIncFXRef.ReadValue(); } }
        public ushort volumeMinFX { get { return volumeMinFXRef.ReadValue(); } }
        public ushort volumeMajIncFx { get { return volumeMajIncFxRef.ReadValue(); } }

        /// <summary>
        /// These limits have getters only, and numSpeeds, as a byte, ranges from 0 to 255.
        /// </summary>
        public ushort totalEU { get { return totalEURef.ReadValue(); } }
        public ushort maximumEU { get { return maximumEURef.ReadValue(); } }
        public byte numSpeeds { get { return numSpeedsRef.ReadValue(); } }
        /// <summary>
        /// From this property on, the EU values have setters; each set passes the given value to
        /// WriteValue with no range check in this class.
        /// </summary>
        public ushort mdPUExtraEU 
        {
            get { return mdPUExtraEURef.ReadValue(); }
            set { mdPUExtraEURef.WriteValue(value); } 
        }
        public ushort mdOvrShtEU 
        {
            get { return mdOvrShtEURef.ReadValue(); }
            set { mdOvrShtEURef.WriteValue(value); }
        }
        public short mdAliqOneCorEU 
        {
            get { return mdAliqOneCorEURef.ReadValue(); }
            set { mdAliqOneCorEURef.WriteValue(value); } 
        }
        public ushort dltAirEU 
        {
            get { return dltAirEURef.ReadValue(); }
            set { dltAirEURef.WriteValue(value); } 
        }
        public ushort revPUExtraEU 
        {
            get { return revPUExtraEURef.ReadValue(); }
            set { revPUExtraEURef.WriteValue(value); } 
        }
        /// <summary>
        /// The steps for groups 20, 200 and 1000 are read and written independently, and writing
        /// one does not touch its defStpsTL counterpart.
        /// </summary>
        public ushort tL20Steps 
        {
            get { return tL20StepsRef.ReadValue(); }
            set { tL20StepsRef.WriteValue(value); }
        }
        public ushort tL200Steps  
        {
            get { return tL200StepsRef.ReadValue(); }
            set { tL200StepsRef.WriteValue(value); }
        }
        public ushort tL1000Steps 
        {
            get { return tL1000StepsRef.ReadValue();  }
            set { tL1000StepsRef.WriteValue(value); }
        }
        /// <summary>
        /// Each of these returns the defStpsTL value for its group, and none has a setter.
        /// </summary>
        public ushort defTL20Steps { get { return defTL20StepsRef.ReadValue();  } }
        public ushort defTL200Steps { get { return defTL200StepsRef.ReadValue();  } }
        public ushort defTL1000Steps { get { return defTL1000StepsRef.ReadValue();  } }

        /// <summary>
        /// The writable stpsPreTL steps, one per group, follow the same get and set pattern as the
        /// stpsTL ones.
        /// </summary>
        public ushort preTL20Steps 
        {
            get { return preTL20StepsRef.ReadValue(); }
            set { preTL20StepsRef.WriteValue(value);}
        }
        public ushort preTL200Steps 
        {
            get { return preTL200StepsRef.ReadValue(); }
            set { preTL200StepsRef.WriteValue(value);}
        }
        public ushort preTL1000Steps 
        {
            get { return preTL1000StepsRef.ReadValue();}
            set { preTL1000StepsRef.WriteValue(value);}
        }

        /// <summary>
        /// The read-only defStpsPreTL counterparts, one per group, end the list of step properties.
        /// </summary>
        public ushort defPreTL20Steps { get { return defPreTL20StepsRef.ReadValue();  } }
        public ushort defPreTL200Steps { get { return defPreTL200StepsRef.ReadValue();  } }
        public ushort defPreTL1000Steps { get { return defPreTL1000StepsRef.ReadValue(); } }
    }
}
