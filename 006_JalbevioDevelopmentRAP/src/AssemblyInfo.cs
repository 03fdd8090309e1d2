using System.Runtime.CompilerServices;

// The terminal counts DFU devices through DeviceManagement's SetupDi look-up.
[assembly: InternalsVisibleTo("PipetteTerminal")]
