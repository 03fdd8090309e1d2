/*
 * Resolves UI text: strings starting with "PID_" are looked up in the resources for the current
 * thread's UI culture. Other strings, and keys with no resource, come back unchanged.
 */
using System;
using System.Text;
using System.Resources;
using System.Threading;

namespace Jalbevio.Development.UIApplication
{
    public class Localizer
    {
        public static String Localize(string input)
        {
            string returnMe = null;
            if (input.StartsWith("PID_"))
            {
                returnMe = Properties.Resources.ResourceManager.GetString(input, 
                    System.Threading.Thread.CurrentThread.CurrentUICulture);
                if (returnMe == null)
                {
                    returnMe = input;
                }
            } else {
                returnMe = input;
            }

            return returnMe;
        }
    }
}
