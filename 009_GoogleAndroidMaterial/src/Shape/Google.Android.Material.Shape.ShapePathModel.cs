/*
 * Exposes the Java class com.google.android.material.shape.ShapePathModel to C# as a subclass of
 * ShapeAppearanceModel, with setters for each corner and edge treatment that forward across JNI.
 * On the outgoing path, a public Set method puts each treatment's Java handle (zero for null) into
 * a stack-allocated argument block and invokes the Java method through the static _members table,
 * keeping the managed arguments alive until the call returns. On the incoming path, the handler
 * getter named in each RegisterAttribute returns a cached delegate, so Java can call a static n_
 * method. That method maps the raw handles back to managed objects and calls the virtual Set
 * method, so a C# override runs. The only state is those cached delegates and _members, which
 * every lookup depends on.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Google.Android.Material.Shape {

	/// <summary>
	/// Binds this managed type to the JNI class name given here; DoNotGenerateAcw=true means no
	/// Java callable wrapper is emitted for this type, because the Java class already exists and is
	/// bound here rather than defined.
	/// </summary>
	[global::Android.Runtime.RegisterAttribute ("com/google/android/material/shape/ShapePathModel", DoNotGenerateAcw=true)]
	public class ShapePathModel : global::Google.Android.Material.Shape.ShapeAppearanceModel {
		/// <summary>
		/// The new modifier hides the base class's class_ref, so code in this type gets the handle
		/// of the ShapePathModel Java class rather than the ShapeAppearanceModel one; C# runs the
		/// static _members initializer before any static member is read, so the handle is ready on
		/// first use.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returning this type's own table makes instance method lookups for this object resolve
		/// against the ShapePathModel Java class.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the Java.Lang.Object runtime which Java class and
		/// managed type this binding stands for, so it can tell a plain ShapePathModel apart from a
		/// managed subclass of it.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Pairs with ThresholdClass: the managed type recorded in _members,
		/// typeof(ShapePathModel).
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object instead of creating one: javaReference is its JNI handle,
		/// and transfer says whether the wrapper takes ownership of that reference or leaves it
		/// with the caller (DoNotTransfer). The runtime uses this constructor when it must build a
		/// managed peer for a Java ShapePathModel passed across JNI.
		/// </summary>
		protected ShapePathModel (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached callback delegate for setAllCorners; it stays null until the getter below first
		/// runs, and the static field then keeps it referenced so it cannot be collected while Java
		/// may still call through it.
		/// </summary>
		static Delegate? cb_setAllCorners_Lcom_google_android_material_shape_CornerTreatment_;
#pragma warning disable 0169
		/// <summary>
		/// The RegisterAttribute on SetAllCorners names this getter as its third argument; when a
		/// managed subclass overrides SetAllCorners, the runtime calls it by that name while
		/// registering native methods for the subclass's Java peer.
		/// </summary>
		static Delegate GetSetAllCorners_Lcom_google_android_material_shape_CornerTreatment_Handler ()
		{
			// Created on first request only; CreateDelegate wraps n_SetAllCorners for exception
			// handling at the JNI boundary, and the _JniMarshal_PPL_V cast fixes the shape to two
			// pointers (JNI environment, receiver), one object handle and a void return, matching
			// the n_ method's parameters.
			if (cb_setAllCorners_Lcom_google_android_material_shape_CornerTreatment_ is null)
				cb_setAllCorners_Lcom_google_android_material_shape_CornerTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetAllCorners_Lcom_google_android_material_shape_CornerTreatment_);
			return cb_setAllCorners_Lcom_google_android_material_shape_CornerTreatment_;
		}

		/// <summary>
		/// Java reaches this when setAllCorners runs on an object whose managed type overrides
		/// SetAllCorners: jnienv is the calling thread's JNI environment, native__this the Java
		/// receiver, native_cornerTreatment the argument, or zero for a Java null.
		/// </summary>
		static void n_SetAllCorners_Lcom_google_android_material_shape_CornerTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_cornerTreatment)
		{
			// DoNotTransfer because these references belong to the JNI call frame and the wrapper
			// must not release them; GetObject returns the managed peer for the receiver, and the
			// ! only silences the nullable warning.
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// A zero handle yields null here, so a Java null arrives unchanged in the managed
			// call; the ! on the next line adds no runtime check.
			global::Google.Android.Material.Shape.CornerTreatment? cornerTreatment = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_cornerTreatment, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Calling through the virtual method is what makes a managed override of SetAllCorners
			// run when Java code invokes setAllCorners.
			__this.SetAllCorners (cornerTreatment!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setAllCorners' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.CornerTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setAllCorners", "(Lcom/google/android/material/shape/CornerTreatment;)V", "GetSetAllCorners_Lcom_google_android_material_shape_CornerTreatment_Handler")]
		public virtual unsafe void SetAllCorners (global::Google.Android.Material.Shape.CornerTreatment? cornerTreatment)
		{
			// The finally block makes the KeepAlive call run even when the Java method throws and
			// the exception surfaces here.
			try {
				// One argument slot on the stack, so a call allocates nothing on the heap; the
				// block lives only until this method returns, after the synchronous JNI call.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Passes the wrapped Java reference; a null treatment becomes IntPtr.Zero, which
				// Java receives as null, so validation of null is left to the Java method.
				__args [0] = new JniArgumentValue ((cornerTreatment is null) ? IntPtr.Zero : ((global::Java.Lang.Object) cornerTreatment).Handle);
				// The lookup key is the Java method name, a dot, then its JNI descriptor:
				// (Lcom/google/android/material/shape/CornerTreatment;)V reads as one
				// CornerTreatment argument and a void return. _members resolves the method ID for
				// this key, and the key must match the Java method exactly or the lookup fails at
				// run time; the call dispatches virtually, so a Java override of setAllCorners is
				// honoured.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setAllCorners.(Lcom/google/android/material/shape/CornerTreatment;)V", this, __args);
			} finally {
				// Keeps cornerTreatment reachable until the Java call has returned; without it the
				// wrapper could be finalized during the call and its handle released while Java
				// still uses it.
				global::System.GC.KeepAlive (cornerTreatment);
			}
		}

		/// <summary>
		/// Cached callback delegate for setAllEdges, filled on first use by the getter below and
		/// then held for as long as the type stays loaded.
		/// </summary>
		static Delegate? cb_setAllEdges_Lcom_google_android_material_shape_EdgeTreatment_;
#pragma warning disable 0169
		/// <summary>
		/// Named by the RegisterAttribute on SetAllEdges, so the runtime can fetch the native entry
		/// point when a managed subclass overrides that method.
		/// </summary>
		static Delegate GetSetAllEdges_Lcom_google_android_material_shape_EdgeTreatment_Handler ()
		{
			// Same lazy pattern as for setAllCorners, with the same one-handle, void-returning
			// delegate shape, here bound to n_SetAllEdges.
			if (cb_setAllEdges_Lcom_google_android_material_shape_EdgeTreatment_ is null)
				cb_setAllEdges_Lcom_google_android_material_shape_EdgeTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetAllEdges_Lcom_google_android_material_shape_EdgeTreatment_);
			return cb_setAllEdges_Lcom_google_android_material_shape_EdgeTreatment_;
		}

		/// <summary>
		/// Incoming path for setAllEdges; native_edgeTreatment is the Java EdgeTreatment handle, or
		/// zero for null.
		/// </summary>
		static void n_SetAllEdges_Lcom_google_android_material_shape_EdgeTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_edgeTreatment)
		{
			// Receiver lookup without taking ownership, as in the other incoming callbacks.
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Maps the edge handle to its managed EdgeTreatment wrapper; zero gives null.
			global::Google.Android.Material.Shape.EdgeTreatment? edgeTreatment = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_edgeTreatment, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Virtual dispatch, so a C# override of SetAllEdges runs.
			__this.SetAllEdges (edgeTreatment!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setAllEdges' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.EdgeTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setAllEdges", "(Lcom/google/android/material/shape/EdgeTreatment;)V", "GetSetAllEdges_Lcom_google_android_material_shape_EdgeTreatment_Handler")]
		public virtual unsafe void SetAllEdges (global::Google.Android.Material.Shape.EdgeTreatment? edgeTreatment)
		{
			// The finally block keeps edgeTreatment alive across the call even when the Java
			// method throws.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Java null stands for a null edgeTreatment; otherwise the wrapper's Handle is
				// passed.
				__args [0] = new JniArgumentValue ((edgeTreatment is null) ? IntPtr.Zero : ((global::Java.Lang.Object) edgeTreatment).Handle);
				// The descriptor (Lcom/google/android/material/shape/EdgeTreatment;)V differs from
				// the corner setters only in the argument class; changing either half of the key
				// breaks the method lookup.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setAllEdges.(Lcom/google/android/material/shape/EdgeTreatment;)V", this, __args);
			} finally {
				// Holds the edge wrapper until Java is done with its handle.
				global::System.GC.KeepAlive (edgeTreatment);
			}
		}

		/// <summary>
		/// Delegate cache for the setBottomEdge callback.
		/// </summary>
		static Delegate? cb_setBottomEdge_Lcom_google_android_material_shape_EdgeTreatment_;
#pragma warning disable 0169
		/// <summary>
		/// Getter referenced by name from the RegisterAttribute on SetBottomEdge.
		/// </summary>
		static Delegate GetSetBottomEdge_Lcom_google_android_material_shape_EdgeTreatment_Handler ()
		{
			// Built once around n_SetBottomEdge with the single-handle delegate shape.
			if (cb_setBottomEdge_Lcom_google_android_material_shape_EdgeTreatment_ is null)
				cb_setBottomEdge_Lcom_google_android_material_shape_EdgeTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetBottomEdge_Lcom_google_android_material_shape_EdgeTreatment_);
			return cb_setBottomEdge_Lcom_google_android_material_shape_EdgeTreatment_;
		}

		/// <summary>
		/// Java-to-managed bridge for setBottomEdge; native_bottomEdge carries the one
		/// EdgeTreatment argument.
		/// </summary>
		static void n_SetBottomEdge_Lcom_google_android_material_shape_EdgeTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bottomEdge)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Zero handle maps to a null bottomEdge.
			global::Google.Android.Material.Shape.EdgeTreatment? bottomEdge = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_bottomEdge, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Forwards to the virtual SetBottomEdge so overrides take effect.
			__this.SetBottomEdge (bottomEdge!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setBottomEdge' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.EdgeTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setBottomEdge", "(Lcom/google/android/material/shape/EdgeTreatment;)V", "GetSetBottomEdge_Lcom_google_android_material_shape_EdgeTreatment_Handler")]
		public virtual unsafe void SetBottomEdge (global::Google.Android.Material.Shape.EdgeTreatment? bottomEdge)
		{
			// try/finally guards the KeepAlive below against an exception from the Java side.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Null or the Java handle of bottomEdge, as the JNI argument.
				__args [0] = new JniArgumentValue ((bottomEdge is null) ? IntPtr.Zero : ((global::Java.Lang.Object) bottomEdge).Handle);
				// Calls setBottomEdge with a single EdgeTreatment and void return; the string must
				// track the Java signature exactly.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setBottomEdge.(Lcom/google/android/material/shape/EdgeTreatment;)V", this, __args);
			} finally {
				// Keeps bottomEdge reachable until the JNI call completes.
				global::System.GC.KeepAlive (bottomEdge);
			}
		}

		/// <summary>
		/// Delegate cache for setBottomLeftCorner, filled lazily.
		/// </summary>
		static Delegate? cb_setBottomLeftCorner_Lcom_google_android_material_shape_CornerTreatment_;
#pragma warning disable 0169
		static Delegate GetSetBottomLeftCorner_Lcom_google_android_material_shape_CornerTreatment_Handler ()
		{
			// Created on first request only, wrapping n_SetBottomLeftCorner.
			if (cb_setBottomLeftCorner_Lcom_google_android_material_shape_CornerTreatment_ is null)
				cb_setBottomLeftCorner_Lcom_google_android_material_shape_CornerTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetBottomLeftCorner_Lcom_google_android_material_shape_CornerTreatment_);
			return cb_setBottomLeftCorner_Lcom_google_android_material_shape_CornerTreatment_;
		}

		/// <summary>
		/// Entry from Java for setBottomLeftCorner; native_bottomLeftCorner is the CornerTreatment
		/// handle or zero.
		/// </summary>
		static void n_SetBottomLeftCorner_Lcom_google_android_material_shape_CornerTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bottomLeftCorner)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// A Java null becomes a null bottomLeftCorner here.
			global::Google.Android.Material.Shape.CornerTreatment? bottomLeftCorner = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_bottomLeftCorner, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Virtual call, so a managed override of SetBottomLeftCorner receives the corner.
			__this.SetBottomLeftCorner (bottomLeftCorner!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setBottomLeftCorner' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.CornerTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setBottomLeftCorner", "(Lcom/google/android/material/shape/CornerTreatment;)V", "GetSetBottomLeftCorner_Lcom_google_android_material_shape_CornerTreatment_Handler")]
		public virtual unsafe void SetBottomLeftCorner (global::Google.Android.Material.Shape.CornerTreatment? bottomLeftCorner)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Null maps to IntPtr.Zero; otherwise the wrapper's Java handle is passed.
				__args [0] = new JniArgumentValue ((bottomLeftCorner is null) ? IntPtr.Zero : ((global::Java.Lang.Object) bottomLeftCorner).Handle);
				// One CornerTreatment in, void out; resolved and called virtually through
				// _members.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setBottomLeftCorner.(Lcom/google/android/material/shape/CornerTreatment;)V", this, __args);
			} finally {
				// Prevents collection of the corner wrapper while Java uses its handle.
				global::System.GC.KeepAlive (bottomLeftCorner);
			}
		}

		/// <summary>
		/// Delegate cache for setBottomRightCorner.
		/// </summary>
		static Delegate? cb_setBottomRightCorner_Lcom_google_android_material_shape_CornerTreatment_;
#pragma warning disable 0169
		static Delegate GetSetBottomRightCorner_Lcom_google_android_material_shape_CornerTreatment_Handler ()
		{
			// Lazily wraps n_SetBottomRightCorner using the one-handle delegate shape.
			if (cb_setBottomRightCorner_Lcom_google_android_material_shape_CornerTreatment_ is null)
				cb_setBottomRightCorner_Lcom_google_android_material_shape_CornerTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetBottomRightCorner_Lcom_google_android_material_shape_CornerTreatment_);
			return cb_setBottomRightCorner_Lcom_google_android_material_shape_CornerTreatment_;
		}

		/// <summary>
		/// Callback Java invokes for setBottomRightCorner on managed subclasses.
		/// </summary>
		static void n_SetBottomRightCorner_Lcom_google_android_material_shape_CornerTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bottomRightCorner)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Maps the corner handle to a managed wrapper, or null for zero.
			global::Google.Android.Material.Shape.CornerTreatment? bottomRightCorner = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_bottomRightCorner, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Virtual dispatch into SetBottomRightCorner.
			__this.SetBottomRightCorner (bottomRightCorner!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setBottomRightCorner' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.CornerTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setBottomRightCorner", "(Lcom/google/android/material/shape/CornerTreatment;)V", "GetSetBottomRightCorner_Lcom_google_android_material_shape_CornerTreatment_Handler")]
		public virtual unsafe void SetBottomRightCorner (global::Google.Android.Material.Shape.CornerTreatment? bottomRightCorner)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Passes the corner's Java reference, or zero for null.
				__args [0] = new JniArgumentValue ((bottomRightCorner is null) ? IntPtr.Zero : ((global::Java.Lang.Object) bottomRightCorner).Handle);
				// Descriptor takes one CornerTreatment and returns void; keep it in step with the
				// Java method.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setBottomRightCorner.(Lcom/google/android/material/shape/CornerTreatment;)V", this, __args);
			} finally {
				// Holds bottomRightCorner until the Java call returns.
				global::System.GC.KeepAlive (bottomRightCorner);
			}
		}

		/// <summary>
		/// Delegate cache for the four-argument setCornerTreatments callback.
		/// </summary>
		static Delegate? cb_setCornerTreatments_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_;
#pragma warning disable 0169
		/// <summary>
		/// Named in the RegisterAttribute on SetCornerTreatments; the long name spells out all four
		/// CornerTreatment parameters.
		/// </summary>
		static Delegate GetSetCornerTreatments_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Handler ()
		{
			// The _JniMarshal_PPLLLL_V cast matches n_SetCornerTreatments: JNI environment and
			// receiver, then four object handles, void return.
			if (cb_setCornerTreatments_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_ is null)
				cb_setCornerTreatments_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLL_V) n_SetCornerTreatments_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_);
			return cb_setCornerTreatments_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_;
		}

		/// <summary>
		/// Receives four corner handles in Java's parameter order: top-left, top-right,
		/// bottom-right, bottom-left, clockwise from the top-left.
		/// </summary>
		static void n_SetCornerTreatments_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_topLeftCorner, IntPtr native_topRightCorner, IntPtr native_bottomRightCorner, IntPtr native_bottomLeftCorner)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Each of the four handles is mapped on its own; any one may be zero and becomes null
			// without affecting the others.
			global::Google.Android.Material.Shape.CornerTreatment? topLeftCorner = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_topLeftCorner, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.Shape.CornerTreatment? topRightCorner = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_topRightCorner, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.Shape.CornerTreatment? bottomRightCorner = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_bottomRightCorner, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.Shape.CornerTreatment? bottomLeftCorner = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_bottomLeftCorner, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Arguments go through in the same clockwise order they arrived, so each corner keeps
			// its position.
			__this.SetCornerTreatments (topLeftCorner!, topRightCorner!, bottomRightCorner!, bottomLeftCorner!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setCornerTreatments' and count(parameter)=4 and parameter[1][@type='com.google.android.material.shape.CornerTreatment'] and parameter[2][@type='com.google.android.material.shape.CornerTreatment'] and parameter[3][@type='com.google.android.material.shape.CornerTreatment'] and parameter[4][@type='com.google.android.material.shape.CornerTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setCornerTreatments", "(Lcom/google/android/material/shape/CornerTreatment;Lcom/google/android/material/shape/CornerTreatment;Lcom/google/android/material/shape/CornerTreatment;Lcom/google/android/material/shape/CornerTreatment;)V", "GetSetCornerTreatments_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Lcom_google_android_material_shape_CornerTreatment_Handler")]
		public virtual unsafe void SetCornerTreatments (global::Google.Android.Material.Shape.CornerTreatment? topLeftCorner, global::Google.Android.Material.Shape.CornerTreatment? topRightCorner, global::Google.Android.Material.Shape.CornerTreatment? bottomRightCorner, global::Google.Android.Material.Shape.CornerTreatment? bottomLeftCorner)
		{
			try {
				// Four slots, one per corner, filled below in the Java parameter order.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				// Slot 0 is top-left; for example, with only topLeftCorner null, slot 0 holds
				// IntPtr.Zero and slots 1 to 3 hold the other handles.
				__args [0] = new JniArgumentValue ((topLeftCorner is null) ? IntPtr.Zero : ((global::Java.Lang.Object) topLeftCorner).Handle);
				__args [1] = new JniArgumentValue ((topRightCorner is null) ? IntPtr.Zero : ((global::Java.Lang.Object) topRightCorner).Handle);
				// Slot 2 is bottom-right, not bottom-left; swapping slots 2 and 3 would still
				// compile but would apply each treatment to the wrong corner.
				__args [2] = new JniArgumentValue ((bottomRightCorner is null) ? IntPtr.Zero : ((global::Java.Lang.Object) bottomRightCorner).Handle);
				// Slot 3 closes the clockwise order with bottom-left.
				__args [3] = new JniArgumentValue ((bottomLeftCorner is null) ? IntPtr.Zero : ((global::Java.Lang.Object) bottomLeftCorner).Handle);
				// The descriptor lists four CornerTreatment entries and a void return, matching
				// the four slots filled above.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setCornerTreatments.(Lcom/google/android/material/shape/CornerTreatment;Lcom/google/android/material/shape/CornerTreatment;Lcom/google/android/material/shape/CornerTreatment;Lcom/google/android/material/shape/CornerTreatment;)V", this, __args);
			} finally {
				// Each of the four wrappers is kept alive separately, so none can be finalized
				// before Java has read every handle.
				global::System.GC.KeepAlive (topLeftCorner);
				global::System.GC.KeepAlive (topRightCorner);
				global::System.GC.KeepAlive (bottomRightCorner);
				global::System.GC.KeepAlive (bottomLeftCorner);
			}
		}

		/// <summary>
		/// Delegate cache for the four-argument setEdgeTreatments callback.
		/// </summary>
		static Delegate? cb_setEdgeTreatments_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_;
#pragma warning disable 0169
		static Delegate GetSetEdgeTreatments_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Handler ()
		{
			// Lazily creates the four-handle delegate for n_SetEdgeTreatments, with the same shape
			// as for the corner version.
			if (cb_setEdgeTreatments_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_ is null)
				cb_setEdgeTreatments_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLL_V) n_SetEdgeTreatments_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_);
			return cb_setEdgeTreatments_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_;
		}

		/// <summary>
		/// Receives edges in the order left, top, right, bottom, which is not the clockwise corner
		/// order above.
		/// </summary>
		static void n_SetEdgeTreatments_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_leftEdge, IntPtr native_topEdge, IntPtr native_rightEdge, IntPtr native_bottomEdge)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Each edge handle maps independently; zero becomes null.
			global::Google.Android.Material.Shape.EdgeTreatment? leftEdge = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_leftEdge, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.Shape.EdgeTreatment? topEdge = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_topEdge, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.Shape.EdgeTreatment? rightEdge = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_rightEdge, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.Shape.EdgeTreatment? bottomEdge = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_bottomEdge, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Passes the edges on in the order received, so the managed override sees left, top,
			// right, bottom.
			__this.SetEdgeTreatments (leftEdge!, topEdge!, rightEdge!, bottomEdge!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setEdgeTreatments' and count(parameter)=4 and parameter[1][@type='com.google.android.material.shape.EdgeTreatment'] and parameter[2][@type='com.google.android.material.shape.EdgeTreatment'] and parameter[3][@type='com.google.android.material.shape.EdgeTreatment'] and parameter[4][@type='com.google.android.material.shape.EdgeTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setEdgeTreatments", "(Lcom/google/android/material/shape/EdgeTreatment;Lcom/google/android/material/shape/EdgeTreatment;Lcom/google/android/material/shape/EdgeTreatment;Lcom/google/android/material/shape/EdgeTreatment;)V", "GetSetEdgeTreatments_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Lcom_google_android_material_shape_EdgeTreatment_Handler")]
		public virtual unsafe void SetEdgeTreatments (global::Google.Android.Material.Shape.EdgeTreatment? leftEdge, global::Google.Android.Material.Shape.EdgeTreatment? topEdge, global::Google.Android.Material.Shape.EdgeTreatment? rightEdge, global::Google.Android.Material.Shape.EdgeTreatment? bottomEdge)
		{
			try {
				// Four argument slots, in the edge order left, top, right, bottom.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				// Slot 0 is the left edge; for example, SetEdgeTreatments(a, null, b, null) fills
				// slots with a's handle, zero, b's handle, zero.
				__args [0] = new JniArgumentValue ((leftEdge is null) ? IntPtr.Zero : ((global::Java.Lang.Object) leftEdge).Handle);
				__args [1] = new JniArgumentValue ((topEdge is null) ? IntPtr.Zero : ((global::Java.Lang.Object) topEdge).Handle);
				__args [2] = new JniArgumentValue ((rightEdge is null) ? IntPtr.Zero : ((global::Java.Lang.Object) rightEdge).Handle);
				// Slot 3 is the bottom edge; this order must match the Java parameter list or
				// edges land on the wrong side.
				__args [3] = new JniArgumentValue ((bottomEdge is null) ? IntPtr.Zero : ((global::Java.Lang.Object) bottomEdge).Handle);
				// Four EdgeTreatment entries and a void return in the descriptor, matching the
				// slots.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setEdgeTreatments.(Lcom/google/android/material/shape/EdgeTreatment;Lcom/google/android/material/shape/EdgeTreatment;Lcom/google/android/material/shape/EdgeTreatment;Lcom/google/android/material/shape/EdgeTreatment;)V", this, __args);
			} finally {
				// Keeps all four edge wrappers alive until the Java call has returned.
				global::System.GC.KeepAlive (leftEdge);
				global::System.GC.KeepAlive (topEdge);
				global::System.GC.KeepAlive (rightEdge);
				global::System.GC.KeepAlive (bottomEdge);
			}
		}

		/// <summary>
		/// Delegate cache for setLeftEdge.
		/// </summary>
		static Delegate? cb_setLeftEdge_Lcom_google_android_material_shape_EdgeTreatment_;
#pragma warning disable 0169
		static Delegate GetSetLeftEdge_Lcom_google_android_material_shape_EdgeTreatment_Handler ()
		{
			// Built once, wrapping n_SetLeftEdge.
			if (cb_setLeftEdge_Lcom_google_android_material_shape_EdgeTreatment_ is null)
				cb_setLeftEdge_Lcom_google_android_material_shape_EdgeTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetLeftEdge_Lcom_google_android_material_shape_EdgeTreatment_);
			return cb_setLeftEdge_Lcom_google_android_material_shape_EdgeTreatment_;
		}

		/// <summary>
		/// Java-to-managed bridge for setLeftEdge, with one EdgeTreatment handle.
		/// </summary>
		static void n_SetLeftEdge_Lcom_google_android_material_shape_EdgeTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_leftEdge)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Zero maps to a null leftEdge.
			global::Google.Android.Material.Shape.EdgeTreatment? leftEdge = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_leftEdge, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Virtual dispatch to SetLeftEdge.
			__this.SetLeftEdge (leftEdge!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setLeftEdge' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.EdgeTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setLeftEdge", "(Lcom/google/android/material/shape/EdgeTreatment;)V", "GetSetLeftEdge_Lcom_google_android_material_shape_EdgeTreatment_Handler")]
		public virtual unsafe void SetLeftEdge (global::Google.Android.Material.Shape.EdgeTreatment? leftEdge)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Zero for null, otherwise the Java handle of leftEdge.
				__args [0] = new JniArgumentValue ((leftEdge is null) ? IntPtr.Zero : ((global::Java.Lang.Object) leftEdge).Handle);
				// One EdgeTreatment in, void out.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setLeftEdge.(Lcom/google/android/material/shape/EdgeTreatment;)V", this, __args);
			} finally {
				// Keeps leftEdge alive across the call.
				global::System.GC.KeepAlive (leftEdge);
			}
		}

		/// <summary>
		/// Delegate cache for setRightEdge.
		/// </summary>
		static Delegate? cb_setRightEdge_Lcom_google_android_material_shape_EdgeTreatment_;
#pragma warning disable 0169
		static Delegate GetSetRightEdge_Lcom_google_android_material_shape_EdgeTreatment_Handler ()
		{
			// Built once, wrapping n_SetRightEdge.
			if (cb_setRightEdge_Lcom_google_android_material_shape_EdgeTreatment_ is null)
				cb_setRightEdge_Lcom_google_android_material_shape_EdgeTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetRightEdge_Lcom_google_android_material_shape_EdgeTreatment_);
			return cb_setRightEdge_Lcom_google_android_material_shape_EdgeTreatment_;
		}

		/// <summary>
		/// Incoming callback for setRightEdge.
		/// </summary>
		static void n_SetRightEdge_Lcom_google_android_material_shape_EdgeTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_rightEdge)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Maps native_rightEdge to its wrapper, or null.
			global::Google.Android.Material.Shape.EdgeTreatment? rightEdge = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_rightEdge, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Reaches any managed override of SetRightEdge.
			__this.SetRightEdge (rightEdge!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setRightEdge' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.EdgeTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setRightEdge", "(Lcom/google/android/material/shape/EdgeTreatment;)V", "GetSetRightEdge_Lcom_google_android_material_shape_EdgeTreatment_Handler")]
		public virtual unsafe void SetRightEdge (global::Google.Android.Material.Shape.EdgeTreatment? rightEdge)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Java null or the rightEdge handle.
				__args [0] = new JniArgumentValue ((rightEdge is null) ? IntPtr.Zero : ((global::Java.Lang.Object) rightEdge).Handle);
				// Resolved by name and descriptor through _members, then called virtually.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setRightEdge.(Lcom/google/android/material/shape/EdgeTreatment;)V", this, __args);
			} finally {
				// Keeps rightEdge reachable until Java returns.
				global::System.GC.KeepAlive (rightEdge);
			}
		}

		/// <summary>
		/// Delegate cache for setTopEdge.
		/// </summary>
		static Delegate? cb_setTopEdge_Lcom_google_android_material_shape_EdgeTreatment_;
#pragma warning disable 0169
		static Delegate GetSetTopEdge_Lcom_google_android_material_shape_EdgeTreatment_Handler ()
		{
			// Built once, wrapping n_SetTopEdge.
			if (cb_setTopEdge_Lcom_google_android_material_shape_EdgeTreatment_ is null)
				cb_setTopEdge_Lcom_google_android_material_shape_EdgeTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetTopEdge_Lcom_google_android_material_shape_EdgeTreatment_);
			return cb_setTopEdge_Lcom_google_android_material_shape_EdgeTreatment_;
		}

		/// <summary>
		/// Incoming callback for setTopEdge.
		/// </summary>
		static void n_SetTopEdge_Lcom_google_android_material_shape_EdgeTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_topEdge)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Zero yields a null topEdge.
			global::Google.Android.Material.Shape.EdgeTreatment? topEdge = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.EdgeTreatment> (native_topEdge, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Virtual dispatch to SetTopEdge.
			__this.SetTopEdge (topEdge!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setTopEdge' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.EdgeTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setTopEdge", "(Lcom/google/android/material/shape/EdgeTreatment;)V", "GetSetTopEdge_Lcom_google_android_material_shape_EdgeTreatment_Handler")]
		public virtual unsafe void SetTopEdge (global::Google.Android.Material.Shape.EdgeTreatment? topEdge)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Java null or the handle of topEdge.
				__args [0] = new JniArgumentValue ((topEdge is null) ? IntPtr.Zero : ((global::Java.Lang.Object) topEdge).Handle);
				// One EdgeTreatment argument, void return.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setTopEdge.(Lcom/google/android/material/shape/EdgeTreatment;)V", this, __args);
			} finally {
				// Keeps topEdge alive across the JNI call.
				global::System.GC.KeepAlive (topEdge);
			}
		}

		/// <summary>
		/// Delegate cache for setTopLeftCorner.
		/// </summary>
		static Delegate? cb_setTopLeftCorner_Lcom_google_android_material_shape_CornerTreatment_;
#pragma warning disable 0169
		static Delegate GetSetTopLeftCorner_Lcom_google_android_material_shape_CornerTreatment_Handler ()
		{
			// Built once, wrapping n_SetTopLeftCorner.
			if (cb_setTopLeftCorner_Lcom_google_android_material_shape_CornerTreatment_ is null)
				cb_setTopLeftCorner_Lcom_google_android_material_shape_CornerTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetTopLeftCorner_Lcom_google_android_material_shape_CornerTreatment_);
			return cb_setTopLeftCorner_Lcom_google_android_material_shape_CornerTreatment_;
		}

		/// <summary>
		/// Incoming callback for setTopLeftCorner.
		/// </summary>
		static void n_SetTopLeftCorner_Lcom_google_android_material_shape_CornerTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_topLeftCorner)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Maps the corner handle, or null for zero.
			global::Google.Android.Material.Shape.CornerTreatment? topLeftCorner = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_topLeftCorner, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Virtual dispatch to SetTopLeftCorner.
			__this.SetTopLeftCorner (topLeftCorner!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setTopLeftCorner' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.CornerTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setTopLeftCorner", "(Lcom/google/android/material/shape/CornerTreatment;)V", "GetSetTopLeftCorner_Lcom_google_android_material_shape_CornerTreatment_Handler")]
		public virtual unsafe void SetTopLeftCorner (global::Google.Android.Material.Shape.CornerTreatment? topLeftCorner)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Java null or the topLeftCorner handle.
				__args [0] = new JniArgumentValue ((topLeftCorner is null) ? IntPtr.Zero : ((global::Java.Lang.Object) topLeftCorner).Handle);
				// One CornerTreatment argument, void return.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setTopLeftCorner.(Lcom/google/android/material/shape/CornerTreatment;)V", this, __args);
			} finally {
				// Keeps topLeftCorner alive until the call returns.
				global::System.GC.KeepAlive (topLeftCorner);
			}
		}

		/// <summary>
		/// Delegate cache for setTopRightCorner.
		/// </summary>
		static Delegate? cb_setTopRightCorner_Lcom_google_android_material_shape_CornerTreatment_;
#pragma warning disable 0169
		static Delegate GetSetTopRightCorner_Lcom_google_android_material_shape_CornerTreatment_Handler ()
		{
			// Built once, wrapping n_SetTopRightCorner.
			if (cb_setTopRightCorner_Lcom_google_android_material_shape_CornerTreatment_ is null)
				cb_setTopRightCorner_Lcom_google_android_material_shape_CornerTreatment_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetTopRightCorner_Lcom_google_android_material_shape_CornerTreatment_);
			return cb_setTopRightCorner_Lcom_google_android_material_shape_CornerTreatment_;
		}

		/// <summary>
		/// Incoming callback for setTopRightCorner.
		/// </summary>
		static void n_SetTopRightCorner_Lcom_google_android_material_shape_CornerTreatment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_topRightCorner)
		{
			global::Google.Android.Material.Shape.ShapePathModel __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.ShapePathModel> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// Maps the corner handle, or null for zero.
			global::Google.Android.Material.Shape.CornerTreatment? topRightCorner = global::Java.Lang.Object.GetObject<global::Google.Android.Material.Shape.CornerTreatment> (native_topRightCorner, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Virtual dispatch to SetTopRightCorner.
			__this.SetTopRightCorner (topRightCorner!);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.material.shape']/class[@name='ShapePathModel']/method[@name='setTopRightCorner' and count(parameter)=1 and parameter[1][@type='com.google.android.material.shape.CornerTreatment']]"
		[global::Android.Runtime.RegisterAttribute ("setTopRightCorner", "(Lcom/google/android/material/shape/CornerTreatment;)V", "GetSetTopRightCorner_Lcom_google_android_material_shape_CornerTreatment_Handler")]
		public virtual unsafe void SetTopRightCorner (global::Google.Android.Material.Shape.CornerTreatment? topRightCorner)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Java null or the topRightCorner handle.
				__args [0] = new JniArgumentValue ((topRightCorner is null) ? IntPtr.Zero : ((global::Java.Lang.Object) topRightCorner).Handle);
				// One CornerTreatment argument, void return.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("setTopRightCorner.(Lcom/google/android/material/shape/CornerTreatment;)V", this, __args);
			} finally {
				// Keeps topRightCorner alive until the call returns.
				global::System.GC.KeepAlive (topRightCorner);
			}
		}

		/// <summary>
		/// The one per-type table that every call and handle above goes through; it ties the JNI
		/// class name to typeof(ShapePathModel). Because it is static readonly, it is created once
		/// during type initialization, and the class name must match the Java class or every lookup
		/// fails.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/shape/ShapePathModel", typeof (ShapePathModel));
	}
}
