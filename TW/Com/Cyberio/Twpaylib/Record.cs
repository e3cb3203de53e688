/*
 * Wraps a Java Record with two constructors. One takes no arguments; the other takes the same
 * parent tag ID, tag ID, length and value that DataModel.InsertRecord sends. Apart from
 * construction, it adds only the TAG constant to Common.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace TW.Com.Cyberio.Twpaylib {
	[global::Android.Runtime.Register ("tw/com/cyberio/twpaylib/Record", DoNotGenerateAcw=true)]
	public class Record : global::TW.Com.Cyberio.Twpaylib.Common {

		[Register ("TAG")]
		public const string Tag = (string)"Record";
		/// <summary>
		/// Hides the base class_ref so it resolves the Record Java class.
		/// </summary>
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
		/// Used when Java hands back an existing Record that needs a managed wrapper.
		/// </summary>
		protected Record (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe Record () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			JniObjectReference __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Argument order must match the Java signature: two strings, an int, then a string.
		/// </summary>
		[Register (".ctor", "(Ljava/lang/String;Ljava/lang/String;ILjava/lang/String;)V", "")]
		public unsafe Record (string parent_tagid, string tagid, int length, string value) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object exists, so no strings are
			// allocated and nothing needs releasing.
			if (Handle != IntPtr.Zero)
				return;

			// The three string local references are freed in finally, after FinishCreateInstance,
			// whether construction succeeds or throws.
			IntPtr native_parent_tagid = JNIEnv.NewString (parent_tagid);
			IntPtr native_tagid = JNIEnv.NewString (tagid);
			IntPtr native_value = JNIEnv.NewString (value);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (native_parent_tagid);
				__args [1] = new JniArgumentValue (native_tagid);
				// length is a primitive int, so unlike the strings it needs no local reference or
				// cleanup.
				__args [2] = new JniArgumentValue (length);
				__args [3] = new JniArgumentValue (native_value);
				JniObjectReference __o = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;Ljava/lang/String;ILjava/lang/String;)V", GetType (), __args);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;Ljava/lang/String;ILjava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_parent_tagid);
				JNIEnv.DeleteLocalRef (native_tagid);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		/// <summary>
		/// Peer table for Record, used for construction and class handle lookup.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("tw/com/cyberio/twpaylib/Record", typeof (Record));
	}
}
