/*
 * Exposes a Java class to .NET through JNI. The string constants mirror Java static fields with
 * the same registered names. The constructor creates a Java instance and binds it to this managed
 * peer. The other classes in the namespace derive from it and repeat the same pattern, each with
 * its own peer-member table.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace TW.Com.Cyberio.Twpaylib {
	[global::Android.Runtime.Register ("tw/com/cyberio/twpaylib/Common", DoNotGenerateAcw=true)]
	public class Common : global::Java.Lang.Object {

		/// <summary>
		/// Const values are copied into calling code at build time, so changing the Java field also
		/// requires changing this literal.
		/// </summary>
		[Register ("EMVCO_JSON_FILE")]
		public const string EmvcoJsonFile = (string)"emvco.json";

		[Register ("EMVCO_JSON_ROOT_KEY")]
		public const string EmvcoJsonRootKey = (string)"emvco";

		[Register ("PARSED_JSON_FILE")]
		public const string ParsedJsonFile = (string)"parse_result.json";

		[Register ("PARSED_JSON_ROOT_KEY")]
		public const string ParsedJsonRootKey = (string)"parse_result";

		[Register ("TWQRP_JSON_FILE")]
		public const string TwqrpJsonFile = (string)"twqrp.json";
		/// <summary>
		/// Handle of the Java class, looked up through the _members table below.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer tells the runtime whether this peer takes
		/// ownership of that reference.
		/// </summary>
		protected Common (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe Common () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a handle is already set, the Java object already exists, so no second one is
			// created.
			if (Handle != IntPtr.Zero)
				return;

			// Passing GetType() lets a managed subclass get its own Java class; SetHandle takes
			// ownership of the local reference before FinishCreateInstance runs the no-argument
			// constructor.
			JniObjectReference __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Peer-member table keyed to the Java class name; every handle and method lookup in this
		/// class goes through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("tw/com/cyberio/twpaylib/Common", typeof (Common));
	}
}
