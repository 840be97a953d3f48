using System.Drawing;
using System.IO;

namespace PHPLive
{
    /// <summary>
    /// The tray icons embedded in the assembly under their file names: "zero.ico" and "1.ico" to
    /// "9.ico".
    /// </summary>
    public class IconResource
    {
        private const string zeroIcon = "zero.ico";

        /// <summary>
        /// Gives a new icon each call, as the caller disposes the previous one. A name with no
        /// embedded icon gives the zero icon.
        /// </summary>
        public static Icon getIcon(string name)
        {
            Stream stream = typeof(IconResource).Assembly.GetManifestResourceStream(name);
            if (stream == null)
            {
                stream = typeof(IconResource).Assembly.GetManifestResourceStream(zeroIcon);
            }

            using (stream)
            {
                return new Icon(stream);
            }
        }
    }
}
