using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace SmartShareTray.Tests
{
    public class LanguageFileTests
    {
        /// <summary>
        /// Reads each dialog's own source for the English file it falls back to and every key it
        /// passes to getXmlValue, then looks each key up the way getXmlValue does, in the file the
        /// build put into src/bin/Update/xml.
        /// </summary>
        [Fact]
        public void EveryKeyEachDialogReadsHasEnglishText()
        {
            string src = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(src, "src", "SmartShareTray.csproj")))
                src = Path.GetDirectoryName(src.TrimEnd(Path.DirectorySeparatorChar));
            src = Path.Combine(src, "src");

            var dialogs = Directory.GetFiles(src, "*.xaml.cs");
            Assert.Equal(5, dialogs.Length);
            foreach (string dialog in dialogs)
            {
                string code = File.ReadAllText(dialog);
                string file = Regex.Match(code, @"\w+_lang_eng\.xml").Value;
                var keys = Regex.Matches(code, "getXmlValue\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value).ToList();
                var xml = new XmlDocument();
                xml.Load(Path.Combine(src, "bin", "Update", "xml", file));
                foreach (string key in keys)
                {
                    XmlNode node = xml.DocumentElement.SelectSingleNode(key);
                    Assert.True(node != null && node.InnerText.Trim().Length > 0, Path.GetFileName(dialog) + ": " + file + " has no text for " + key);
                }
            }
        }
    }
}
