using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace CupheadArsenal
{
    // The mod's sprite sheets: PNG strips embedded as art/<sheet>.png, frames laid left to right,
    // with frame counts and rates from art/index.txt.
    public static class Art
    {
        public class Sheet
        {
            public string name;
            public Sprite[] frames;
            public float Fps;
        }

        // The game's world is about one unit per pixel, so the art is drawn at its pixel size.
        private const float PixelsPerUnit = 1f;

        private static Dictionary<string, Sheet> sheets;

        public static bool Has(string sheet)
        {
            return Get(sheet) != null;
        }

        // Null when the sheet is missing or the frame is out of range, so callers fall back to
        // the stock art.
        public static Sprite Frame(string sheet, int frame = 0)
        {
            Sheet s = Get(sheet);
            if (s == null || frame < 0 || frame >= s.frames.Length) return null;
            return s.frames[frame];
        }

        public static Sheet Get(string sheet)
        {
            if (sheet == null) return null;
            // Loaded once, on first use, because the engine must be up before textures exist.
            if (sheets == null) Load();
            sheets.TryGetValue(sheet, out Sheet s);
            // The sprites die with the world when the host tears it all down (the stand-in's
            // reset between tests), so a dead cache is built again.
            if (s != null && s.frames[0] == null)
            {
                Load();
                sheets.TryGetValue(sheet, out s);
            }
            return s;
        }

        private static void Load()
        {
            sheets = new Dictionary<string, Sheet>();
            var asm = typeof(Art).Assembly;
            string index;
            using (Stream st = asm.GetManifestResourceStream("art/index.txt"))
            {
                if (st == null) return;
                using (var rd = new StreamReader(st)) index = rd.ReadToEnd();
            }

            foreach (string raw in index.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 3) continue;
                int count = int.Parse(f[1], CultureInfo.InvariantCulture);
                float fps = float.Parse(f[2], CultureInfo.InvariantCulture);

                byte[] png;
                using (Stream st = asm.GetManifestResourceStream("art/" + f[0] + ".png"))
                {
                    // A listed sheet without its strip is skipped, so Has stays false for it.
                    if (st == null || count <= 0) continue;
                    var ms = new MemoryStream();
                    st.CopyTo(ms);
                    png = ms.ToArray();
                }

                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "arsenal_" + f[0] };
                if (!ImageConversion.LoadImage(tex, png)) continue;
                int w = tex.width / count, h = tex.height;
                var frames = new Sprite[count];
                for (int i = 0; i < count; i++)
                {
                    frames[i] = Sprite.Create(tex, new Rect(i * w, 0, w, h), new Vector2(0.5f, 0.5f), PixelsPerUnit);
                    frames[i].name = f[0] + "_" + i;
                }
                sheets[f[0]] = new Sheet { name = f[0], frames = frames, Fps = fps };
            }
        }
    }
}
