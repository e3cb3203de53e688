/*
 * Wraps a Java EmvcoModel that is constructed from an Android Context and offers lookups over its
 * records. A tag ID maps to an int index, an index maps to an EmvcoTag, and a tag ID also maps
 * directly to an EmvcoTag. Returned Java objects come back as managed EmvcoTag peers. Each lookup
 * also has a callback path so calls from Java reach managed overrides.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace TW.Com.Cyberio.Twpaylib {
	[global::Android.Runtime.Register ("tw/com/cyberio/twpaylib/EmvcoModel", DoNotGenerateAcw=true)]
	public class EmvcoModel : global::TW.Com.Cyberio.Twpaylib.Common {

		[Register ("TAG")]
		public const string Tag = (string)"EmvcoModel";
		/// <summary>
		/// Hides the base class_ref so it refers to the EmvcoModel Java class.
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

		protected EmvcoModel (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Unlike Common, the Java constructor takes a Context argument.
		/// </summary>
		[Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe EmvcoModel (global::Android.Content.Context context) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null context is passed to Java as a null reference.
			__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			JniObjectReference __o = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;)V", GetType (), __args);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;)V", this, __args);
			// Keeps context alive until FinishCreateInstance has returned.
			GC.KeepAlive (context);
		}

#pragma warning disable 0169
		/// <summary>
		/// Cached callback delegate, built on first request by the getter below.
		/// </summary>
		static Delegate cb_getIndexByTagID_Ljava_lang_String_;
#pragma warning restore 0169

		static Delegate GetGetIndexByTagID_Ljava_lang_String_Handler ()
		{
			if (cb_getIndexByTagID_Ljava_lang_String_ == null)
				cb_getIndexByTagID_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, int>) n_GetIndexByTagID_Ljava_lang_String_);
			return cb_getIndexByTagID_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the borrowed tag string and calls the virtual method; the int result goes back
		/// to Java unchanged.
		/// </summary>
		static int n_GetIndexByTagID_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_tag_id)
		{
			global::TW.Com.Cyberio.Twpaylib.EmvcoModel __this = global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.EmvcoModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string tag_id = JNIEnv.GetString (native_tag_id, JniHandleOwnership.DoNotTransfer);
			int __ret = __this.GetIndexByTagID (tag_id);
			return __ret;
		}

		[Register ("getIndexByTagID", "(Ljava/lang/String;)I", "GetGetIndexByTagID_Ljava_lang_String_Handler")]
		public virtual unsafe int GetIndexByTagID (string tag_id)
		{
			IntPtr native_tag_id = JNIEnv.NewString (tag_id);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_tag_id);
				// The Java int is returned as is; which value means an unknown tag is decided by
				// the Java method.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("getIndexByTagID.(Ljava/lang/String;)I", this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_tag_id);
			}
		}

#pragma warning disable 0169
		static Delegate cb_getRecordByIndex_I;
#pragma warning restore 0169

		static Delegate GetGetRecordByIndex_IHandler ()
		{
			if (cb_getRecordByIndex_I == null)
				cb_getRecordByIndex_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr>) n_GetRecordByIndex_I);
			return cb_getRecordByIndex_I;
		}

		/// <summary>
		/// The index arrives as a primitive int, so only the peer needs resolving.
		/// </summary>
		static IntPtr n_GetRecordByIndex_I (IntPtr jnienv, IntPtr native__this, int record_index)
		{
			global::TW.Com.Cyberio.Twpaylib.EmvcoModel __this = global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.EmvcoModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle gives Java a new local reference to the returned EmvcoTag, or a
			// null reference when the result is null.
			return JNIEnv.ToLocalJniHandle (__this.GetRecordByIndex (record_index));
		}

		[Register ("getRecordByIndex", "(I)Ltw/com/cyberio/twpaylib/EmvcoTag;", "GetGetRecordByIndex_IHandler")]
		public virtual unsafe global::TW.Com.Cyberio.Twpaylib.EmvcoTag GetRecordByIndex (int record_index)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// The index is passed to Java unchanged, without being checked here.
			__args [0] = new JniArgumentValue (record_index);
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("getRecordByIndex.(I)Ltw/com/cyberio/twpaylib/EmvcoTag;", this, __args);
			// GetObject reuses an existing peer for the same Java object or creates an EmvcoTag
			// wrapper, then releases the local reference; a null result gives null.
			return global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.EmvcoTag> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

#pragma warning disable 0169
		static Delegate cb_getRecordByTagID_Ljava_lang_String_;
#pragma warning restore 0169

		static Delegate GetGetRecordByTagID_Ljava_lang_String_Handler ()
		{
			if (cb_getRecordByTagID_Ljava_lang_String_ == null)
				cb_getRecordByTagID_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetRecordByTagID_Ljava_lang_String_);
			return cb_getRecordByTagID_Ljava_lang_String_;
		}

		static IntPtr n_GetRecordByTagID_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_tag_id)
		{
			global::TW.Com.Cyberio.Twpaylib.EmvcoModel __this = global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.EmvcoModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string tag_id = JNIEnv.GetString (native_tag_id, JniHandleOwnership.DoNotTransfer);
			// The looked-up record is returned to Java as a new local reference.
			return JNIEnv.ToLocalJniHandle (__this.GetRecordByTagID (tag_id));
		}

		[Register ("getRecordByTagID", "(Ljava/lang/String;)Ltw/com/cyberio/twpaylib/EmvcoTag;", "GetGetRecordByTagID_Ljava_lang_String_Handler")]
		public virtual unsafe global::TW.Com.Cyberio.Twpaylib.EmvcoTag GetRecordByTagID (string tag_id)
		{
			// A local string reference is created for the tag ID and always deleted in finally.
			IntPtr native_tag_id = JNIEnv.NewString (tag_id);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_tag_id);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("getRecordByTagID.(Ljava/lang/String;)Ltw/com/cyberio/twpaylib/EmvcoTag;", this, __args);
				// Same peer lookup as GetRecordByIndex; a null result gives null.
				return global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.EmvcoTag> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_tag_id);
			}
		}

		/// <summary>
		/// Peer table for EmvcoModel; the JNI lookups above resolve against this class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("tw/com/cyberio/twpaylib/EmvcoModel", typeof (EmvcoModel));
	}
}
