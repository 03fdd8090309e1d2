using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// Loads the images the terminal names ("Images/x.png" and "../images/x.png" both name the
    /// images folder beside the program). A missing or unreadable file gives null, shown blank.
    /// </summary>
    internal static class ViewImages
    {
        private static Dictionary<string, Image> _cache = new Dictionary<string, Image>();

        public static Image Load(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            Image image;
            if (_cache.TryGetValue(name, out image))
                return image;

            string relative = name.StartsWith("../") ? name.Substring(3) : name;
            string path = Path.Combine(Application.StartupPath, relative);
            image = null;
            if (File.Exists(path))
            {
                try
                {
                    image = Image.FromFile(path);
                }
                catch (Exception)
                {
                    image = null;
                }
            }
            _cache[name] = image;
            return image;
        }
    }
}
