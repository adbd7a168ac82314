/*
 * Bakes replacement unlock-card animations for the mod's supers and shows them in the map's
 * super-unlock notification. When that notification shows a Super event for a mod super's
 * mausoleum, the postfix gathers the frames of the notification's three stock super objects and
 * asks SuperCup.Frames for baked frames. Frames renders each stock frame off-screen to read its
 * pixels, takes each pixel from a strip without gold nearby, draws the mod's numeral art on top
 * and caches the sprites per super. The postfix then hides the stock objects and plays the baked
 * frames on a clone kept per notification, which the prefix hides before the next event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;

namespace CupheadArsenal
{

// Builds the unlock card frames for the mod's supers from the game's three super cup strips:
// each frame has the strips' gold numerals blanked out and the mod's numeral art drawn over it.
// Built frames are cached per super.
public static class SuperCup
{
    /// <summary>
    /// Filled only after a full build and kept for the session; its textures and sprites are also
    /// kept across scene loads.
    /// </summary>
    private static readonly Dictionary<Super, Sprite[]> built = new Dictionary<Super, Sprite[]>();

    /// <summary>
    /// A null result marks a super as not the mod's; Frames and the event postfix both rely on it
    /// to leave stock supers alone.
    /// </summary>
    public static string Numeral(Super s)
    {
        switch (s)
        {
            case ArsenalIds.Quake: return "iv";
            case ArsenalIds.Storm: return "v";
            case ArsenalIds.Summon: return "vi";
        }
        return null;
    }

    public static Sprite[] Frames(Super s, Sprite[][] cups)
    {
        Sprite[] frames;
        if (built.TryGetValue(s, out frames))
        {
            return frames;
        }
        var numeral = Numeral(s);
        // Without the numeral's art sheet nothing is built or cached, so the caller keeps the
        // stock animation and the check repeats next time.
        if (numeral == null || !Art.Has("super_cup_" + numeral))
        {
            return null;
        }

        var started = Time.realtimeSinceStartup;
        // The frame count comes from the first strip; frame i of all three strips and of the
        // numeral sheet are used together.
        var n = cups[0].Length;
        frames = new Sprite[n];
        for (var i = 0; i < n; i++)
        {
            var srcs = new Color32[3][];
            int w = 0, h = 0;
            for (var k = 0; k < 3; k++)
            {
                // w and h are overwritten by each read and end as the size of the third strip's
                // frame, which Blank and Overlay use for all three.
                srcs[k] = Read(cups[k][i], out w, out h);
            }
            var px = Blank(srcs, w, h);
            Overlay(px, w, h, Art.Frame("super_cup_" + numeral, i));
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                name = "arsenal_super_cup_" + numeral + "_" + i
            };
            tex.SetPixels32(px);
            // No mipmaps, and the CPU copy of the pixels is released after upload.
            tex.Apply(false, true);
            UnityEngine.Object.DontDestroyOnLoad(tex);
            // The stock sprite supplies the pivot and pixels per unit.
            var src = cups[2][i];
            // The pivot is in pixels and Sprite.Create wants it normalized: a 200x100 frame
            // pivoted at (100, 0) becomes (0.5, 0).
            var sprite = Sprite.Create(tex, new Rect(0f, 0f, w, h), new Vector2(src.pivot.x / src.rect.width, src.pivot.y / src.rect.height), src.pixelsPerUnit);
            UnityEngine.Object.DontDestroyOnLoad(sprite);
            frames[i] = sprite;
        }
        built[s] = frames;
        Plugin.Log.LogInfo(string.Format("super cup {0} built in {1:0.00}s", numeral.ToUpper(), Time.realtimeSinceStartup - started));
        return frames;
    }

    // Renders the sprite with an off-screen camera on layer 31 into a render texture and reads
    // the pixels back; translucent pixels are then un-premultiplied by their alpha.
    private static Color32[] Read(Sprite s, out int w, out int h)
    {
        w = (int)s.rect.width;
        h = (int)s.rect.height;
        // Layer 31 with the culling mask below (Int32.MinValue has only bit 31 set) limits this
        // camera to layers whose bit is 31, so it draws the holder; the far-off position places
        // the holder away from the scene.
        var holder = new GameObject("arsenal_cup_reader") { layer = 31 };
        holder.transform.position = new Vector3(0f, -50000f, 0f);
        holder.AddComponent<SpriteRenderer>().sprite = s;
        var camGo = new GameObject("arsenal_cup_camera");
        var cam = camGo.AddComponent<Camera>();
        // Disabled so it draws only on the explicit Render call below, not every frame.
        cam.enabled = false;
        cam.orthographic = true;
        cam.cullingMask = Int32.MinValue;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
        float ppu = s.pixelsPerUnit;
        // Moves the camera from the pivot to the sprite's centre: a 200x100 sprite at 100 pixels
        // per unit pivoted at (100, 0) gives (0, 0.5) units.
        var off = (s.rect.size / 2f - s.pivot) / ppu;
        cam.transform.position = holder.transform.position + new Vector3(off.x, off.y, -10f);
        // Half the sprite's height in world units, so one render-texture pixel matches one sprite
        // pixel.
        cam.orthographicSize = h / ppu / 2f;
        var rt = RenderTexture.GetTemporary(w, h, 16, RenderTextureFormat.ARGB32);
        cam.targetTexture = rt;
        cam.aspect = (float)w / h;
        cam.Render();
        // ReadPixels copies from the active render texture, so it is swapped in and the previous
        // one restored.
        var prev = RenderTexture.active;
        RenderTexture.active = rt;
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        tex.Apply();
        RenderTexture.active = prev;
        cam.targetTexture = null;
        RenderTexture.ReleaseTemporary(rt);
        var px = tex.GetPixels32();
        UnityEngine.Object.DestroyImmediate(tex);
        UnityEngine.Object.DestroyImmediate(camGo);
        UnityEngine.Object.DestroyImmediate(holder);
        // Colour channels are divided by alpha: a = 128 and r = 64 gives r = 64 * 255 / 128 = 127,
        // with Mathf.Min keeping it within a byte; opaque and fully clear pixels stay as read.
        for (int i = 0; i < px.Length; i++)
        {
            var c = px[i];
            if (c.a > 0 && c.a < 255)
            {
                px[i] = new Color32((byte)Mathf.Min(255, c.r * 255 / c.a), (byte)Mathf.Min(255, c.g * 255 / c.a), (byte)Mathf.Min(255, c.b * 255 / c.a), c.a);
            }
        }
        return px;
    }

    // Gold of the numerals on the native strips.
    private static bool Gold(Color32 c)
    {
        return c.a > 120 && c.r > 170 && c.g > 110 && c.b < 200 && c.r - c.b > 45;
    }

    // Each pixel is taken from the first source that has no gold within 5px of it,
    // else it becomes a flat grey.
    private static Color32[] Blank(Color32[][] src, int w, int h)
    {
        var masks = new bool[3][];
        for (int k = 0; k < 3; k++)
        {
            masks[k] = Dilate(src[k], w, h, 5);
        }
        var px = new Color32[w * h];
        var titanium = new Color32(191, 191, 191, 255);
        for (int i = 0; i < px.Length; i++)
        {
            // Strip 0 wins over 1 and 1 over 2: a pixel near gold in strip 0 but not strip 1 comes
            // from strip 1; near gold in all three it turns the grey (191, 191, 191).
            var owner = !masks[0][i] ? 0 : (!masks[1][i] ? 1 : (!masks[2][i] ? 2 : -1));
            px[i] = owner >= 0 ? src[owner][i] : titanium;
        }
        return px;
    }

    /// <summary>
    /// Marks each pixel within r pixels of gold horizontally and vertically, a (2r+1)-wide square
    /// around each gold pixel, by running a row pass and then a column pass.
    /// </summary>
    private static bool[] Dilate(Color32[] px, int w, int h, int r)
    {
        var gold = new bool[px.Length];
        for (int i = 0; i < px.Length; i++)
        {
            gold[i] = Gold(px[i]);
        }

        // Separable horizontal pass
        var hor = new bool[px.Length];
        for (int y = 0; y < h; y++)
        {
            // The sentinel means no gold seen yet, keeping x - last far above r. With r = 5 and
            // gold at x = 3, the forward scan marks x = 3 to 8 and the backward scan adds x = 0 to
            // 2.
            var last = -10000;
            for (int x = 0; x < w; x++)
            {
                if (gold[y * w + x])
                    last = x;
                hor[y * w + x] = x - last <= r;
            }
            last = 10000;
            for (int x = w - 1; x >= 0; x--)
            {
                if (gold[y * w + x])
                    last = x;
                if (last - x <= r)
                    hor[y * w + x] = true;
            }
        }

        // Separable vertical pass
        var diam = new bool[px.Length];
        // The same two scans down each column over the row result grow each marked run vertically,
        // completing the square.
        for (int x = 0; x < w; x++)
        {
            var last = -10000;
            for (int y = 0; y < h; y++)
            {
                if (hor[y * w + x])
                    last = y;
                diam[y * w + x] = y - last <= r;
            }
            last = 10000;
            for (int y = h - 1; y >= 0; y--)
            {
                if (hor[y * w + x])
                    last = y;
                if (last - y <= r)
                    diam[y * w + x] = true;
            }
        }

        return diam;
    }

    // Draws the layer source-over onto the pixels, keeping their alpha.
    private static void Overlay(Color32[] px, int w, int h, Sprite layer)
    {
        if (layer == null)
        {
            return;
        }
        // textureRect locates the frame within its texture, and sw is the row stride used to index
        // that texture's pixels.
        var r = layer.textureRect;
        var over = layer.texture.GetPixels32();
        var sw = layer.texture.width;
        // Only the overlap of the two sizes is drawn, aligned at the bottom-left.
        for (var y = 0; y < h && y < (int)r.height; y++)
        {
            for (var x = 0; x < w && x < (int)r.width; x++)
            {
                var o = over[((int)r.y + y) * sw + (int)r.x + x];
                if (o.a == 0)
                {
                    continue;
                }
                var u = px[y * w + x];
                // At overlay alpha 255 the numeral replaces the pixel; at 128 the two mix about
                // half and half. The base alpha is kept so the frame's shape is unchanged.
                float t = o.a / 255f;
                px[y * w + x] = new Color32((byte)(o.r * t + u.r * (1 - t)), (byte)(o.g * t + u.g * (1 - t)), (byte)(o.b * t + u.b * (1 - t)), u.a);
            }
        }
    }
}

// When a mod super is unlocked, the notification's three super objects are hidden and a clone
// of the third plays the baked frames instead. The clone is hidden again on the next event.
[HarmonyPatch(typeof(MapEventNotification), "InternalShowEvent")]
static class SuperCupEventPatch
{
    private static readonly Dictionary<MapEventNotification, GameObject> clones = new Dictionary<MapEventNotification, GameObject>();

    /// <summary>
    /// Runs before every event, so a clone left visible by an earlier mod super is hidden before
    /// the game shows another event.
    /// </summary>
    static void Prefix(MapEventNotification __instance)
    {
        GameObject clone;
        if (clones.TryGetValue(__instance, out clone) && clone != null)
        {
            clone.SetActive(false);
        }
    }

    static void Postfix(MapEventNotification __instance, MapEventNotification.Type eventType)
    {
        // Only Super events for a mausoleum of one of the mod's supers are replaced; everything
        // else keeps the game's display.
        if (eventType != MapEventNotification.Type.Super || SuperCup.Numeral(ModMausoleums.Playing) == null)
        {
            return;
        }
        try
        {
            var t = Traverse.Create(__instance);
            var supers = new GameObject[] { t.Field("super1").GetValue<GameObject>(), t.Field("super2").GetValue<GameObject>(), t.Field("super3").GetValue<GameObject>() };
            var cups = new Sprite[3][];
            for (int k = 0; k < 3; k++)
            {
                cups[k] = supers[k].GetComponent<AnimatedUISprite>().Sprites;
            }
            var frames = SuperCup.Frames(ModMausoleums.Playing, cups);
            // No art for this super: the stock objects stay visible.
            if (frames == null)
            {
                return;
            }
            GameObject go;
            // One clone per notification, reused; a destroyed clone compares equal to null under
            // Unity's check and is made again.
            if (!clones.TryGetValue(__instance, out go) || go == null)
            {
                go = UnityEngine.Object.Instantiate(supers[2], supers[2].transform.parent, false);
                go.name = "Arsenal_SuperCup";
                clones[__instance] = go;
            }
            foreach (var super in supers)
            {
                super.SetActive(false);
            }
            // the clone's animator is pointed at its own image and the baked frames
            var anim = go.GetComponent<AnimatedUISprite>();
            anim.Sprites = frames;
            anim.UIImage = go.GetComponent<Image>();
            anim.UIImage.sprite = frames[0];
            go.SetActive(true);
        }
        catch (Exception e)
        {
            // The exception is logged and not passed back into the game's notification call.
            Plugin.Log.LogError("super cup: " + e);
        }
    }
}
}
