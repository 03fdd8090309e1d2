using System;
using System.IO;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// Class to read the header and suffix fields of a DFU firmware image.
    /// </summary>
    public class DfuFileFields
    {
        /// <summary>
        /// Firmware and DFU structure of the firmware image.
        /// </summary>
        public byte[] Signature = new byte[5];
        public string StrSignature;
        public byte Version;
        public uint ImageLength;
        public byte TargetCount;
        public ushort BcdDevice;
        public ushort ProductId;
        public ushort VendorId;
        public ushort BdcDFU;
        public byte[] DfuSignature = new byte[3];
        public string DfuSignatureStr;
        public byte SuffixLength;
        public uint Crc;

        private byte[] image;

        /// <summary>
        /// Constructor to read the firmware file data.
        /// </summary>
        public DfuFileFields(ref byte[] dfuImage)
        {
            CreateHeader(ref dfuImage);
        }

        /// <summary>
        /// Alternate constructor to read the file firware data.
        /// </summary>
        public DfuFileFields(String FileName)
        {
            byte[] dfuImage;

            dfuImage = ReadFile(FileName);
            CreateHeader(ref dfuImage);
        }


        /// <summary>
        /// The header is read from the start of the file and the suffix from its last 16 bytes. The
        /// image must be at least 16 bytes long, or the offsets run outside the array and throw.
        /// </summary>
        private void CreateHeader(ref byte[] dfuImage)
        {
            // Create the Device firmware structure.
            for (int i = 0; i < 5; i++)
            {
                Signature[i] = dfuImage[i];
            }
            // Hex text with dashes between the bytes, for example "44-46-55-53-45" for five bytes.
            StrSignature = BitConverter.ToString(dfuImage, 0, 5);

            Version = dfuImage[5]; 
            // BitConverter uses the host byte order, which is little-endian on Windows; this gives
            // the 32-bit length stored at bytes 6 to 9.
            ImageLength = BitConverter.ToUInt32(dfuImage, 6);
            TargetCount = dfuImage[10];

            // Calculate the length of the DFU structure.
            int offset = dfuImage.Length - 16;

            BcdDevice = BitConverter.ToUInt16(dfuImage, offset);
            ProductId = BitConverter.ToUInt16(dfuImage, offset + 2);
            VendorId = BitConverter.ToUInt16(dfuImage, offset + 4);
            BdcDFU = BitConverter.ToUInt16(dfuImage, offset + 6);
            DfuSignature[0] = dfuImage[offset + 8];  
            DfuSignature[1] = dfuImage[offset + 9];
            DfuSignature[2] = dfuImage[offset + 10];
            // The suffix length is stored in the file, but the fixed 16-byte offset above does not
            // use it.
            SuffixLength = dfuImage[offset + 11];
            Crc = BitConverter.ToUInt32(dfuImage, offset + 12);
        }


        private byte[] ReadFile(String filename)
        {
            FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read);
            // Keeps the raw file in the image field as well as returning it.
            image = new byte[fs.Length];
            fs.Read(image, 0, (int)fs.Length);
            fs.Close();

            return image;
        }
    }
}
