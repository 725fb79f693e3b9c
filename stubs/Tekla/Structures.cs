// Stand-in for Tekla Structures' Open API, namespace Tekla.Structures: identifiers, the main window
// and the advanced options. Tekla Structures (a CAD host) is not on these machines. An advanced
// option is read from the environment variable of the same name.
using System;
using System.Windows.Forms;

namespace Tekla.Structures
{
    public class Identifier
    {
        public Identifier() { }

        public Identifier(int id) { ID = id; }

        public int ID { get; set; }
    }

    public static class TeklaStructures
    {
        private static Control mainWindow;

        /// <summary>
        /// The host's main window; here a control that is never shown and belongs to no form, so a
        /// form shown with it as owner gets no owner. Mono's Form.Show(owner) needs a real handle.
        /// </summary>
        public static IWin32Window MainWindow => mainWindow ?? (mainWindow = new Control());
    }

    public static class TeklaStructuresSettings
    {
        /// <summary>Reads the environment variable <paramref name="name"/>; an unset one leaves the value as it was.</summary>
        public static bool GetAdvancedOption(string name, ref string value)
        {
            string setting = Environment.GetEnvironmentVariable(name);
            if (setting == null) return false;
            value = setting;
            return true;
        }
    }
}
