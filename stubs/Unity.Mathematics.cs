// Stand-in for Unity.Mathematics: float3 and quaternion as far as this project uses them, on UnityEngine's types.
using UnityEngine;

#pragma warning disable CS8981 // lower-case names, as Unity.Mathematics has them

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public static implicit operator float3(Vector3 v) => new float3 { x = v.x, y = v.y, z = v.z };
        public static implicit operator Vector3(float3 f) => new Vector3(f.x, f.y, f.z);
    }

    public struct quaternion
    {
        private Quaternion value;
        public static readonly quaternion identity = new quaternion { value = Quaternion.identity };
        public static quaternion LookRotationSafe(float3 forward, float3 up) => new quaternion { value = Quaternion.LookRotation(forward, up) };
        public static implicit operator Quaternion(quaternion q) => q.value;
    }
}
