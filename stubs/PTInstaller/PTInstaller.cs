// Stand-in for PTInstaller.exe, the host program the terminal starts to install an upgrade setup
// from the removable drive (terminal software or instrument firmware). It installs nothing: it
// records its arguments (message, setup file, setup options, the terminal to start again) as one
// line in the file named by PTINSTALLER_RECORD (appended), else on standard output, and exits 0.
//
//   mono PTInstaller.exe "<message>" "<setup file>" "<setup options>" "<terminal path>"
using System;
using System.IO;

namespace Jalbevio.Stubs
{
    public static class PTInstaller
    {
        public static void Main(string[] args)
        {
            string line = "PTInstaller";
            foreach (string arg in args)
                line += " [" + arg.Replace("\n", "\\n") + "]";
            string record = Environment.GetEnvironmentVariable("PTINSTALLER_RECORD");
            if (string.IsNullOrEmpty(record))
                Console.WriteLine(line);
            else
                File.AppendAllText(record, line + Environment.NewLine);
        }
    }
}
