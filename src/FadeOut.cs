/*
 * Fades a sprite's alpha linearly from its starting value to zero over time seconds of game time,
 * then destroys the object; with no SpriteRenderer it just waits that long.
 */
using UnityEngine;

namespace CupheadArsenal
{
    /// <summary>
    /// Fades the sprite out over <see cref="time"/> seconds, then destroys the object.
    /// </summary>
    public class FadeOut : MonoBehaviour
    {
        public float time = 0.2f;
        private float t;
        private SpriteRenderer sr;
        private float a0;

        private void Start()
        {
            sr = GetComponent<SpriteRenderer>();
            // Capturing the starting alpha lets a partly transparent sprite fade from its own
            // level.
            a0 = sr != null ? sr.color.a : 1f;
        }

        private void Update()
        {
            t += CupheadTime.Delta;
            if (sr != null)
            {
                Color col = sr.color;
                // With time 0.2 and a0 1, alpha is 0.5 at t 0.1.
                col.a = a0 * (1f - t / time);
                sr.color = col;
            }
            if (t >= time) Destroy(gameObject);
        }
    }
}
