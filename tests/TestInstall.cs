using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace tests
{
    /// <summary>
    /// A product install folder for Form1 (a new temporary folder, or dir): the settings file
    /// icon\sefsend.png holding the given fields (each character a three-digit code at the positions
    /// the program reads; code 255, which ends a field, fills every other position), and the
    /// fallback serial file icon\libeay321.dll.
    /// </summary>
    sealed class TestInstall : IDisposable
    {
        static readonly Dictionary<int, int[]> Positions = new Dictionary<int, int[]>
        {
            [3] = new[] { 67, 97, 107, 137, 147, 177, 187, 217, 227, 257, 267, 297, 307, 337, 347, 377, 387, 417, 427, 457 },
            [4] = Enumerable.Range(0, 40).Select(n => 45 + 10 * n).ToArray(),
            [6] = new[] { 23, 43, 63, 83, 103, 123, 143, 163, 183, 203, 223, 243, 263, 283, 303, 323, 343, 363, 383, 403 },
            [7] = new[] { 110, 210, 310, 410, 510, 610, 710, 810, 910, 960 },
            [8] = new[] { 128, 168, 208, 248, 288, 328, 368, 408, 448, 504, 544, 584, 624, 664, 704, 744, 784, 824, 864, 904 },
            [9] = new[] { 157, 197, 237, 277, 317, 357, 397, 437, 477, 490, 512, 530, 552, 570, 592, 632, 672, 712, 752, 792 },
            [10] = new[] { 190, 230, 270, 350, 390, 430, 470, 550, 572, 574, 590, 612, 630, 652, 670, 692, 732, 750, 772, 790 },
        };

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));

        public TestInstall(Dictionary<int, string> fields, string fallbackSerial = null, string productExe = null, string dir = null)
        {
            Dir = dir ?? Dir;
            Directory.CreateDirectory(Path.Combine(Dir, "icon"));
            int[] codes = Enumerable.Repeat(255, 1040).ToArray();
            foreach (KeyValuePair<int, string> field in fields)
            {
                string text = field.Value + "\u00ff";
                for (int n = 0; n < text.Length && n < Positions[field.Key].Length; n++)
                    codes[Positions[field.Key][n]] = text[n];
            }
            File.WriteAllText(Path.Combine(Dir, "icon", "sefsend.png"), string.Concat(codes.Skip(1).Select(c => c.ToString("000"))), Encoding.ASCII);
            if (fallbackSerial != null) File.WriteAllText(Path.Combine(Dir, "icon", "libeay321.dll"), fallbackSerial);
            if (productExe != null) File.WriteAllText(Path.Combine(Dir, productExe), "");
        }

        public void Dispose() { Directory.Delete(Dir, true); }
    }
}
