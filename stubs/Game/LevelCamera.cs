// Plain stand-in for the game's level camera: a fixed orthographic view over the arena that
// records shakes (the view itself never moves, so positions stay comparable).
using UnityEngine;

public class CupheadLevelCamera : MonoBehaviour
{
    public static CupheadLevelCamera Current { get; private set; }

    // Half the view, in world units (a 1280 x 720 screen).
    public const float HalfWidth = 640f;
    public const float HalfHeight = 360f;

    public int ShakeCount { get; private set; }
    public float LastShakeAmount { get; private set; }
    public float ShakeTimeLeft { get; private set; }

    private void Awake()
    {
        Current = this;
    }

    private void Update()
    {
        if (ShakeTimeLeft > 0f) ShakeTimeLeft -= CupheadTime.Delta;
    }

    public void Shake(float amount, float time, bool bypassEvent = false)
    {
        ShakeCount++;
        LastShakeAmount = amount;
        ShakeTimeLeft = Mathf.Max(ShakeTimeLeft, time);
    }

    // The world rectangle the camera sees.
    public Rect View
    {
        get
        {
            Vector3 p = transform.position;
            return new Rect(p.x - HalfWidth, p.y - HalfHeight, HalfWidth * 2f, HalfHeight * 2f);
        }
    }

    private void OnDestroy()
    {
        if (Current == this) Current = null;
    }

    internal static void Clear() { Current = null; }
}
