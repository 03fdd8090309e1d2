/*
 * Static checks for native pointers: a handle is valid only if neither zero nor the kernel32
 * invalid value, a buffer only if nonzero.
 */
using System;
using Jalbevio.Development.RAP;
using Jalbevio.Development.E4Remote;

namespace Jalbevio.Development.dfuLib
{
	internal static class PtrUtils
	{
		public static bool HandleValid( IntPtr handle ) 
		{
			// returns true, if openned successfully
			if( handle != IntPtr.Zero && handle != kernel32.INVALID_HANDLE_VALUE ) {
				return true;
			}
			return false;
		}

		public static bool BufferValid( IntPtr buffer ) 
		{
			if( buffer != IntPtr.Zero ) {
				return true;
			}
			return false;
		}
	}
}
