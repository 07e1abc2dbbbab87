// Stand-in of Unity's packages Mathematics, Collections, Jobs and Burst: plain managed types; a scheduled
// job runs its Execute for every index on a worker thread and Complete waits for it.
using System;
using System.Threading.Tasks;

namespace Unity.Mathematics
{
    /// <summary>
    /// The math types convert implicitly to and from the engine's Vector3 and Quaternion. A
    /// scheduled job's task first waits for the task of the handle it depends on, then runs.
    /// </summary>
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator *(float3 a, float d) => new float3(a.x * d, a.y * d, a.z * d);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
    }
    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }
    public struct quaternion
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        /// <summary>Rotation by z, then x, then y (radians), as Unity's Euler order.</summary>
        public static quaternion EulerZXY(float3 xyz)
        {
            var q = UnityEngine.Quaternion.Euler(xyz.x * UnityEngine.Mathf.Rad2Deg, xyz.y * UnityEngine.Mathf.Rad2Deg, xyz.z * UnityEngine.Mathf.Rad2Deg);
            return new quaternion(q.x, q.y, q.z, q.w);
        }
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
    public static class math
    {
        public static float sin(float x) => (float)Math.Sin(x);
        public static float cos(float x) => (float)Math.Cos(x);
        public static float clamp(float x, float a, float b) => Math.Max(a, Math.Min(b, x));
        public static float min(float a, float b) => Math.Min(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public const float PI = (float)Math.PI;
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }
    [AttributeUsage(AttributeTargets.Field)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;
        /// <summary>
        /// The allocator and options are ignored, so the array is always a new zeroed managed
        /// array. Unity instead leaves the contents undefined for UninitializedMemory.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { items = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }
        public int Length => items?.Length ?? 0;
        public bool IsCreated => items != null;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void CopyTo(T[] array) => Array.Copy(items, array, items.Length);
        public T[] ToArray() => (T[])items.Clone();
        public void Dispose() => items = null;
    }
}

namespace Unity.Jobs
{
    public interface IJobParallelFor { void Execute(int index); }
    public interface IJob { void Execute(); }

    public struct JobHandle
    {
        internal Task task;
        public bool IsCompleted => task == null || task.IsCompleted;
        public void Complete() => task?.Wait();
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// innerloopBatchCount is ignored, and every index runs in order on a single task. Unity
        /// instead splits the indices into batches over several worker threads.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            var dep = dependsOn.task;
            return new JobHandle { task = Task.Run(() => { dep?.Wait(); for (int i = 0; i < arrayLength; i++) jobData.Execute(i); }) };
        }
        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
        }
    }
    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            var dep = dependsOn.task;
            return new JobHandle { task = Task.Run(() => { dep?.Wait(); jobData.Execute(); }) };
        }
        public static void Run<T>(this T jobData) where T : struct, IJob => jobData.Execute();
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)] public sealed class PreserveAttribute : Attribute { }

    /// <summary>Keeps the mode the game sets; .NET's collector is not switched off here.</summary>
    public static class GarbageCollector
    {
        public enum Mode { Disabled = 0, Enabled = 1, Incremental = 2 }
        public static Mode GCMode { get; set; } = Mode.Enabled;
    }
}

namespace UnityEngine.Windows
{
    /// <summary>The namespace's File and Directory are shadowed by System.IO's in the game's files.</summary>
    public static class Crypto { }
}
