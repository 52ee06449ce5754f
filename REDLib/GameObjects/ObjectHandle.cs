/*
 * Wraps a 16-bit object handle in a value type that converts from an int and to a ushort without a
 * cast. Equality, hashing and text all use the ushort alone, so two handles with the same number
 * are equal.
 */
using System;

namespace REDLib.GameObjects
{
    /// <summary>An object's 2-byte handle; it takes an int or a ushort and reads as either (callers use both).</summary>
    public readonly struct ObjectHandle : IEquatable<ObjectHandle>
    {
        private readonly ushort Value;

        public ObjectHandle(ushort value)
        {
            Value = value;
        }

        /// <summary>
        /// The cast keeps the low 16 bits in the default unchecked context, so 65537 becomes 1 and
        /// -1 becomes 65535.
        /// </summary>
        public static implicit operator ObjectHandle(int value) => new ObjectHandle((ushort)value);
        public static implicit operator ushort(ObjectHandle handle) => handle.Value;

        public static bool operator ==(ObjectHandle a, ObjectHandle b) => a.Value == b.Value;
        public static bool operator !=(ObjectHandle a, ObjectHandle b) => a.Value != b.Value;

        public bool Equals(ObjectHandle other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ObjectHandle other && Equals(other);
        public override int GetHashCode() => Value;
        public override string ToString() => Value.ToString();
    }
}
