using System;

namespace Jalbevio.Development.Utils
{
    public class VersionCode
    {
        public UInt32 major;
        public UInt32 minor;
        public UInt32 build;
        public UInt32 revision;
        public UInt32 count;
        public string text;
        private string[] fields;
        private string[] info;
        private string special = "";        //additional code after full version (eg. RC for RC-Candidate)

        /// <summary>
        /// Parses "major.minor.build.revision[ suffix]". Missing fields stay 0, e.g. "2.1" gives
        /// major 2, minor 1, build 0.
        /// </summary>
        public VersionCode(string code)
        {
            this.text = code;
            this.fields = code.Split(new char[] { '.' }); 
            this.count = (uint)this.fields.Length;
            try
            {
                if (this.count > 3)
                {
                    this.info = this.fields[3].Split(new char[] { ' ' }); 
                    if (this.info.Length > 1)
                    {
                        special = this.info[1];
                    }
                   
                    this.revision = Convert.ToUInt32(this.info[0]);
                }
                if (this.count > 2)
                {
                    this.build = Convert.ToUInt32(this.fields[2]);
                }
                if (this.count > 1)
                {
                    this.minor = Convert.ToUInt32(this.fields[1]);
                }
                if (this.count > 0)
                {
                    this.major = Convert.ToUInt32(this.fields[0]);
                }
            }
            catch (System.Exception)
            {
                // Any non-numeric or overflowing field is rethrown as this single generic
                // exception, and the original cause is lost.
                throw new System.Exception("VersionCode: invalid format - unable to decode");
            }
        }

        /// <summary>
        ///     Just decode major.minor.build, omit suffix like Releaase Candidate eg 1,1,1 RC1
        ///     This does not precisely match the printed version code.
        /// </summary>
        public string ShortCode
        {
            get
            {
                return major.ToString() + "."
                    + minor.ToString() + "."
                    + build.ToString();
            }
        }

        /// <summary>
        /// Compare version numbers. For simplicity, only the major.minor.build
        /// number code is extracted and compared and the release candidate code
        /// (RC-b+) ignored
        ///
        ///         other is older    return a number less than 0
        ///         other is equal    return 0
        ///         other is newer    return a number greater than 0
        /// </summary>
        /// <param name="other"></param>
        /// <returns>a number less than, equal to or greater than 0 as above</returns>
        public int CompareTo(VersionCode other)
        {
            int rv = 0;

            UInt32 otherCode, myCode;

            // Packs the fields as major in 8 bits, minor in 8 and build in 16. Higher bits are
            // masked off, so major 256 compares as 0. Example: 1.2.3 packs to 0x01020003.
            myCode = (major & 0xff) << 24
                     | (minor & 0xff) << 16
                     | (build & 0xffff);

            otherCode = (other.major & 0xff) << 24
                     | (other.minor & 0xff) << 16
                     | (other.build & 0xffff);

           // if other > mine then rv > 0
            rv = (int)(otherCode - myCode);

            return rv;
        }
    }


}
