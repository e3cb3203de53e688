/*
 * Wraps a Java EmvcoTag that is built from an org.json JSONObject; the EmvcoModel lookups return
 * instances of this type.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace TW.Com.Cyberio.Twpaylib {
	[global::Android.Runtime.Register ("tw/com/cyberio/twpaylib/EmvcoTag", DoNotGenerateAcw=true)]
	public class EmvcoTag : global::TW.Com.Cyberio.Twpaylib.Common {

		[Register ("TAG")]
		public const string Tag = (string)"EmvcoTag";
		internal new static IntPtr class_ref {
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
		/// Wraps an existing Java EmvcoTag, as GetObject does when a lookup returns one.
		/// </summary>
		protected EmvcoTag (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// The only public constructor requires a JSONObject.
		/// </summary>
		[Register (".ctor", "(Lorg/json/JSONObject;)V", "")]
		public unsafe EmvcoTag (global::Org.Json.JSONObject dict) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null dict is passed to Java as a null reference.
			__args [0] = new JniArgumentValue ((dict == null) ? IntPtr.Zero : ((global::Java.Lang.Object) dict).Handle);
			JniObjectReference __o = _members.InstanceMethods.StartCreateInstance ("(Lorg/json/JSONObject;)V", GetType (), __args);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Lorg/json/JSONObject;)V", this, __args);
			// Keeps the JSONObject peer alive until the Java constructor has finished.
			GC.KeepAlive (dict);
		}

		/// <summary>
		/// Peer table for EmvcoTag, used both for construction and for class_ref.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("tw/com/cyberio/twpaylib/EmvcoTag", typeof (EmvcoTag));
	}
}
