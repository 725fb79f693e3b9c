using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace pelnovel
{
    /// <summary>
    /// Texts for message keys, read from a Tekla message file (.ail) where there is one: each
    /// entry "string KEY { entry = ("enu", "TEXT"); };" gives KEY its English text. A key with no
    /// text gives the key itself.
    /// </summary>
    public class CSLocalization
    {
        private static readonly Regex entryPattern = new Regex(
            @"string\s+(\w+)\s*\{[^}]*?entry\s*=\s*\(\s*""enu""\s*,\s*""((?:[^""\\]|\\.)*)""\s*\)",
            RegexOptions.Singleline);

        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        /// <summary>
        /// Reads the message file; a missing file leaves every key untranslated.
        /// </summary>
        /// <param name="fileName">The message file</param>
        public CSLocalization(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                foreach (Match match in entryPattern.Matches(File.ReadAllText(fileName)))
                {
                    texts[match.Groups[1].Value] = Regex.Unescape(match.Groups[2].Value);
                }
            }
        }

        /// <summary>
        /// The key's text, the key itself where it has none, or an empty text for a null key.
        /// </summary>
        public string GetText(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            string text;
            return texts.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>
        /// Sets the texts of the control, of every control inside it and of the string items of
        /// combo boxes through GetText. Only texts that change are set.
        /// </summary>
        public void Localize(Control control)
        {
            string text = GetText(control.Text);
            if (text != control.Text)
            {
                control.Text = text;
            }
            ComboBox comboBox = control as ComboBox;
            if (comboBox != null)
            {
                for (int i = 0; i < comboBox.Items.Count; i++)
                {
                    string item = comboBox.Items[i] as string;
                    if (item != null && GetText(item) != item)
                    {
                        comboBox.Items[i] = GetText(item);
                    }
                }
            }
            foreach (Control child in control.Controls)
            {
                Localize(child);
            }
        }
    }
}
