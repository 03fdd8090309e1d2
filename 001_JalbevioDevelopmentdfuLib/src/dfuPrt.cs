using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
	/// <summary>
	/// Custom error values returned by the component itself.
	/// </summary>
	public class DFUPrtConstants
	{
		/// <summary>
		/// Numeric status codes returned by STDFUPRT.dll, checked against the return values of its
		/// calls.
		/// </summary>
		public const Int32 STDFUPRT_ERROR_OFFSET = 305418240;
		public const Int32 STDFUPRT_NOERROR = 305397760;
		public const Int32 STDFUPRT_UNABLETOLAUNCHDFUTHREAD = 305418241;
		public const Int32 STDFUPRT_DFUALREADYRUNNING = 305418247;
		public const Int32 STDFUPRT_BADPARAMETER = 305418248;
		public const Int32 STDFUPRT_BADFIRMWARESTATEMACHINE = 305418249;
		public const Int32 STDFUPRT_UNEXPECTEDERROR = 305418250;
		public const Int32 STDFUPRT_DFUERROR = 305418251;
		public const Int32 STDFUPRT_RETRYERROR = 305418252;
		public const Int32 STDFUPRT_UNSUPPORTEDFEATURE = 305418253;

		/// <summary>
		/// Bit flags for memory area attributes; they can be combined, for example 0x0003 means
		/// readable and erasable.
		/// </summary>
		public const Int32 BIT_READABLE = 0x0001;
		public const Int32 BIT_ERASABLE = 0x0002;
		public const Int32 BIT_WRITEABLE = 0x0004;
	}

	/// <summary>
	/// STDFU Port wrapper call
	/// </summary>
	public class dfuPrt
	{
		/// <summary>
		/// P/Invoke declarations for STDFUPRT.dll. A mapping must be released with
		/// STDFUPRT_DestroyMapping. An operation is started with LaunchOperation, polled with
		/// GetOperationStatus, and may be stopped with StopOperation using the returned code.
		/// </summary>
		public class NativeMethods
		{
			///////////////////////////////////////////////////////////////////////////////////////
			///
			///  LibSTDFU Routine List
			///
			///////////////////////////////////////////////////////////////////////////////////////


			#region Mapping Routines
			/// <summary>
			/// Creates a DFU mapping from a DFU device. This can take a long time as each DFU area 
			/// has to be opened and all data must be read. If the call fails (return Error...)
			/// then the Mapping remains to 0 and no memory is used. 
			/// If the call succeeds then the caller needs to call STDFUPRT_DestroyMapping to release memory.
			/// </summary>
			/// <param name="szDevLink">A string that contains the path of the device object. You can get this name 
			/// from a system setup function call or GetDeviceInformation call.</param>
			/// <param name="Mapping">A pointer to a variable that receives a handle to a new mapping. If the function 
			/// returns a failing code the value is not changed and no memory is lost.</param>
			/// <param name="pNbAlternates">A pointer to a variable that receives the number of alternates in device. 
			/// Upper level function can iterate on alternates index to read their mapping image and make a global mapping.</param>
			/// <returns></returns>
			[DllImport("STDFUPRT.dll", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUPRT_CreateMappingFromDevice(string szDevLink, ref IntPtr Mapping, ref UInt32 pNbAlternates);

			/// <summary>
			/// Releases a device mapping.
			/// </summary>
			/// <param name="Mapping">A pointer to the Mapping object to release. This parameter can be NULL.</param>
			/// <returns></returns>
			[DllImport("STDFUPRT.dll", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUPRT_DestroyMapping(ref IntPtr Mapping);
			#endregion

			#region DFU Operation thread Control Routines

			/// <summary>
			/// This routine is used for starting a DFU operation in a separated thread.
			/// </summary>
			/// <param name="pContext">Thread context. This buffer must contain a valid pointer to an image handle 
			/// with a valid image. The Context strucutre MUST BE PERSITENT for all the life of the thread, 
			/// as it is NOT copied by the component. Caller must be sure Context is available outside of 
			/// the call, so do not locate it in the stack of the calling thread.</param>
			/// <param name="pOperation">A buffer to the Operation parameter. This buffer is filled by the thread 
			/// internally by the thread when the call succeeds. This parameter must not be NULL.</param>
			/// <returns></returns>
			[DllImport("STDFUPRT.dll", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUPRT_LaunchOperation(ref DFUThreadContext pContext, ref UInt32 pOperation);

			/// <summary>
			/// This routine is used for checking progress and status of a DFU operation that is still 
			/// running or that has terminated.
			/// </summary>
			/// <param name="OperationCode">A valid operation code, as returned by LaunchOperation.</param>
			/// <param name="pContext">A buffer to thread context filled by the routine. This parameter must not be NULL.</param>
			/// <returns></returns>
			[DllImport("STDFUPRT.dll", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUPRT_GetOperationStatus(UInt32 OperationCode, ref DFUThreadContext pContext);


			/// <summary>
			/// This routine sends a stop request to a running DFU thread. This call fails if the thread has 
			/// already terminated.
			/// </summary>
			/// <param name="OperationCode">A valid operation code, as returned by LaunchOperation.</param>
			/// <param name="pLastContext">A buffer to the last context received for this code. This buffer 
			/// can be NULL.</param>
			/// <returns></returns>
			[DllImport("STDFUPRT.dll", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUPRT_StopOperation(UInt32 OperationCode, ref DFUThreadContext pLastContext);
			#endregion
		}
	}

}
