using UnityEngine;
using System.Globalization;

namespace Fla {
    public partial class TextInstance : SymbolInstance {
        // Reads one inline block such as "<<<size=40;color=#FF0000>>>" that starts at i. Each entry
        // named in the block is set; the index of the block's last '>' is returned, or the end of
        // the text when the block is not closed.
        static int GetFormatting(string text, int i, ref float size, ref Color color) {
            int end = text.IndexOf(">>>", i + 3);
            if (end == -1) {
                return text.Length - 1;
            }
            foreach (string entry in text.Substring(i + 3, end - i - 3).Split(';')) {
                int eq = entry.IndexOf('=');
                if (eq == -1) {
                    continue;
                }
                string name = entry.Substring(0, eq).Trim();
                string value = entry.Substring(eq + 1).Trim();
                if (name == "size") {
                    size = float.Parse(value, CultureInfo.InvariantCulture);
                } else if (name == "color") {
                    uint rgba = uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber);
                    // Six digits give an opaque colour, eight carry the alpha last.
                    if (value.TrimStart('#').Length <= 6) {
                        rgba = (rgba << 8) | 0xFF;
                    }
                    color = new Color(((rgba >> 24) & 0xFF) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
                }
            }
            return end + 2;
        }
    }
}
