/*
 * Wraps a Java DataModel object, inherits Common's constants, and forwards a value lookup, record
 * insertion and two Context-based saves to Java over JNI. Each operation has three parts: a
 * managed method that marshals arguments and invokes the Java method, a static n_ callback, and a
 * lazily built delegate. The callback and delegate let Java calls reach a managed subclass that
 * overrides the method. String arguments become JNI local references that are released in finally
 * blocks.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace TW.Com.Cyberio.Twpaylib {
	[global::Android.Runtime.Register ("tw/com/cyberio/twpaylib/DataModel", DoNotGenerateAcw=true)]
	public class DataModel : global::TW.Com.Cyberio.Twpaylib.Common {

		[Register ("TAG")]
		public const string Tag = (string)"DataModel";
		/// <summary>
		/// The new modifier hides Common.class_ref, so this handle names the DataModel Java class
		/// instead.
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
		/// Wraps an existing Java DataModel without creating a new one; ownership follows transfer.
		/// </summary>
		protected DataModel (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe DataModel () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object exists, so construction stops
			// here.
			if (Handle != IntPtr.Zero)
				return;

			JniObjectReference __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

#pragma warning disable 0169
		/// <summary>
		/// Cached callback delegate; it stays null until the handler getter first runs.
		/// </summary>
		static Delegate cb_getValueByFullTagID_Ljava_lang_String_;
#pragma warning restore 0169

		/// <summary>
		/// The Register attribute on GetValueByFullTagID names this getter. It builds the delegate
		/// once and reuses it on later calls.
		/// </summary>
		static Delegate GetGetValueByFullTagID_Ljava_lang_String_Handler ()
		{
			if (cb_getValueByFullTagID_Ljava_lang_String_ == null)
				cb_getValueByFullTagID_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetValueByFullTagID_Ljava_lang_String_);
			return cb_getValueByFullTagID_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point for calls from Java. It resolves the managed peer without taking ownership
		/// of the borrowed references, converts the argument, and calls the virtual method so an
		/// override runs. The returned string goes back to Java as a new local reference.
		/// </summary>
		static IntPtr n_GetValueByFullTagID_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_full_tagid)
		{
			global::TW.Com.Cyberio.Twpaylib.DataModel __this = global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.DataModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string full_tagid = JNIEnv.GetString (native_full_tagid, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.GetValueByFullTagID (full_tagid));
		}

		[Register ("getValueByFullTagID", "(Ljava/lang/String;)Ljava/lang/String;", "GetGetValueByFullTagID_Ljava_lang_String_Handler")]
		public virtual unsafe string GetValueByFullTagID (string full_tagid)
		{
			// This Java string is a local reference owned by this method; finally releases it even
			// if the call throws.
			IntPtr native_full_tagid = JNIEnv.NewString (full_tagid);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_full_tagid);
				// The method is found by its JNI name and signature, which must match the Java
				// declaration exactly.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("getValueByFullTagID.(Ljava/lang/String;)Ljava/lang/String;", this, __args);
				// TransferLocalRef lets GetString release the returned reference after copying it;
				// a null Java result yields null.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_full_tagid);
			}
		}

#pragma warning disable 0169
		static Delegate cb_insertRecord_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_;
#pragma warning restore 0169

		static Delegate GetInsertRecord_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Handler ()
		{
			if (cb_insertRecord_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_ == null)
				cb_insertRecord_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, int, IntPtr>) n_InsertRecord_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_);
			return cb_insertRecord_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_;
		}

		/// <summary>
		/// DoNotTransfer is used because Java still owns the argument references; length arrives as
		/// a plain int and is passed on unchanged.
		/// </summary>
		static void n_InsertRecord_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parent_tagid, IntPtr native_tagid, int length, IntPtr native_value)
		{
			global::TW.Com.Cyberio.Twpaylib.DataModel __this = global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.DataModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string parent_tagid = JNIEnv.GetString (native_parent_tagid, JniHandleOwnership.DoNotTransfer);
			string tagid = JNIEnv.GetString (native_tagid, JniHandleOwnership.DoNotTransfer);
			string value = JNIEnv.GetString (native_value, JniHandleOwnership.DoNotTransfer);
			__this.InsertRecord (parent_tagid, tagid, length, value);
		}

		[Register ("insertRecord", "(Ljava/lang/String;Ljava/lang/String;ILjava/lang/String;)V", "GetInsertRecord_Ljava_lang_String_Ljava_lang_String_ILjava_lang_String_Handler")]
		public virtual unsafe void InsertRecord (string parent_tagid, string tagid, int length, string value)
		{
			// Three local references are created here and each is deleted in finally once the call
			// returns or throws.
			IntPtr native_parent_tagid = JNIEnv.NewString (parent_tagid);
			IntPtr native_tagid = JNIEnv.NewString (tagid);
			IntPtr native_value = JNIEnv.NewString (value);
			try {
				// Slot order must match the Java signature. For example, InsertRecord(p, t, 2, v)
				// fills slot 0 with p, slot 1 with t, slot 2 with the int 2 and slot 3 with v.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (native_parent_tagid);
				__args [1] = new JniArgumentValue (native_tagid);
				__args [2] = new JniArgumentValue (length);
				__args [3] = new JniArgumentValue (native_value);
				_members.InstanceMethods.InvokeVirtualVoidMethod ("insertRecord.(Ljava/lang/String;Ljava/lang/String;ILjava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_parent_tagid);
				JNIEnv.DeleteLocalRef (native_tagid);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

#pragma warning disable 0169
		static Delegate cb_saveTWQRPJsonFile_Landroid_content_Context_;
#pragma warning restore 0169

		static Delegate GetSaveTWQRPJsonFile_Landroid_content_Context_Handler ()
		{
			if (cb_saveTWQRPJsonFile_Landroid_content_Context_ == null)
				cb_saveTWQRPJsonFile_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SaveTWQRPJsonFile_Landroid_content_Context_);
			return cb_saveTWQRPJsonFile_Landroid_content_Context_;
		}

		static void n_SaveTWQRPJsonFile_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context)
		{
			global::TW.Com.Cyberio.Twpaylib.DataModel __this = global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.DataModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Context peer is looked up without ownership transfer, because the reference
			// belongs to the Java caller.
			global::Android.Content.Context context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			__this.SaveTWQRPJsonFile (context);
		}

		[Register ("saveTWQRPJsonFile", "(Landroid/content/Context;)V", "GetSaveTWQRPJsonFile_Landroid_content_Context_Handler")]
		public virtual unsafe void SaveTWQRPJsonFile (global::Android.Content.Context context)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null context is sent as a null Java reference; what the Java method does with it
			// is decided on the Java side.
			__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod ("saveTWQRPJsonFile.(Landroid/content/Context;)V", this, __args);
			// Keeps the context peer reachable until the JNI call has returned, so its handle
			// stays valid during the call.
			GC.KeepAlive (context);
		}

#pragma warning disable 0169
		static Delegate cb_saveToJsonFile_Landroid_content_Context_;
#pragma warning restore 0169

		static Delegate GetSaveToJsonFile_Landroid_content_Context_Handler ()
		{
			if (cb_saveToJsonFile_Landroid_content_Context_ == null)
				cb_saveToJsonFile_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SaveToJsonFile_Landroid_content_Context_);
			return cb_saveToJsonFile_Landroid_content_Context_;
		}

		static void n_SaveToJsonFile_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context)
		{
			global::TW.Com.Cyberio.Twpaylib.DataModel __this = global::Java.Lang.Object.GetObject<global::TW.Com.Cyberio.Twpaylib.DataModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Context context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			__this.SaveToJsonFile (context);
		}

		/// <summary>
		/// Marshals exactly as SaveTWQRPJsonFile does but invokes saveToJsonFile; the Java side
		/// decides what gets written.
		/// </summary>
		[Register ("saveToJsonFile", "(Landroid/content/Context;)V", "GetSaveToJsonFile_Landroid_content_Context_Handler")]
		public virtual unsafe void SaveToJsonFile (global::Android.Content.Context context)
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null context is sent as a null Java reference.
			__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod ("saveToJsonFile.(Landroid/content/Context;)V", this, __args);
			// Holds context alive until after the invoke completes.
			GC.KeepAlive (context);
		}

		/// <summary>
		/// Separate peer table for DataModel, so lookups resolve against this Java class rather
		/// than Common.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("tw/com/cyberio/twpaylib/DataModel", typeof (DataModel));
	}
}
