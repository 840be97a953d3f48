/*
 * Keeps the user's settings as public fields of one lazily created instance and stores them by
 * reflection, so any public field added here is saved and loaded with no further code. GetInstance
 * reads the file once, and savePreference rewrites it from every public field. Read and write
 * errors go to standard error and are otherwise ignored.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace PHPLive
{
    /// <summary>
    /// The user's preferences. The one instance is loaded on first use from preference.dat beside
    /// the executable, which holds one "name=value" line per field. With no file, the sizes are 0
    /// and the locations -1, so the designer's size and place stand.
    /// </summary>
    public class Preference
    {
        private static Preference instance = null;

        public int Width = 0;
        public int Height = 0;
        public int LocationX = -1;
        public int LocationY = -1;
        public int Transparency = 0;
        public int IdleDuration = 5;
        public bool AutoLogin = false;
        public bool AutoPopup = false;
        public bool TaskbarNotifier = true;
        public bool SystemIdle = false;

        private Preference()
        {
        }

        public static Preference GetInstance()
        {
            // Every later call returns this same object, so a change made through one caller, such
            // as the settings dialog, is seen by all.
            if (instance == null)
            {
                instance = new Preference();
                instance.loadPreference();
            }

            return instance;
        }

        private void loadPreference()
        {
            try
            {
                using (StreamReader streamReader = new StreamReader(Application.StartupPath + "\\preference.dat", Encoding.Default))
                {
                    string line = null;
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        int separator = line.IndexOf('=');
                        // Lines without '=' or naming no public field are skipped. The name must
                        // match the field's case, and "Width = 640" sets Width to 640 once both
                        // sides are trimmed.
                        FieldInfo field = separator < 0 ? null : this.GetType().GetField(line.Substring(0, separator).Trim());
                        if (field != null)
                        {
                            // A value that does not parse, such as "abc" for an int, throws and
                            // ends the load, so only the lines before it take effect.
                            field.SetValue(this, Convert.ChangeType(line.Substring(separator + 1).Trim(), field.FieldType));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Error: Can not read saved preference data : " + exception.ToString());
            }
        }

        public void savePreference()
        {
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(Application.StartupPath + "\\preference.dat", false, Encoding.Default))
                {
                    // Field order does not matter because loading looks up each name. Bools are
                    // written as True or False, which the load converts back.
                    foreach (FieldInfo field in this.GetType().GetFields())
                    {
                        streamWriter.WriteLine(field.Name + "=" + field.GetValue(this));
                    }
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Error: Can not save preference data : " + exception.ToString());
            }
        }
    }
}
