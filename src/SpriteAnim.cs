using System;
using UnityEngine;
using UnityEngine.UI;

namespace CupheadArsenal
{
    // Plays an Art sheet on the object's SpriteRenderer, or on a UI Image when one is set.
    public class SpriteAnim : MonoBehaviour
    {
        public Image image;
        public float speed = 1f;
        public float time;              // seconds into the sheet; callers set it to stagger segments
        public bool loop = true;
        public bool ignorePause;        // advance on unscaled time, e.g. HUD art while paused
        public bool destroyOnEnd;
        public Action onEnd;
        public Art.Sheet sheet;         // null when the sheet has no art

        private SpriteRenderer sr;
        private bool ended;

        // Reuses the object's anim, so a second call switches sheets instead of stacking two
        // anims that fight over the sprite.
        public static SpriteAnim On(GameObject go, string sheet, bool loop = true)
        {
            SpriteAnim a = go.GetComponent<SpriteAnim>();
            if (a == null) a = go.AddComponent<SpriteAnim>();
            a.Play(sheet, loop);
            return a;
        }

        public void Play(string sheet, bool loop = true)
        {
            this.sheet = Art.Get(sheet);
            this.loop = loop;
            time = 0f;
            ended = false;
            // Shown at once: projectiles are spawned inactive and would otherwise be blank for
            // their first frame.
            Show();
        }

        void Update()
        {
            if (ended) return;
            float dt = ignorePause ? Time.unscaledDeltaTime : CupheadTime.Delta;
            time += dt * speed;

            // A missing sheet counts as zero long, so a one-shot still ends and cleans up.
            float length = sheet != null && sheet.Fps > 0f ? sheet.frames.Length / sheet.Fps : 0f;
            if (!loop && time >= length)
            {
                ended = true;
                Show();
                onEnd?.Invoke();
                // onEnd may have started another sheet; then this one no longer ends anything.
                if (ended && destroyOnEnd) Destroy(gameObject);
                return;
            }
            Show();
        }

        private void Show()
        {
            Sprite s = null;
            if (sheet != null && sheet.frames.Length > 0)
            {
                int n = sheet.frames.Length;
                int i = Mathf.FloorToInt(time * sheet.Fps);
                // Looping wraps (negative times too); a one-shot holds its last frame.
                i = loop ? ((i % n) + n) % n : Mathf.Clamp(i, 0, n - 1);
                s = sheet.frames[i];
            }

            if (image != null) { image.sprite = s; return; }
            if (sr == null) sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.sprite = s;
        }
    }
}
