using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Jalbevio.Development.dfuLib
{
	/// <summary>
	/// P/Invoke declarations for STDFUFiles.DLL, which reads and writes DFU files and their images.
	/// Every call returns a UInt32 status code instead of throwing.
	/// </summary>
	public class dfuFiles
	{
		/// <summary>
		/// Image and file handles returned here are native memory. Each image must be destroyed
		/// with STDFUFILES_DestroyImage, and each file closed with STDFUFILES_CloseDFUFile. The GC
		/// never frees them.
		/// </summary>
		public class NativeMethods
		{
			///////////////////////////////////////////////////////////////////////////////////////
			///
			///  LibSTDFUFiles Internal Routine List
			///
			///////////////////////////////////////////////////////////////////////////////////////

			#region DFU file Routines

			/// <summary>
			/// Opens an existing DFU file and returns a handle.
			/// </summary>
			/// <param name="pPathFile">The filename and path to the DFU file. This must be null-terminated. This parameter must not be NULL.</param>
			/// <param name="phFile">A buffer to pointer to the new file handle. The function uses this handle to read the file. This parameter must not be NULL.</param>
			/// <param name="pVid">A buffer to the vendor id. This parameter must not be NULL.</param>
			/// <param name="pPid">A buffer to the product id. This parameter must not be NULL.</param>
			/// <param name="pBcd">A buffer to the product version number. This parameter must not be NULL.</param>
			/// <param name="pNbImages">A buffer to the value of the images number. This parameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_OpenExistingDFUFile(string pPathFile, ref IntPtr phFile, ref UInt16 pVid, ref UInt16 pPid, ref UInt16 pBcd, ref byte pNbImages);

			/// <summary>
			/// Creates a new DFU file and returns a handle.
			/// </summary>
			/// <param name="pPathFile">The filename and path to the 'DFU' file. This must be null-terminated. This parameter must not be NULL.</param>
			/// <param name="phFile">A buffer to pointer to the new file handle. The function uses this handle to write the file. This parameter must not be NULL.</param>
			/// <param name="Vid">The vendor number to use in the new DFU file. This paramter must not be 0.</param>
			/// <param name="Pid">The product number to use in the new DFU file. This paramter must not be 0.</param>
			/// <param name="Bcd">The version number to use in the new DFU file. This paramter must not be 0.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_CreateNewDFUFile(string pPathFile, ref IntPtr phFile, UInt16 Vid, UInt16 Pid, UInt16 Bcd);

			/// <summary>
			/// Closes the DFU file.
			/// </summary>
			/// <param name="hFile">A file handle to a valid and openned DFU file. This parameter cannot be zero.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_CloseDFUFile(IntPtr hFile);

			/// <summary>
			/// Appends an image to an opened and valid DFU file.
			/// </summary>
			/// <param name="hFile">A file handle to a valid and openned DFU file. This parameter cannot be zero.</param>
			/// <param name="Image">A handle to an image to store in the DFU file. The handle is either invalidated
			///	or used depending of return value. This parameter cannot be zero.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_AppendImageToDFUFile(IntPtr hFile, IntPtr Image);


			/// <summary>
			/// Reads and returns an image from an opened and valid DFU file.
			/// </summary>
			/// <param name="hFile">A file handle to a valid and openned DFU file. This parameter cannot be zero.</param>
			/// <param name="Rank">The number of the image in the DFU file (0, 1, ...). If the number is greater than the number of available images, the function returns an error.</param>
			/// <param name="pImage">A buffer to pointer to a new image handle. The function returns this handle which can be used to access the image. The application must destroy this handle to prevent main memory leaks. This parameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_ReadImageFromDFUFile(IntPtr hFile, Int32 Rank, ref IntPtr pImage);

			#endregion

			#region Image creation and destruction routines

			/// <summary>
			/// Creates an image from a binary file. 
			/// </summary>
			/// <param name="pPathFile">The filename and path to the file. This must be null-terminated. 
			/// This parameter must not be NULL.</param>
			/// <param name="pImage">A buffer to pointer to a new image handle. The function returns this 
			/// handle which can be used to access the image. The application must destroy this handle 
			/// to prevent main memory leaks. This parameter must not be NULL.</param>
			/// <param name="nAlternate">The alternate setting to use with this image.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_ImageFromFile(IntPtr pPathFile, ref IntPtr pImage, byte nAlternate);

			/// <summary>
			/// Writes an image to a file.
			/// </summary>
			/// <param name="pPathFile">The filename and path to the file. This must be null-terminated. 
			/// This parameter must not be NULL.</param>
			/// <param name="Image">Handle to an existing image. This parameter cannot be 0.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_ImageToFile(IntPtr pPathFile, IntPtr Image);

			/// <summary>
			/// Creates an empty image intended to be filled by application.
			/// </summary>
			/// <param name="pHandle">A buffer to pointer to a new image handle. The function returns this 
			/// handle which can be used to access the image. The application must destroy this handle to 
			/// prevent main memory leaks. This parameter must not be NULL.</param>
			/// <param name="nAlternate">The alternate setting to use with this image.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_CreateImage(ref IntPtr pHandle, byte nAlternate);

			/// <summary>
			/// Creates an image from a DFU mapping. Mapping is generated by reading device with STDFUPRT. 
			/// </summary>
			/// <param name="pHandle">A buffer to pointer to a new image handle. The function returns this 
			/// handle which can be used to access the image. The application must destroy this handle to 
			/// prevent main memory leaks. This parameter must not be NULL.</param>
			/// <param name="pMapping">A pointer to a valid DFU Mapping. The DFU mapping is the image of 
			/// physical device after it has been accessed by the DFU PRT library. This parameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_CreateImageFromMapping(ref IntPtr pHandle, IntPtr pMapping);

			/// <summary>
			/// Duplicates an image.
			/// </summary>
			/// <param name="hSource">Handle to the source image. This parameter cannot be zero.</param>
			/// <param name="pDest">A buffer to pointer to a new image handle. The function returns this 
			/// handle which can be used to access the image. The application must destroy this handle 
			/// to prevent main memory leaks. This parameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_DuplicateImage(IntPtr hSource, ref IntPtr pDest);

			/// <summary>
			/// Filters an image according to a device image mapping and a type of operation (like upgrade). Filtering is based on element attributes.
			/// </summary>
			/// <param name="Handle">pointer to image to filter</param>
			/// <param name="pMapping">device image mapping to compare</param>
			/// <param name="Operation">type of operation (DFU_UPGRADE, DFU_VERIFY or other)</param>
			/// <param name="bTruncateLeadFFForUpgrade">true when lead 0xFF (if more than 3) are to be removed for an 
			/// upgrade (Bootloader upgrades)</param>
			/// <returns></returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_FilterImageForOperation(IntPtr Handle, IntPtr pMapping, UInt32 Operation, [MarshalAs(UnmanagedType.Bool)] Boolean bTruncateLeadFFForUpgrade);

			/// <summary>
			/// 	Destroys an image element.
			/// </summary>
			/// <param name="Handle">A buffer to the old image handle. The function will destroy this 
			/// handle and create a new one. This parameter must not be NULL.</param>
			/// <param name="dwRank">The target element to destroy.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_DestroyImageElement(IntPtr Handle, UInt32 dwRank);

			/// <summary>
			/// Destroys an existing image.
			/// </summary>
			/// <param name="pHandle">A pointer to the image handle. The image handle will be modified 
			/// to reflect the destroyed state. This parameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_DestroyImage(ref IntPtr pHandle);
			#endregion

			#region Image Get and Set methods

			/// <summary>
			/// Returns the image alternate setting.
			/// </summary>
			/// <param name="Handle">An image handle. This parameter cannot be 0.</param>
			/// <param name="pAlternate">A buffer to the returned alternate setting. This parameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_GetImageAlternate(IntPtr Handle, ref byte pAlternate);

			/// <summary>
			/// Returns the number of element in the image.
			/// </summary>
			/// <param name="Handle">An image handle. This parameter cannot be 0.</param>
			/// <param name="pNbElements">A buffer to the returned number of elements. This parameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_GetImageNbElement(IntPtr Handle, ref UInt32 pNbElements);

			/// <summary>
			/// Returns the image name.
			/// </summary>
			/// <param name="Handle">An image handle. This parameter cannot be 0.</param>
			/// <param name="Name">A buffer to the returned null-terminated image string. Thisparameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_GetImageName(IntPtr Handle, StringBuilder Name);

			/// <summary>
			/// Sets the image string name.
			/// </summary>
			/// <param name="Handle">An image handle. This parameter cannot be 0.</param>
			/// <param name="Name">A new name string. Must be null terminated and contain 255 characters maximum. 
			/// This parameter must not be NULL.</param>
			/// <returns>STDFU_SUCCESS, Error code</returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_SetImageName(IntPtr Handle, String Name);

			/// <summary>
			/// Inserts or overwrites a element in the image. This routine duplicates the content of the source buffer in the image. Therefore, the buffer can be released soon after the fonction exits.
			/// </summary>
			/// <param name="Handle">pointer to a valid image</param>
			/// <param name="dwRank">element number to overwrite or to insert. If the number is greater than the number of elements, the element is added to the end of the list.</param>
			/// <param name="bInsert">
			/// TRUE: element is inserted at the position requested. Other elements' rank are shifted to the back.
			/// FALSE: element is overwritten and no shift occurs.
			/// </param>
			/// <param name="Element">Element description</param>
			/// <returns></returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_SetImageElement(IntPtr Handle, UInt32 dwRank, [MarshalAs(UnmanagedType.Bool)] Boolean bInsert, DFUIMAGEELEMENT Element);

			/// <summary>
			/// Returns a description of an element in an image.
			/// </summary>
			/// <param name="Handle">(in) pointer to image</param>
			/// <param name="dwRank">(in) element number (rank) of the element to get description for</param>
			/// <param name="pElement">(out) buffer to receive element description</param>
			/// <returns></returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_GetImageElement(IntPtr Handle, UInt32 dwRank, ref DFUIMAGEELEMENT pElement);

			/// <summary>
			/// Returns the byte size of an image.
			/// </summary>
			/// <param name="Image">Handle to an existing image.</param>
			/// <returns></returns>
			[DllImport("STDFUFiles.DLL", CallingConvention = CallingConvention.StdCall)]
			public static extern UInt32 STDFUFILES_GetImageSize(IntPtr Image);

			#endregion
		}
	}
}
