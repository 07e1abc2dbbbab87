/*
 * Plain structs of unmanaged fields for hold, tap and scroll data, using Unity.Mathematics types.
 * Each note holds a byte flag, timing, degree, sizef and an lrstart/lrcnt pair, and BasicTapResult
 * carries a computed percent, rotation, position and scale.
 */
using Unity.Mathematics;

public struct BasicHold
{
    /// <summary>
    /// Stored as a byte rather than a bool, which keeps the struct blittable.
    /// </summary>
    public byte should;
    public float timing;
    public float degree;
    public float sizef;
    public int lrstart;
    public int lrcnt;
}

public struct BasicScroll
{
    public float Time;
    public float Speed;
}

public struct BasicTap
{
    public byte should;
    public float timing;
    public float degree;
    public float sizef;
    public int lrstart;
    public int lrcnt;
}

public struct BasicTapResult
{
    public float percent;
    public quaternion rotation;
    public float3 position;
    public float3 localScale;
}
