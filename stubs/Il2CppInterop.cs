// Stand-in for Il2CppInterop and the Il2CppSystem types it wraps: managed objects with a fake
// native pointer, plain collections, and a type registry that only records what was registered.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _next = 0x1000;
        /// <summary>One fake native address per object, as a wrapper's Pointer identifies it.</summary>
        public IntPtr Pointer { get; } = (IntPtr)Interlocked.Add(ref _next, 8);
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
        public T Cast<T>() where T : Il2CppObjectBase => (T)(object)this;
    }
}

namespace Il2CppInterop.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
    public class HideFromIl2CppAttribute : Attribute { }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppReferenceArray<T> : List<T>
    {
        public Il2CppReferenceArray(IEnumerable<T> items) : base(items) { }
        public int Length => Count;
    }

    public class Il2CppStringArray : Il2CppReferenceArray<string>
    {
        public Il2CppStringArray(string[] items) : base(items) { }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        public static readonly HashSet<Type> Registered = new();
        /// <summary>
        /// Only adds the type to Registered; unlike Il2CppInterop, no IL2CPP class is built for it.
        /// </summary>
        public static void RegisterTypeInIl2Cpp<T>() where T : class => Registered.Add(typeof(T));
        public static bool IsTypeRegisteredInIl2Cpp<T>() where T : class => Registered.Contains(typeof(T));
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase { }

    public class Type : Object
    {
        public System.Type Managed { get; }
        public Type(System.Type managed) { Managed = managed; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>
    /// A managed List here, whereas the real Il2CppSystem list wraps a native IL2CPP object.
    /// </summary>
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List() { }
        public List(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
    }

    public class HashSet<T> : System.Collections.Generic.HashSet<T> { }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }
}
