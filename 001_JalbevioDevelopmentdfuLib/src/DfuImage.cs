using System;
using System.IO;

namespace Jalbevio.Development.dfuLib
{
    /// <summary>
    /// Class to hold the device firmware and declare methods for reading and 
    /// writing the device memory.
    /// </summary>
    public class DfuImage
    {
        byte[] m_dfuImage;

        /// <summary>
        /// Reads the whole file at construction; a missing or locked file throws from here.
        /// </summary>
        public DfuImage(String filename)
        {
            m_dfuImage = ReadFile(filename);
        }

        /// <summary>
        /// Read the device memory as on segment of data 
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private byte[] ReadFile(String filename)
        {
            byte[] fileData;

            // Opened read-only, so other readers are not blocked from the file.
            FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read);
            fileData = new byte[fs.Length];
            // The file length is cast to int, so the whole file must fit in a single byte array.
            fs.Read(fileData, 0, (int) fs.Length);
            fs.Close();

            return fileData;
        }

        /// <summary>
        /// Returns the internal array itself, so changes made by the caller show up in this image.
        /// </summary>
        public byte[] ToByteArray()
        {
            return m_dfuImage;
        }
    }
}
