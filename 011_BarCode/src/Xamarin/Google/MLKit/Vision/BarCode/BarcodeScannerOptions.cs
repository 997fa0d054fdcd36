/*
 * Wraps the Java BarcodeScannerOptions class and its Builder as managed peers, and supplies
 * IBarcodeScannerInvoker, which forwards IBarcodeScanner calls to a Java object implementing the
 * BarcodeScanner interface. Calls from managed code pack arguments into JNI values, invoke the
 * Java method by name-plus-descriptor or by a cached method id, and wrap the returned local
 * reference with TransferLocalRef so the managed wrapper owns it. Calls from Java come in through
 * the static n_* callbacks. The handler named in each Register attribute builds these callbacks
 * once and caches them in a static cb_* field; each callback looks up the managed peer without
 * taking over the borrowed handle, calls the virtual member, and returns a fresh local reference.
 * Builder setters return a Builder so calls chain, and Build yields the options object that
 * BarcodeScanning.GetClient accepts.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Xamarin.Google.MLKit.Vision.BarCode {
	
	
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/class[@name='BarcodeScannerOptions']"
	[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/BarcodeScannerOptions", DoNotGenerateAcw=true)]
	public class BarcodeScannerOptions : global::Java.Lang.Object
	{
		/// <summary>
		/// Peer table keyed by the exact JNI class name; the class handle, the threshold values and
		/// every Invoke* call below resolve through it, so a mismatched name breaks all of them.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/BarcodeScannerOptions", typeof (BarcodeScannerOptions));
	
		/// <summary>
		/// Hides the base class_ref with this class's own JNI class handle, taken from the peer
		/// table rather than looked up per call.
		/// </summary>
		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Hands the base Java.Lang.Object machinery this type's peer table, so its Invoke* helpers
		/// resolve members against BarcodeScannerOptions rather than java.lang.Object.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType report this binding's own Java class and managed type,
		/// which the base class compares against the runtime instance.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// With no public constructor, instances only come from wrapping an existing Java handle;
		/// TransferLocalRef makes the wrapper take over and release a local reference, while
		/// DoNotTransfer leaves the caller's reference alone.
		/// </summary>
		protected BarcodeScannerOptions (IntPtr a, global::Android.Runtime.JniHandleOwnership b) : base (a, b) {}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/class[@name='BarcodeScannerOptions']/method[@name='zza' and count(parameter)=0]"
		[global::Android.Runtime.Register ("zza", "()I", "")]
		public unsafe int Zza ()
		{
			// The id is the Java method name joined with a dot to its JNI descriptor; "()I" means
			// no parameters and an int result, and the peer table uses this whole string to find
			// and cache the method id.
			const string __id = "zza.()I";
			// A nonvirtual call always runs this class's Java implementation even if the object is
			// a subclass; null is passed because the method takes no arguments.
			return _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/class[@name='BarcodeScannerOptions']/method[@name='zzb' and count(parameter)=0]"
		[global::Android.Runtime.Register ("zzb", "()Ljava/util/concurrent/Executor;", "")]
		public unsafe global::Java.Util.Concurrent.IExecutor Zzb ()
		{
			const string __id = "zzb.()Ljava/util/concurrent/Executor;";
			// The Java result arrives as a local reference; TransferLocalRef lets GetObject take
			// it over, reusing an existing managed peer for that object or creating an IExecutor
			// wrapper.
			return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.IExecutor> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/class[@name='BarcodeScannerOptions$Builder']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/BarcodeScannerOptions$Builder", DoNotGenerateAcw=true)]
		public class Builder : global::Java.Lang.Object
		{
			/// <summary>
			/// A separate peer table is needed because the nested Java class has its own JNI name,
			/// with $Builder appended to the outer name.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/BarcodeScannerOptions$Builder", typeof (Builder));
	
			internal static new IntPtr class_ref {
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
			/// Builders are likewise only obtained by wrapping an existing Java handle; no public
			/// constructor is shown.
			/// </summary>
			protected Builder (IntPtr a, global::Android.Runtime.JniHandleOwnership b) : base (a, b) {}

			/// <summary>
			/// Holds the Java-to-managed delegate for build; null until GetBuildHandler first runs,
			/// then reused for every later request.
			/// </summary>
			static Delegate? cb_build;
#pragma warning disable 0169

			/// <summary>
			/// The third Register argument names GetBuildHandler, which the runtime calls to get
			/// the native callback, so a managed subclass that overrides Build can be reached when
			/// Java calls build.
			/// </summary>
			[global::Android.Runtime.Register ("build", "()Lcom/google/mlkit/vision/barcode/BarcodeScannerOptions;", "GetBuildHandler")]
			public virtual unsafe global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions? Build ()
			{
				// Descriptor "()L...;" means no parameters and an object result of type
				// BarcodeScannerOptions.
				const string __id = "build.()Lcom/google/mlkit/vision/barcode/BarcodeScannerOptions;";
				// Virtual dispatch lets a Java subclass's build run; the returned local reference
				// is handed to the wrapper via TransferLocalRef.
				return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
#pragma warning restore 0169

			/// <summary>
			/// Creates the wrapped delegate only on the first call, then returns the cached
			/// instance.
			/// </summary>
			static Delegate GetBuildHandler ()
			{
				if (cb_build == null)
					cb_build = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_Build);
				return cb_build;
			}

			/// <summary>
			/// Entry point when Java invokes build on an object with a managed peer; native__this
			/// is borrowed from the Java caller, hence DoNotTransfer, and the ! asserts a peer is
			/// found.
			/// </summary>
			static IntPtr n_Build (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
				// Build's result is turned into a new local reference, which is what the JNI
				// caller expects as its return value.
				return JNIEnv.ToLocalJniHandle (__this.Build ());
			}

			/// <summary>
			/// Cache for the setBarcodeFormats callback, filled lazily by the handler below.
			/// </summary>
			static Delegate? cb_setBarcodeFormats_IarrayI;
#pragma warning disable 0169
			static Delegate GetSetBarcodeFormats_IarrayIHandler ()
			{
				if (cb_setBarcodeFormats_IarrayI == null)
					cb_setBarcodeFormats_IarrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIL_L) n_SetBarcodeFormats_IarrayI);
				return cb_setBarcodeFormats_IarrayI;
			}

			/// <summary>
			/// Converts the Java int[] into a managed array, runs the managed SetBarcodeFormats,
			/// then copies that array back into the Java array so any changes the override made are
			/// seen by the Java caller.
			/// </summary>
			static IntPtr n_SetBarcodeFormats_IarrayI (IntPtr jnienv, IntPtr native__this, int a, IntPtr native_b)
			{
				global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
				// A null Java array gives a null b here, which also skips the copy-back below.
				int[]? b = (int[]?) global::Android.Runtime.JNIEnv.GetArray (native_b, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (int));
				IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.SetBarcodeFormats (a, b));
				if (b != null)
					global::Android.Runtime.JNIEnv.CopyArray (b, native_b);
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// With params, SetBarcodeFormats(x, y, z) puts x in a and [y, z] in b; a call with
			/// only x passes an empty array, not null, so Java receives a zero-length int[].
			/// </summary>
			[global::Android.Runtime.Register ("setBarcodeFormats", "(I[I)Lcom/google/mlkit/vision/barcode/BarcodeScannerOptions$Builder;", "GetSetBarcodeFormats_IarrayIHandler")]
			public virtual unsafe global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder? SetBarcodeFormats (int a, params int[]? b)
			{
				const string __id = "setBarcodeFormats.(I[I)Lcom/google/mlkit/vision/barcode/BarcodeScannerOptions$Builder;";
				// The managed array is copied into a new Java int[] local reference before the
				// call; the Java side sees that copy, not b itself.
				IntPtr native_b = JNIEnv.NewArray (b);
				try {
					// Two argument slots on the stack, filled in the same order as the descriptor:
					// the int first, then the array handle.
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue (a);
					__args [1] = new JniArgumentValue (native_b);
					// Virtual dispatch so a Java subclass's setBarcodeFormats runs.
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				} finally {
					// Runs even if the Java call throws: the Java array's contents are copied back
					// into b and its local reference deleted so it does not stay in the local
					// reference table.
					if (b != null) {
						global::Android.Runtime.JNIEnv.CopyArray ((IntPtr) native_b, b);
						JNIEnv.DeleteLocalRef (native_b);
					}

					// Keeps b reachable until the native call and copy-back have finished.
					GC.KeepAlive (b);
				}
			}

			/// <summary>
			/// Cache for the setExecutor callback, filled lazily by the handler below.
			/// </summary>
			static Delegate? cb_setExecutor_Ljava_util_concurrent_Executor_;
#pragma warning disable 0169
			static Delegate GetSetExecutor_Ljava_util_concurrent_Executor_Handler ()
			{
				if (cb_setExecutor_Ljava_util_concurrent_Executor_ == null)
					cb_setExecutor_Ljava_util_concurrent_Executor_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_SetExecutor_Ljava_util_concurrent_Executor_);
				return cb_setExecutor_Ljava_util_concurrent_Executor_;
			}

			/// <summary>
			/// Wraps the borrowed executor handle without taking ownership; a zero handle yields a
			/// null a, which is passed to the managed SetExecutor as is.
			/// </summary>
			static IntPtr n_SetExecutor_Ljava_util_concurrent_Executor_ (IntPtr jnienv, IntPtr native__this, IntPtr native_a)
			{
				global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
				global::Java.Util.Concurrent.IExecutor? a = global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.IExecutor> (native_a, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.SetExecutor (a));
			}
#pragma warning restore 0169

			/// <summary>
			/// Passing null sends a Java null; the Builder returned by Java is wrapped as a new or
			/// existing managed peer.
			/// </summary>
			[global::Android.Runtime.Register ("setExecutor", "(Ljava/util/concurrent/Executor;)Lcom/google/mlkit/vision/barcode/BarcodeScannerOptions$Builder;", "GetSetExecutor_Ljava_util_concurrent_Executor_Handler")]
			public virtual unsafe global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder? SetExecutor (global::Java.Util.Concurrent.IExecutor? a)
			{
				const string __id = "setExecutor.(Ljava/util/concurrent/Executor;)Lcom/google/mlkit/vision/barcode/BarcodeScannerOptions$Builder;";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// The cast to Java.Lang.Object reads the Java handle, so a managed IExecutor
					// that does not derive from Java.Lang.Object throws InvalidCastException here.
					__args [0] = new JniArgumentValue (a == null ? IntPtr.Zero : ((global::Java.Lang.Object) a).Handle);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions.Builder> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				} finally {
					// Keeps a alive so its Java handle cannot be released while Java is still
					// using it during the call.
					GC.KeepAlive (a);
				}
			}
		
		}
		
	}
}


namespace Xamarin.Google.MLKit.Vision.BarCode {
	
	
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/interface[@name='BarcodeScanner']"
	[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/BarcodeScanner", DoNotGenerateAcw=true)]
	internal class IBarcodeScannerInvoker : global::Java.Lang.Object, IBarcodeScanner {
		/// <summary>
		/// Peer table for the BarcodeScanner interface; java_class_ref reads the interface class
		/// from it for the type check in Validate.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/BarcodeScanner", typeof (IBarcodeScannerInvoker));

		/// <summary>
		/// Per-instance global reference to the wrapped object's concrete Java class; every method
		/// id below is looked up against it rather than against the interface.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Returns the existing managed peer for the handle or wraps it, with transfer deciding
		/// whether the local reference is taken over.
		/// </summary>
		public static IBarcodeScanner? GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IBarcodeScanner> (handle, transfer);
		}

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Runs inside the base constructor call, so a handle whose object does not implement
		/// BarcodeScanner throws InvalidCastException, naming both classes, before any wrapper
		/// state is set up.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.google.mlkit.vision.barcode.BarcodeScanner"));
			return handle;
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// Reports the concrete class held in class_ref, unlike the bound classes above, which
		/// report their own fixed class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Validate runs on the handle before the base constructor takes it.
		/// </summary>
		public IBarcodeScannerInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass yields a local reference valid only in the current JNI frame; it is
			// promoted to a global reference so class_ref outlives this constructor, then the
			// local one is deleted.
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Static callback caches follow the same lazy pattern as in Builder; the n_* methods find
		/// the managed IBarcodeScanner peer and forward to it.
		/// </summary>
		static Delegate? cb_close;
#pragma warning disable 0169
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Close);
			return cb_close;
		}

		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			__this.Close ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Zero until Close first runs; then the resolved method id is kept for this instance.
		/// </summary>
		IntPtr id_close;
		public unsafe void Close ()
		{

			if (id_close == IntPtr.Zero)
				id_close = JNIEnv.GetMethodID (class_ref, "close", "()V");
			// CallVoidMethod dispatches virtually on the Java object, so the concrete class's
			// close runs.
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_close);
		}

		static Delegate? cb_process_Lcom_google_android_odml_image_MlImage_;
#pragma warning disable 0169
		static Delegate GetProcess_Lcom_google_android_odml_image_MlImage_Handler ()
		{
			if (cb_process_Lcom_google_android_odml_image_MlImage_ == null)
				cb_process_Lcom_google_android_odml_image_MlImage_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Process_Lcom_google_android_odml_image_MlImage_);
			return cb_process_Lcom_google_android_odml_image_MlImage_;
		}

		static IntPtr n_Process_Lcom_google_android_odml_image_MlImage_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.Android.Odml.Image.MlImage? p0 = global::Java.Lang.Object.GetObject<global::Xamarin.Google.Android.Odml.Image.MlImage> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Process (p0));
		}
#pragma warning restore 0169

		/// <summary>
		/// "process" is overloaded in Java, so each overload has its own descriptor and its own
		/// cached id field; sharing one field would call whichever overload was resolved first.
		/// </summary>
		IntPtr id_process_Lcom_google_android_odml_image_MlImage_;
		/// <summary>
		/// The result is a Java Task whose local reference the managed wrapper takes over.
		/// </summary>
		public unsafe global::Android.Gms.Tasks.Task? Process (global::Xamarin.Google.Android.Odml.Image.MlImage? a)
		{
			if (id_process_Lcom_google_android_odml_image_MlImage_ == IntPtr.Zero)
				id_process_Lcom_google_android_odml_image_MlImage_ = JNIEnv.GetMethodID (class_ref, "process", "(Lcom/google/android/odml/image/MlImage;)Lcom/google/android/gms/tasks/Task;");
			JValue* __args = stackalloc JValue [1];
			// JValue wraps the Java handle of a; the array lives on the stack only for this call.
			__args [0] = new JValue (a);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_process_Lcom_google_android_odml_image_MlImage_, __args), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate? cb_process_Lcom_google_mlkit_vision_common_InputImage_;
#pragma warning disable 0169
		static Delegate GetProcess_Lcom_google_mlkit_vision_common_InputImage_Handler ()
		{
			if (cb_process_Lcom_google_mlkit_vision_common_InputImage_ == null)
				cb_process_Lcom_google_mlkit_vision_common_InputImage_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_Process_Lcom_google_mlkit_vision_common_InputImage_);
			return cb_process_Lcom_google_mlkit_vision_common_InputImage_;
		}

		static IntPtr n_Process_Lcom_google_mlkit_vision_common_InputImage_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Common.InputImage? p0 = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Common.InputImage> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Process (p0));
		}
#pragma warning restore 0169

		/// <summary>
		/// Id cache for the InputImage overload, resolved against class_ref on first use.
		/// </summary>
		IntPtr id_process_Lcom_google_mlkit_vision_common_InputImage_;
		public unsafe global::Android.Gms.Tasks.Task? Process (global::Xamarin.Google.MLKit.Vision.Common.InputImage? a)
		{
			if (id_process_Lcom_google_mlkit_vision_common_InputImage_ == IntPtr.Zero)
				id_process_Lcom_google_mlkit_vision_common_InputImage_ = JNIEnv.GetMethodID (class_ref, "process", "(Lcom/google/mlkit/vision/common/InputImage;)Lcom/google/android/gms/tasks/Task;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (a);
			// Same call path as the MlImage overload, differing only in descriptor and argument
			// type.
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_process_Lcom_google_mlkit_vision_common_InputImage_, __args), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate? cb_getDetectorType;
#pragma warning disable 0169
		static Delegate GetGetDetectorTypeHandler ()
		{
			if (cb_getDetectorType == null)
				cb_getDetectorType = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetDetectorType);
			return cb_getDetectorType;
		}

		static int n_GetDetectorType (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!.DetectorType;
		}
#pragma warning restore 0169

		IntPtr id_getDetectorType;
		/// <summary>
		/// Reads getDetectorType on every access; only the method id is cached, not the value.
		/// </summary>
		public unsafe int DetectorType {
			get {
				if (id_getDetectorType == IntPtr.Zero)
					id_getDetectorType = JNIEnv.GetMethodID (class_ref, "getDetectorType", "()I");
				return JNIEnv.CallIntMethod  (((global::Java.Lang.Object) this).Handle, id_getDetectorType);
			}
		}

		static Delegate? cb_process_Landroid_graphics_Bitmap_I;
#pragma warning disable 0169
		static Delegate GetProcess_Landroid_graphics_Bitmap_IHandler ()
		{
			if (cb_process_Landroid_graphics_Bitmap_I == null)
				cb_process_Landroid_graphics_Bitmap_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_L) n_Process_Landroid_graphics_Bitmap_I);
			return cb_process_Landroid_graphics_Bitmap_I;
		}

		static IntPtr n_Process_Landroid_graphics_Bitmap_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
		{
			global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			global::Android.Graphics.Bitmap? p0 = global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Process (p0, p1));
		}
#pragma warning restore 0169

		/// <summary>
		/// Id cache for the Bitmap-plus-int overload.
		/// </summary>
		IntPtr id_process_Landroid_graphics_Bitmap_I;
		public unsafe global::Android.Gms.Tasks.Task? Process (global::Android.Graphics.Bitmap? a, int b)
		{
			if (id_process_Landroid_graphics_Bitmap_I == IntPtr.Zero)
				id_process_Landroid_graphics_Bitmap_I = JNIEnv.GetMethodID (class_ref, "process", "(Landroid/graphics/Bitmap;I)Lcom/google/android/gms/tasks/Task;");
			// Argument order must match "(Landroid/graphics/Bitmap;I)": the object in slot 0, the
			// int in slot 1.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (a);
			__args [1] = new JValue (b);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_process_Landroid_graphics_Bitmap_I, __args), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate? cb_process_Landroid_media_Image_I;
#pragma warning disable 0169
		static Delegate GetProcess_Landroid_media_Image_IHandler ()
		{
			if (cb_process_Landroid_media_Image_I == null)
				cb_process_Landroid_media_Image_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_L) n_Process_Landroid_media_Image_I);
			return cb_process_Landroid_media_Image_I;
		}

		static IntPtr n_Process_Landroid_media_Image_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
		{
			global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			global::Android.Media.Image? p0 = global::Java.Lang.Object.GetObject<global::Android.Media.Image> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Process (p0, p1));
		}
#pragma warning restore 0169

		/// <summary>
		/// Id cache for the Image-plus-int overload; its descriptor differs from the Bitmap
		/// overload only in the first parameter type.
		/// </summary>
		IntPtr id_process_Landroid_media_Image_I;
		public unsafe global::Android.Gms.Tasks.Task? Process (global::Android.Media.Image? a, int b)
		{
			if (id_process_Landroid_media_Image_I == IntPtr.Zero)
				id_process_Landroid_media_Image_I = JNIEnv.GetMethodID (class_ref, "process", "(Landroid/media/Image;I)Lcom/google/android/gms/tasks/Task;");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (a);
			__args [1] = new JValue (b);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_process_Landroid_media_Image_I, __args), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate? cb_process_Landroid_media_Image_ILandroid_graphics_Matrix_;
#pragma warning disable 0169
		static Delegate GetProcess_Landroid_media_Image_ILandroid_graphics_Matrix_Handler ()
		{
			if (cb_process_Landroid_media_Image_ILandroid_graphics_Matrix_ == null)
				cb_process_Landroid_media_Image_ILandroid_graphics_Matrix_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIL_L) n_Process_Landroid_media_Image_ILandroid_graphics_Matrix_);
			return cb_process_Landroid_media_Image_ILandroid_graphics_Matrix_;
		}

		static IntPtr n_Process_Landroid_media_Image_ILandroid_graphics_Matrix_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1, IntPtr native_p2)
		{
			global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			global::Android.Media.Image? p0 = global::Java.Lang.Object.GetObject<global::Android.Media.Image> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Android.Graphics.Matrix? p2 = global::Java.Lang.Object.GetObject<global::Android.Graphics.Matrix> (native_p2, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Process (p0, p1, p2));
		}
#pragma warning restore 0169

		/// <summary>
		/// Id cache for the three-argument Image overload.
		/// </summary>
		IntPtr id_process_Landroid_media_Image_ILandroid_graphics_Matrix_;
		public unsafe global::Android.Gms.Tasks.Task? Process (global::Android.Media.Image? a, int b, global::Android.Graphics.Matrix? c)
		{
			if (id_process_Landroid_media_Image_ILandroid_graphics_Matrix_ == IntPtr.Zero)
				id_process_Landroid_media_Image_ILandroid_graphics_Matrix_ = JNIEnv.GetMethodID (class_ref, "process", "(Landroid/media/Image;ILandroid/graphics/Matrix;)Lcom/google/android/gms/tasks/Task;");
			// Three slots filled in descriptor order: image, int, matrix.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (a);
			__args [1] = new JValue (b);
			__args [2] = new JValue (c);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_process_Landroid_media_Image_ILandroid_graphics_Matrix_, __args), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate? cb_process_Ljava_nio_ByteBuffer_IIII;
#pragma warning disable 0169
		static Delegate GetProcess_Ljava_nio_ByteBuffer_IIIIHandler ()
		{
			if (cb_process_Ljava_nio_ByteBuffer_IIII == null)
				cb_process_Ljava_nio_ByteBuffer_IIII = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIIII_L) n_Process_Ljava_nio_ByteBuffer_IIII);
			return cb_process_Ljava_nio_ByteBuffer_IIII;
		}

		static IntPtr n_Process_Ljava_nio_ByteBuffer_IIII (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1, int p2, int p3, int p4)
		{
			global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			global::Java.Nio.ByteBuffer? p0 = global::Java.Lang.Object.GetObject<global::Java.Nio.ByteBuffer> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Process (p0, p1, p2, p3, p4));
		}
#pragma warning restore 0169

		/// <summary>
		/// Id cache for the ByteBuffer overload with four ints.
		/// </summary>
		IntPtr id_process_Ljava_nio_ByteBuffer_IIII;
		public unsafe global::Android.Gms.Tasks.Task? Process (global::Java.Nio.ByteBuffer? a, int b, int c, int d, int e)
		{
			if (id_process_Ljava_nio_ByteBuffer_IIII == IntPtr.Zero)
				id_process_Ljava_nio_ByteBuffer_IIII = JNIEnv.GetMethodID (class_ref, "process", "(Ljava/nio/ByteBuffer;IIII)Lcom/google/android/gms/tasks/Task;");
			// The four ints go into slots 1 to 4 in the order b, c, d, e; since all are int, a
			// reordering would compile and call Java with the values swapped.
			JValue* __args = stackalloc JValue [5];
			__args [0] = new JValue (a);
			__args [1] = new JValue (b);
			__args [2] = new JValue (c);
			__args [3] = new JValue (d);
			__args [4] = new JValue (e);
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Tasks.Task> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_process_Ljava_nio_ByteBuffer_IIII, __args), JniHandleOwnership.TransferLocalRef);
		}

	}

}
