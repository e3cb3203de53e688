// Stand-in for Mono.Android's JNI layer (Android.Runtime, Java.Interop, Java.Lang.Object): one handle table and a reflection "JVM".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef }

    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    public static class JNIEnv
    {
        static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        static long last;

        internal static IntPtr Add(object value)
        {
            lock (objects)
            {
                var handle = (IntPtr)(++last);
                objects[handle] = value;
                return handle;
            }
        }

        internal static object Find(IntPtr handle)
        {
            lock (objects) return handle == IntPtr.Zero ? null : objects[handle];
        }

        internal static IntPtr ToHandle(object value) => value == null ? IntPtr.Zero : value is Java.Lang.Object o ? o.Handle : Add(value);

        public static IntPtr NewString(string value) => ToHandle(value);

        public static string GetString(IntPtr handle, JniHandleOwnership transfer)
        {
            var value = (string)Find(handle);
            if (transfer != JniHandleOwnership.DoNotTransfer) DeleteLocalRef(handle);
            return value;
        }

        public static void DeleteLocalRef(IntPtr handle)
        {
            // Only string entries are removed; JNI DeleteLocalRef frees any local reference, but
            // here other handles stay in the table.
            lock (objects) if (handle != IntPtr.Zero && objects[handle] is string) objects.Remove(handle);
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// The delegate comes back unchanged, while Mono.Android wraps it so that managed
        /// exceptions are marshalled back to Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class => (TResult)instance;
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Empty body; Mono.Android updates the resource id fields of referenced libraries here.
        /// </summary>
        public static void UpdateIdValues() { }
    }

    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }
}

namespace Java.Interop
{
    using Android.Runtime;

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public readonly struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }
    }

    public readonly struct JniArgumentValue
    {
        readonly IntPtr l;
        readonly int i;
        public JniArgumentValue(IntPtr value) { l = value; i = 0; }
        public JniArgumentValue(int value) { l = IntPtr.Zero; i = value; }
        internal object Read(char kind) => kind == 'L' ? JNIEnv.Find(l) : kind == 'Z' ? i != 0 : (object)i;
    }

    public class JniPeerType
    {
        internal JniPeerType(Type javaType) { JavaType = javaType; PeerReference = new JniObjectReference(JNIEnv.Add(javaType)); }
        internal Type JavaType { get; }
        public JniObjectReference PeerReference { get; }
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            // The JNI type name is resolved as a managed type in the stub assembly, with slashes
            // turned to dots, where Mono.Android looks the class up in the JVM.
            JniPeerType = new JniPeerType(typeof(JniPeerMembers).Assembly.GetType(jniPeerTypeName.Replace('/', '.'), true));
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(JniPeerType.JavaType);
        }
        public JniPeerType JniPeerType { get; }
        public Type ManagedPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
    }

    public unsafe class JniInstanceMethods
    {
        readonly Type type;
        internal JniInstanceMethods(Type type) { this.type = type; }

        static string Sig(Type t) => t == typeof(void) ? "V" : t == typeof(int) ? "I" : t == typeof(bool) ? "Z" : t == typeof(long) ? "J"
            : "L" + (t == typeof(string) ? "java/lang/String" : t.Namespace.ToLowerInvariant().Replace('.', '/') + "/" + t.Name) + ";";

        static string Sig(MethodBase m) => "(" + string.Concat(m.GetParameters().Select(p => Sig(p.ParameterType))) + ")" + Sig((m as MethodInfo)?.ReturnType ?? typeof(void));

        static object[] Read(string signature, JniArgumentValue* args)
        {
            var values = new List<object>();
            for (int k = 1; signature[k] != ')'; k++)
            {
                values.Add(args[values.Count].Read(signature[k]));
                if (signature[k] == 'L') k = signature.IndexOf(';', k);
            }
            return values.ToArray();
        }

        static object Invoke(MethodBase m, object target, object[] args)
        {
            try
            {
                return m is ConstructorInfo c ? c.Invoke(args) : m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }
        }

        object Call(string encodedMember, Java.Lang.Object self, JniArgumentValue* args)
        {
            int dot = encodedMember.IndexOf('.');
            string name = encodedMember.Substring(0, dot), signature = encodedMember.Substring(dot + 1);
            var target = JNIEnv.Find(self.Handle);
            var method = target.GetType().GetMethods().First(m => m.Name == name && Sig(m) == signature);
            return Invoke(method, target, Read(signature, args));
        }

        public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* args)
        {
            var ctor = type.GetConstructors().First(c => Sig(c) == constructorSignature);
            return new JniObjectReference(JNIEnv.ToHandle(Invoke(ctor, null, Read(constructorSignature, args))));
        }

        /// <summary>
        /// Empty body, since StartCreateInstance has already run the whole constructor; in
        /// Java.Interop the object is only allocated first and its constructor runs here.
        /// </summary>
        public void FinishCreateInstance(string constructorSignature, Java.Lang.Object self, JniArgumentValue* args) { }

        public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* args) => new JniObjectReference(JNIEnv.ToHandle(Call(encodedMember, self, args)));

        public void InvokeVirtualVoidMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* args) => Call(encodedMember, self, args);

        public int InvokeVirtualInt32Method(string encodedMember, Java.Lang.Object self, JniArgumentValue* args) => (int)Call(encodedMember, self, args);
    }
}

namespace Java.Lang
{
    using Android.Runtime;

    public class Object : IJavaObject, IDisposable
    {
        static readonly Dictionary<IntPtr, Object> peers = new Dictionary<IntPtr, Object>();

        public Object()
        {
            SetHandle(JNIEnv.Add(this), JniHandleOwnership.DoNotTransfer);
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero) SetHandle(handle, transfer);
        }

        public IntPtr Handle { get; private set; }

        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual System.Type ThresholdType => GetType();

        /// <summary>
        /// The ownership argument is ignored; Mono.Android turns a transferred local reference into
        /// a global one and deletes the local one.
        /// </summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
            lock (peers) peers[value] = this;
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            if (handle == IntPtr.Zero) return null;
            lock (peers) if (peers.TryGetValue(handle, out var peer) && peer is T bound) return bound;
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle, transfer }, null);
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => GetObject<T>(handle, transfer);

        /// <summary>
        /// Empty body; Mono.Android's Dispose releases the global reference and unregisters the
        /// peer, while here the peer and its handle stay in both tables.
        /// </summary>
        public void Dispose() { }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}
