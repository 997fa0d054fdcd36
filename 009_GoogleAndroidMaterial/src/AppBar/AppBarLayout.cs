/*
 * Exposes the Java AppBarLayout widget to C# over JNI, together with its nested behaviors, layout
 * parameters, scroll-effect hook and listener interfaces. Calls from C# go through a per-class
 * JniPeerMembers table keyed by each Java method's name and descriptor. Arguments are packed into
 * stack buffers, and object arguments are kept reachable until the Java call returns. Calls from
 * Java into members that a managed subclass overrides arrive at static n_ methods. Their delegates
 * are built lazily by connector methods named in each Register attribute, and each one finds the
 * managed peer and forwards to the C# member. Listener interfaces get Invoker classes, which call
 * Java implementations, and Implementor classes, which turn Java callbacks into C# events; int
 * arrays in nested-scroll calls are copied across and back.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Google.Android.Material.AppBar;

/// <summary>
/// Binds this managed type to the existing Java class named in the attribute. DoNotGenerateAcw
/// means no Java wrapper class is produced for this type itself, so a Java-side subclass exists
/// only when managed code derives from AppBarLayout and overrides members whose connectors are
/// listed below.
/// </summary>
[Register("com/google/android/material/appbar/AppBarLayout", DoNotGenerateAcw=true)]
public class AppBarLayout : global::Android.Widget.LinearLayout
{
	/// <summary>
	/// Per-type table of JNI member lookups keyed by the Java class name. Every property and method
	/// below resolves its Java method through this table using the "name.descriptor" string in its
	/// __id. That string must match the Java method exactly, or the lookup fails when the member is
	/// first used.
	/// </summary>
	static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout", typeof (AppBarLayout));

	/// <summary>
	/// Handle of the Java class object for AppBarLayout, taken from the peer table, so it is
	/// resolved once per type rather than per call. It is internal, so code elsewhere in the
	/// assembly can pass the class to raw JNI calls.
	/// </summary>
	internal static IntPtr class_ref {
		get { return _members.JniPeerType.PeerReference.Handle; }
	}

	/// <summary>
	/// Returns this type's table instead of LinearLayout's, so calls made through the shared
	/// base-class machinery on an AppBarLayout instance resolve members against the AppBarLayout
	/// Java class.
	/// </summary>
	public override global::Java.Interop.JniPeerMembers JniPeerMembers {
		get { return _members; }
	}

	/// <summary>
	/// ThresholdClass and ThresholdType name the Java class and the managed type this binding
	/// corresponds to. The runtime compares an instance's actual type against them to decide
	/// whether a call can be dispatched virtually or must target this class's own Java
	/// implementation.
	/// </summary>
	protected override IntPtr ThresholdClass {
		get { return _members.JniPeerType.PeerReference.Handle; }
	}

	protected override global::System.Type ThresholdType {
		get { return _members.ManagedPeerType; }
	}

	/// <summary>
	/// Wraps a Java object that already exists. The runtime uses this when it surfaces a Java
	/// AppBarLayout to managed code, and transfer says whether the wrapper takes over the JNI
	/// reference or leaves it with the caller.
	/// </summary>
	protected AppBarLayout (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
	{
	}

	/// <summary>
	/// Cached marshalling delegate for Java-to-managed calls of isLifted. It is built on the first
	/// request and reused afterwards, so the runtime receives the same delegate instance every time
	/// it registers the method.
	/// </summary>
	static Delegate cb_isLifted;
#pragma warning disable 0169
	/// <summary>
	/// Named by the third string of the Register attribute on IsLifted. The runtime calls it by
	/// name when it registers native methods for a Java subclass that wraps a managed type
	/// overriding IsLifted, which is why no C# code calls it directly.
	/// </summary>
	static Delegate GetIsLiftedHandler ()
	{
		if (cb_isLifted == null)
			cb_isLifted = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_Z (n_IsLifted));
		return cb_isLifted;
	}

	/// <summary>
	/// Entry point that Java calls for isLifted on such a subclass. GetObject with DoNotTransfer
	/// finds the managed peer for native__this without taking ownership of the reference Java still
	/// holds. The virtual property read then runs the managed override, if there is one.
	/// </summary>
	static bool n_IsLifted (IntPtr jnienv, IntPtr native__this)
	{
		return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.IsLifted;
	}
#pragma warning restore 0169

	/// <summary>
	/// Reads the lifted state from Java on every access; nothing is cached.
	/// InvokeVirtualBooleanMethod dispatches virtually only when the instance's runtime type is
	/// this bound type. For a managed subclass it calls AppBarLayout's own isLifted nonvirtually,
	/// so an override that calls base.IsLifted does not get routed back into itself by Java and
	/// recurse.
	/// </summary>
	public virtual unsafe bool IsLifted {
		[global::Android.Runtime.Register ("isLifted", "()Z", "GetIsLiftedHandler")]
		get {
			// The key is the Java method name followed by its JNI descriptor. "()Z" means no
			// arguments and a boolean result, which is why a null argument pointer is passed
			// below.
			const string __id = "isLifted.()Z";
			try {
				 var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			} finally {
			}
		}
	}

	/// <summary>
	/// The getter and setter of LiftOnScroll each have their own cached delegate and connector,
	/// because Java sees them as two separate methods, isLiftOnScroll and setLiftOnScroll, and
	/// either may be overridden on its own.
	/// </summary>
	static Delegate cb_isLiftOnScroll;
#pragma warning disable 0169
	static Delegate GetIsLiftOnScrollHandler ()
	{
		if (cb_isLiftOnScroll == null)
			cb_isLiftOnScroll = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_Z (n_IsLiftOnScroll));
		return cb_isLiftOnScroll;
	}

	/// <summary>
	/// The null-forgiving operator asserts that the peer lookup returns an instance. The getter is
	/// then read through the managed property, so an override in a C# subclass decides the value
	/// Java receives.
	/// </summary>
	static bool n_IsLiftOnScroll (IntPtr jnienv, IntPtr native__this)
	{
		return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.LiftOnScroll;
	}
#pragma warning restore 0169

	static Delegate cb_setLiftOnScroll_Z;
#pragma warning disable 0169
	static Delegate GetSetLiftOnScroll_ZHandler ()
	{
		if (cb_setLiftOnScroll_Z == null)
			cb_setLiftOnScroll_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_V (n_SetLiftOnScroll_Z));
		return cb_setLiftOnScroll_Z;
	}

	/// <summary>
	/// The boolean arrives already marshalled by the delegate shape this handler was created with.
	/// It is forwarded to the managed setter, so a subclass override of the setter sees writes that
	/// start in Java code too.
	/// </summary>
	static void n_SetLiftOnScroll_Z (IntPtr jnienv, IntPtr native__this, bool liftOnScroll)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.LiftOnScroll = liftOnScroll;
	}
#pragma warning restore 0169

	/// <summary>
	/// Both accessors go to Java each time, and no managed field mirrors the value. A write made
	/// from Java code is therefore visible to the next read here, and the reverse holds as well.
	/// </summary>
	public virtual unsafe bool LiftOnScroll {
		[global::Android.Runtime.Register ("isLiftOnScroll", "()Z", "GetIsLiftOnScrollHandler")]
		get {
			const string __id = "isLiftOnScroll.()Z";
			try {
				 var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			} finally {
			}
		}

		[global::Android.Runtime.Register ("setLiftOnScroll", "(Z)V", "GetSetLiftOnScroll_ZHandler")]
		set {
			const string __id = "setLiftOnScroll.(Z)V";
			try {
				// Arguments live in a stack buffer sized to the Java method's parameter count, one
				// here. The buffer is valid only for the duration of this call, which is all
				// InvokeVirtualVoidMethod needs, since Java copies primitive arguments.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}
	}

	/// <summary>
	/// Connector cache for getLiftOnScrollTargetViewId. It is paired with
	/// cb_setLiftOnScrollTargetViewId_I below, because the property's two accessors are separate
	/// Java methods.
	/// </summary>
	static Delegate cb_getLiftOnScrollTargetViewId;
#pragma warning disable 0169
	static Delegate GetGetLiftOnScrollTargetViewIdHandler ()
	{
		if (cb_getLiftOnScrollTargetViewId == null)
			cb_getLiftOnScrollTargetViewId = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_I (n_GetLiftOnScrollTargetViewId));
		return cb_getLiftOnScrollTargetViewId;
	}

	static int n_GetLiftOnScrollTargetViewId (IntPtr jnienv, IntPtr native__this)
	{
		// Returns the managed property's value as a plain int. A subclass override of the getter
		// is what Java sees when it reads the id.
		return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.LiftOnScrollTargetViewId;
	}
#pragma warning restore 0169

	static Delegate cb_setLiftOnScrollTargetViewId_I;
#pragma warning disable 0169
	static Delegate GetSetLiftOnScrollTargetViewId_IHandler ()
	{
		if (cb_setLiftOnScrollTargetViewId_I == null)
			cb_setLiftOnScrollTargetViewId_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_V (n_SetLiftOnScrollTargetViewId_I));
		return cb_setLiftOnScrollTargetViewId_I;
	}

	static void n_SetLiftOnScrollTargetViewId_I (IntPtr jnienv, IntPtr native__this, int liftOnScrollTargetViewId)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.LiftOnScrollTargetViewId = liftOnScrollTargetViewId;
	}
#pragma warning restore 0169

	/// <summary>
	/// An int view id as used by Android views, passed in both directions without conversion.
	/// SetLiftOnScrollTargetView below passes a view object instead of an id, and how the two
	/// relate is decided by the Java methods.
	/// </summary>
	public virtual unsafe int LiftOnScrollTargetViewId {
		[global::Android.Runtime.Register ("getLiftOnScrollTargetViewId", "()I", "GetGetLiftOnScrollTargetViewIdHandler")]
		get {
			const string __id = "getLiftOnScrollTargetViewId.()I";
			try {
				 var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				return __rm;
			} finally {
			}
		}

		[global::Android.Runtime.Register ("setLiftOnScrollTargetViewId", "(I)V", "GetSetLiftOnScrollTargetViewId_IHandler")]
		set {
			const string __id = "setLiftOnScrollTargetViewId.(I)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}
	}

	/// <summary>
	/// Not virtual, and registered with an empty connector string, so there is no n_ callback and a
	/// managed subclass cannot override it. InvokeNonvirtualInt32Method calls AppBarLayout's own
	/// Java implementation even when the Java object belongs to a subclass.
	/// </summary>
	public unsafe int MinimumHeightForVisibleOverlappingContent {
		[Register ("getMinimumHeightForVisibleOverlappingContent", "()I", "")]
		get {
			const string __id = "getMinimumHeightForVisibleOverlappingContent.()I";
			try {
				 var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, null);
				return __rm;
			} finally {
			}
		}
	}

	/// <summary>
	/// Delegate cache for the getStatusBarForeground callback. Object results need a different
	/// delegate shape from the int and boolean getters above, because the return value is a JNI
	/// reference.
	/// </summary>
	static Delegate cb_getStatusBarForeground;
#pragma warning disable 0169
	static Delegate GetGetStatusBarForegroundHandler ()
	{
		if (cb_getStatusBarForeground == null)
			cb_getStatusBarForeground = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetStatusBarForeground));
		return cb_getStatusBarForeground;
	}

	/// <summary>
	/// Returns an object to Java. ToLocalJniHandle makes a new local reference to the drawable's
	/// Java object, or yields zero for null. Java receives that reference as the method's result,
	/// and JNI frees it when the native frame returns.
	/// </summary>
	static IntPtr n_GetStatusBarForeground (IntPtr jnienv, IntPtr native__this)
	{
		return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.StatusBarForeground);
	}
#pragma warning restore 0169

	static Delegate cb_setStatusBarForeground_Landroid_graphics_drawable_Drawable_;
#pragma warning disable 0169
	static Delegate GetSetStatusBarForeground_Landroid_graphics_drawable_Drawable_Handler ()
	{
		if (cb_setStatusBarForeground_Landroid_graphics_drawable_Drawable_ == null)
			cb_setStatusBarForeground_Landroid_graphics_drawable_Drawable_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_SetStatusBarForeground_Landroid_graphics_drawable_Drawable_));
		return cb_setStatusBarForeground_Landroid_graphics_drawable_Drawable_;
	}

	/// <summary>
	/// Java passes a drawable reference that it still owns, so both peers are looked up with
	/// DoNotTransfer. A null Java argument comes through as a null drawable and is handed to the
	/// setter as is.
	/// </summary>
	static void n_SetStatusBarForeground_Landroid_graphics_drawable_Drawable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_drawable)
	{
		global::Google.Android.Material.AppBar.AppBarLayout __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Android.Graphics.Drawables.Drawable? drawable = global::Java.Lang.Object.GetObject<global::Android.Graphics.Drawables.Drawable> (native_drawable, JniHandleOwnership.DoNotTransfer);
		__this.StatusBarForeground = drawable;
	}
#pragma warning restore 0169

	/// <summary>
	/// Drawable shown behind the status bar area as Java stores it; each access crosses to Java.
	/// The setter accepts null, and the getter can return null.
	/// </summary>
	public virtual unsafe global::Android.Graphics.Drawables.Drawable? StatusBarForeground {
		[global::Android.Runtime.Register ("getStatusBarForeground", "()Landroid/graphics/drawable/Drawable;", "GetGetStatusBarForegroundHandler")]
		get {
			const string __id = "getStatusBarForeground.()Landroid/graphics/drawable/Drawable;";

			try {
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// TransferLocalRef hands the wrapper ownership of the local reference returned by
				// the call, so the reference is released through the wrapper instead of lingering.
				// A null Java result makes GetObject return null.
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.Drawables.Drawable> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		[global::Android.Runtime.Register ("setStatusBarForeground", "(Landroid/graphics/drawable/Drawable;)V", "GetSetStatusBarForeground_Landroid_graphics_drawable_Drawable_Handler")]
		set {
			const string __id = "setStatusBarForeground.(Landroid/graphics/drawable/Drawable;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null drawable is sent as the zero handle, which Java sees as null. Otherwise
				// the drawable's existing JNI handle is passed, without creating a new reference.
				__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the drawable's managed peer reachable until the Java call has returned.
				// Without it, the peer could be finalized and its handle released while Java is
				// still reading the argument.
				GC.KeepAlive (value);
			}
		}
	}

	static Delegate cb_getTargetElevation;
#pragma warning disable 0169
	static Delegate GetGetTargetElevationHandler ()
	{
		if (cb_getTargetElevation == null)
			cb_getTargetElevation = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_F (n_GetTargetElevation));
		return cb_getTargetElevation;
	}

	/// <summary>
	/// Float results travel back to Java unchanged. The managed getter, or its override, supplies
	/// the value.
	/// </summary>
	static float n_GetTargetElevation (IntPtr jnienv, IntPtr native__this)
	{
		return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.TargetElevation;
	}
#pragma warning restore 0169

	static Delegate cb_setTargetElevation_F;
#pragma warning disable 0169
	static Delegate GetSetTargetElevation_FHandler ()
	{
		if (cb_setTargetElevation_F == null)
			cb_setTargetElevation_F = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPF_V (n_SetTargetElevation_F));
		return cb_setTargetElevation_F;
	}

	static void n_SetTargetElevation_F (IntPtr jnienv, IntPtr native__this, float elevation)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.TargetElevation = elevation;
	}
#pragma warning restore 0169

	/// <summary>
	/// The elevation crosses JNI as a Java float in both directions, and the value is passed
	/// through unchanged. Any clamping or unit handling belongs to the Java methods.
	/// </summary>
	public virtual unsafe float TargetElevation {
		[global::Android.Runtime.Register ("getTargetElevation", "()F", "GetGetTargetElevationHandler")]
		get {
			const string __id = "getTargetElevation.()F";
			try {
				 var __rm = _members.InstanceMethods.InvokeVirtualSingleMethod (__id, this, null);
				return __rm;
			} finally {
			}
		}

		[global::Android.Runtime.Register ("setTargetElevation", "(F)V", "GetSetTargetElevation_FHandler")]
		set {
			const string __id = "setTargetElevation.(F)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}
	}

	/// <summary>
	/// Read-only and nonvirtual, like MinimumHeightForVisibleOverlappingContent, with no
	/// Java-to-managed connector. Each read asks Java, so nothing is cached here between reads.
	/// </summary>
	public unsafe int TotalScrollRange {
		[Register ("getTotalScrollRange", "()I", "")]
		get {
			const string __id = "getTotalScrollRange.()I";
			try {
				 var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, null);
				return __rm;
			} finally {
			}
		}
	}

	/// <summary>
	/// Delegate cache for the addLiftOnScrollListener callback, used only when a managed subclass
	/// of AppBarLayout overrides AddLiftOnScrollListener.
	/// </summary>
	static Delegate cb_addLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_;
#pragma warning disable 0169
	static Delegate GetAddLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_Handler ()
	{
		if (cb_addLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_ == null)
			cb_addLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_AddLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_));
		return cb_addLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_;
	}

	/// <summary>
	/// The listener arrives as a Java reference. GetObject returns its existing managed peer when
	/// there is one, such as an ILiftOnScrollListenerImplementor. A listener implemented purely in
	/// Java is wrapped in ILiftOnScrollListenerInvoker, the type named in the interface's Register
	/// attribute.
	/// </summary>
	static void n_AddLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_liftOnScrollListener)
	{
		global::Google.Android.Material.AppBar.AppBarLayout __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener? liftOnScrollListener = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener> (native_liftOnScrollListener, JniHandleOwnership.DoNotTransfer);
		__this.AddLiftOnScrollListener (liftOnScrollListener);
	}
#pragma warning restore 0169

	/// <summary>
	/// Registers the listener with the Java layout. The interface is cast to Java.Lang.Object to
	/// read its handle, so the argument must be a Java-backed object: a class implementing the
	/// interface without deriving from Java.Lang.Object makes the cast throw InvalidCastException.
	/// Null is sent as zero.
	/// </summary>
	[global::Android.Runtime.Register ("addLiftOnScrollListener", "(Lcom/google/android/material/appbar/AppBarLayout$LiftOnScrollListener;)V", "GetAddLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_Handler")]
	public virtual unsafe void AddLiftOnScrollListener (global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener? liftOnScrollListener)
	{
		const string __id = "addLiftOnScrollListener.(Lcom/google/android/material/appbar/AppBarLayout$LiftOnScrollListener;)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (((object)liftOnScrollListener) != null ? ((global::Java.Lang.Object) liftOnScrollListener).Handle : IntPtr.Zero);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
			// Keeps the listener's managed peer reachable until the Java call returns, so its
			// handle stays valid while Java stores the reference.
			GC.KeepAlive (liftOnScrollListener);
		}
	}

	static Delegate cb_addOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_;
#pragma warning disable 0169
	static Delegate GetAddOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_Handler ()
	{
		if (cb_addOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_ == null)
			cb_addOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_AddOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_));
		return cb_addOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_;
	}

	/// <summary>
	/// Same lookup as n_AddLiftOnScrollListener: an existing IOnOffsetChangedListenerImplementor
	/// peer is reused, and a Java-only listener gets an IOnOffsetChangedListenerInvoker wrapper.
	/// </summary>
	static void n_AddOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_listener)
	{
		global::Google.Android.Material.AppBar.AppBarLayout __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener? listener = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener> (native_listener, JniHandleOwnership.DoNotTransfer);
		__this.AddOnOffsetChangedListener (listener);
	}
#pragma warning restore 0169

	/// <summary>
	/// Registers an offset listener with the Java layout. The OffsetChanged event below calls this
	/// with its implementor the first time a handler is added. Callers may also pass their own
	/// Java-backed IOnOffsetChangedListener directly.
	/// </summary>
	[global::Android.Runtime.Register ("addOnOffsetChangedListener", "(Lcom/google/android/material/appbar/AppBarLayout$OnOffsetChangedListener;)V", "GetAddOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_Handler")]
	public virtual unsafe void AddOnOffsetChangedListener (global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener? listener)
	{
		const string __id = "addOnOffsetChangedListener.(Lcom/google/android/material/appbar/AppBarLayout$OnOffsetChangedListener;)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (((object)listener) != null ? ((global::Java.Lang.Object) listener).Handle : IntPtr.Zero);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
			GC.KeepAlive (listener);
		}
	}

	/// <summary>
	/// Cache for the clearLiftOnScrollListener callback. The void, no-argument shape matches the
	/// (V) descriptor.
	/// </summary>
	static Delegate cb_clearLiftOnScrollListener;
#pragma warning disable 0169
	static Delegate GetClearLiftOnScrollListenerHandler ()
	{
		if (cb_clearLiftOnScrollListener == null)
			cb_clearLiftOnScrollListener = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_V (n_ClearLiftOnScrollListener));
		return cb_clearLiftOnScrollListener;
	}

	static void n_ClearLiftOnScrollListener (IntPtr jnienv, IntPtr native__this)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.ClearLiftOnScrollListener ();
	}
#pragma warning restore 0169

	/// <summary>
	/// Takes no argument, so the argument pointer is null. It calls Java directly and does not
	/// touch weak_implementor_AddLiftOnScrollListener, the field the LiftOnScrollEvent accessors
	/// consult.
	/// </summary>
	[global::Android.Runtime.Register ("clearLiftOnScrollListener", "()V", "GetClearLiftOnScrollListenerHandler")]
	public virtual unsafe void ClearLiftOnScrollListener ()
	{
		const string __id = "clearLiftOnScrollListener.()V";
		try {
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		} finally {
		}
	}

	static Delegate cb_getBehavior;
#pragma warning disable 0169
	static Delegate GetGetBehaviorHandler ()
	{
		if (cb_getBehavior == null)
			cb_getBehavior = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetBehavior));
		return cb_getBehavior;
	}

	static IntPtr n_GetBehavior (IntPtr jnienv, IntPtr native__this)
	{
		// Object result marshalled back to Java as a new local reference, or zero when the managed
		// GetBehavior returns null.
		return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.GetBehavior ());
	}
#pragma warning restore 0169

	/// <summary>
	/// Returns the CoordinatorLayout behavior object that Java reports for this layout, wrapped by
	/// GetObject. The declared result type is the general Behavior, so callers may need to cast it,
	/// for example to AppBarLayout.Behavior, to reach the members bound below.
	/// </summary>
	[global::Android.Runtime.Register ("getBehavior", "()Landroidx/coordinatorlayout/widget/CoordinatorLayout$Behavior;", "GetGetBehaviorHandler")]
	public virtual unsafe global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout.Behavior? GetBehavior ()
	{
		const string __id = "getBehavior.()Landroidx/coordinatorlayout/widget/CoordinatorLayout$Behavior;";

		try {
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout.Behavior> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		} finally {
		}
	}

	static Delegate cb_removeLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_;
#pragma warning disable 0169
	static Delegate GetRemoveLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_Handler ()
	{
		if (cb_removeLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_ == null)
			cb_removeLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_Z (n_RemoveLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_));
		return cb_removeLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_;
	}

	/// <summary>
	/// Java's boolean result is passed back unchanged, so an override's answer becomes the return
	/// value of removeLiftOnScrollListener on the Java side.
	/// </summary>
	static bool n_RemoveLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_liftOnScrollListener)
	{
		global::Google.Android.Material.AppBar.AppBarLayout __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener? liftOnScrollListener = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener> (native_liftOnScrollListener, JniHandleOwnership.DoNotTransfer);
		bool __result = __this.RemoveLiftOnScrollListener (liftOnScrollListener);
		return __result;
	}
#pragma warning restore 0169

	/// <summary>
	/// Returns whatever boolean the Java method reports. The LiftOnScrollEvent remove accessor
	/// calls this through a lambda that discards the result.
	/// </summary>
	[global::Android.Runtime.Register ("removeLiftOnScrollListener", "(Lcom/google/android/material/appbar/AppBarLayout$LiftOnScrollListener;)Z", "GetRemoveLiftOnScrollListener_Lcom_google_android_material_appbar_AppBarLayout_LiftOnScrollListener_Handler")]
	public virtual unsafe bool RemoveLiftOnScrollListener (global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener? liftOnScrollListener)
	{
		const string __id = "removeLiftOnScrollListener.(Lcom/google/android/material/appbar/AppBarLayout$LiftOnScrollListener;)Z";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (((object)liftOnScrollListener) != null ? ((global::Java.Lang.Object) liftOnScrollListener).Handle : IntPtr.Zero);
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			return __rm;
		} finally {
			GC.KeepAlive (liftOnScrollListener);
		}
	}

	static Delegate cb_removeOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_;
#pragma warning disable 0169
	static Delegate GetRemoveOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_Handler ()
	{
		if (cb_removeOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_ == null)
			cb_removeOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_RemoveOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_));
		return cb_removeOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_;
	}

	/// <summary>
	/// Unlike the lift-on-scroll removal, the Java method here returns void, so there is no result
	/// to carry back.
	/// </summary>
	static void n_RemoveOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_listener)
	{
		global::Google.Android.Material.AppBar.AppBarLayout __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener? listener = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener> (native_listener, JniHandleOwnership.DoNotTransfer);
		__this.RemoveOnOffsetChangedListener (listener);
	}
#pragma warning restore 0169

	/// <summary>
	/// Removes an offset listener from the Java layout. The OffsetChanged event's remove accessor
	/// calls this once its implementor has no handlers left.
	/// </summary>
	[global::Android.Runtime.Register ("removeOnOffsetChangedListener", "(Lcom/google/android/material/appbar/AppBarLayout$OnOffsetChangedListener;)V", "GetRemoveOnOffsetChangedListener_Lcom_google_android_material_appbar_AppBarLayout_OnOffsetChangedListener_Handler")]
	public virtual unsafe void RemoveOnOffsetChangedListener (global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener? listener)
	{
		const string __id = "removeOnOffsetChangedListener.(Lcom/google/android/material/appbar/AppBarLayout$OnOffsetChangedListener;)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (((object)listener) != null ? ((global::Java.Lang.Object) listener).Handle : IntPtr.Zero);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
			GC.KeepAlive (listener);
		}
	}

	/// <summary>
	/// The one-argument and two-argument SetExpanded overloads map to two distinct Java methods,
	/// (Z)V and (ZZ)V. Each therefore has its own cached delegate, connector and __id.
	/// </summary>
	static Delegate cb_setExpanded_Z;
#pragma warning disable 0169
	static Delegate GetSetExpanded_ZHandler ()
	{
		if (cb_setExpanded_Z == null)
			cb_setExpanded_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_V (n_SetExpanded_Z));
		return cb_setExpanded_Z;
	}

	static void n_SetExpanded_Z (IntPtr jnienv, IntPtr native__this, bool expanded)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetExpanded (expanded);
	}
#pragma warning restore 0169

	/// <summary>
	/// Calls the one-argument Java setExpanded. Any default animation choice is made by that Java
	/// method, not here.
	/// </summary>
	[global::Android.Runtime.Register ("setExpanded", "(Z)V", "GetSetExpanded_ZHandler")]
	public virtual unsafe void SetExpanded (bool expanded)
	{
		const string __id = "setExpanded.(Z)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (expanded);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
		}
	}

	static Delegate cb_setExpanded_ZZ;
#pragma warning disable 0169
	static Delegate GetSetExpanded_ZZHandler ()
	{
		if (cb_setExpanded_ZZ == null)
			cb_setExpanded_ZZ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZZ_V (n_SetExpanded_ZZ));
		return cb_setExpanded_ZZ;
	}

	static void n_SetExpanded_ZZ (IntPtr jnienv, IntPtr native__this, bool expanded, bool animate)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetExpanded (expanded, animate);
	}
#pragma warning restore 0169

	/// <summary>
	/// The two boolean slots are filled in Java parameter order: index 0 is expanded and index 1 is
	/// animate. Swapping them would still compile but would pass each value to the wrong Java
	/// parameter.
	/// </summary>
	[global::Android.Runtime.Register ("setExpanded", "(ZZ)V", "GetSetExpanded_ZZHandler")]
	public virtual unsafe void SetExpanded (bool expanded, bool animate)
	{
		const string __id = "setExpanded.(ZZ)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (expanded);
			__args [1] = new JniArgumentValue (animate);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
		}
	}

	static Delegate cb_setLiftOnScrollTargetView_Landroid_view_View_;
#pragma warning disable 0169
	static Delegate GetSetLiftOnScrollTargetView_Landroid_view_View_Handler ()
	{
		if (cb_setLiftOnScrollTargetView_Landroid_view_View_ == null)
			cb_setLiftOnScrollTargetView_Landroid_view_View_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_SetLiftOnScrollTargetView_Landroid_view_View_));
		return cb_setLiftOnScrollTargetView_Landroid_view_View_;
	}

	/// <summary>
	/// The target view is looked up with DoNotTransfer and may be null. Null is forwarded to the
	/// managed method unchanged.
	/// </summary>
	static void n_SetLiftOnScrollTargetView_Landroid_view_View_ (IntPtr jnienv, IntPtr native__this, IntPtr native_liftOnScrollTargetView)
	{
		global::Google.Android.Material.AppBar.AppBarLayout __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Android.Views.View? liftOnScrollTargetView = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_liftOnScrollTargetView, JniHandleOwnership.DoNotTransfer);
		__this.SetLiftOnScrollTargetView (liftOnScrollTargetView);
	}
#pragma warning restore 0169

	/// <summary>
	/// Passes a view object where LiftOnScrollTargetViewId passes an int id. A null view is sent as
	/// the zero handle.
	/// </summary>
	[global::Android.Runtime.Register ("setLiftOnScrollTargetView", "(Landroid/view/View;)V", "GetSetLiftOnScrollTargetView_Landroid_view_View_Handler")]
	public virtual unsafe void SetLiftOnScrollTargetView (global::Android.Views.View? liftOnScrollTargetView)
	{
		const string __id = "setLiftOnScrollTargetView.(Landroid/view/View;)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue ((liftOnScrollTargetView == null) ? IntPtr.Zero : ((global::Java.Lang.Object) liftOnScrollTargetView).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
			GC.KeepAlive (liftOnScrollTargetView);
		}
	}

	static Delegate cb_setLiftable_Z;
#pragma warning disable 0169
	static Delegate GetSetLiftable_ZHandler ()
	{
		if (cb_setLiftable_Z == null)
			cb_setLiftable_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_Z (n_SetLiftable_Z));
		return cb_setLiftable_Z;
	}

	/// <summary>
	/// Forwards the managed boolean result, so an override of SetLiftable controls what Java's
	/// caller receives.
	/// </summary>
	static bool n_SetLiftable_Z (IntPtr jnienv, IntPtr native__this, bool liftable)
	{
		return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetLiftable (liftable);
	}
#pragma warning restore 0169

	/// <summary>
	/// Registered as (Z)Z, so it takes and returns a boolean. The result is exactly what the Java
	/// method reports.
	/// </summary>
	[global::Android.Runtime.Register ("setLiftable", "(Z)Z", "GetSetLiftable_ZHandler")]
	public virtual unsafe bool SetLiftable (bool liftable)
	{
		const string __id = "setLiftable.(Z)Z";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (liftable);
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			return __rm;
		} finally {
		}
	}

	static Delegate cb_setLiftableOverrideEnabled_Z;
#pragma warning disable 0169
	static Delegate GetSetLiftableOverrideEnabled_ZHandler ()
	{
		if (cb_setLiftableOverrideEnabled_Z == null)
			cb_setLiftableOverrideEnabled_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_V (n_SetLiftableOverrideEnabled_Z));
		return cb_setLiftableOverrideEnabled_Z;
	}

	static void n_SetLiftableOverrideEnabled_Z (IntPtr jnienv, IntPtr native__this, bool enabled)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetLiftableOverrideEnabled (enabled);
	}
#pragma warning restore 0169

	/// <summary>
	/// A plain boolean setter on the Java side with no return value. Unlike SetLiftable and
	/// SetLifted, nothing comes back.
	/// </summary>
	[global::Android.Runtime.Register ("setLiftableOverrideEnabled", "(Z)V", "GetSetLiftableOverrideEnabled_ZHandler")]
	public virtual unsafe void SetLiftableOverrideEnabled (bool enabled)
	{
		const string __id = "setLiftableOverrideEnabled.(Z)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (enabled);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
		}
	}

	static Delegate cb_setLifted_Z;
#pragma warning disable 0169
	static Delegate GetSetLifted_ZHandler ()
	{
		if (cb_setLifted_Z == null)
			cb_setLifted_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_Z (n_SetLifted_Z));
		return cb_setLifted_Z;
	}

	static bool n_SetLifted_Z (IntPtr jnienv, IntPtr native__this, bool lifted)
	{
		return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetLifted (lifted);
	}
#pragma warning restore 0169

	/// <summary>
	/// Same (Z)Z shape as SetLiftable: the lifted flag goes in and Java's boolean comes back
	/// unchanged.
	/// </summary>
	[global::Android.Runtime.Register ("setLifted", "(Z)Z", "GetSetLifted_ZHandler")]
	public virtual unsafe bool SetLifted (bool lifted)
	{
		const string __id = "setLifted.(Z)Z";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (lifted);
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			return __rm;
		} finally {
		}
	}

	static Delegate cb_setStatusBarForegroundColor_I;
#pragma warning disable 0169
	static Delegate GetSetStatusBarForegroundColor_IHandler ()
	{
		if (cb_setStatusBarForegroundColor_I == null)
			cb_setStatusBarForegroundColor_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_V (n_SetStatusBarForegroundColor_I));
		return cb_setStatusBarForegroundColor_I;
	}

	static void n_SetStatusBarForegroundColor_I (IntPtr jnienv, IntPtr native__this, int color)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetStatusBarForegroundColor (color);
	}
#pragma warning restore 0169

	/// <summary>
	/// The color is a packed int, as Android colors are, and is passed unchanged. For example,
	/// opaque red 0xFFFF0000 does not fit a positive int, so it arrives in Java as the signed value
	/// -65536.
	/// </summary>
	[global::Android.Runtime.Register ("setStatusBarForegroundColor", "(I)V", "GetSetStatusBarForegroundColor_IHandler")]
	public virtual unsafe void SetStatusBarForegroundColor (int color)
	{
		const string __id = "setStatusBarForegroundColor.(I)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (color);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
		}
	}

	static Delegate cb_setStatusBarForegroundResource_I;
#pragma warning disable 0169
	static Delegate GetSetStatusBarForegroundResource_IHandler ()
	{
		if (cb_setStatusBarForegroundResource_I == null)
			cb_setStatusBarForegroundResource_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_V (n_SetStatusBarForegroundResource_I));
		return cb_setStatusBarForegroundResource_I;
	}

	static void n_SetStatusBarForegroundResource_I (IntPtr jnienv, IntPtr native__this, int resId)
	{
		global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetStatusBarForegroundResource (resId);
	}
#pragma warning restore 0169

	/// <summary>
	/// Takes a resource id instead of a drawable or a color. Resolving the id is left to the Java
	/// method.
	/// </summary>
	[global::Android.Runtime.Register ("setStatusBarForegroundResource", "(I)V", "GetSetStatusBarForegroundResource_IHandler")]
	public virtual unsafe void SetStatusBarForegroundResource (int resId)
	{
		const string __id = "setStatusBarForegroundResource.(I)V";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (resId);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		} finally {
		}
	}

	/// <summary>
	/// Weak link to the single ILiftOnScrollListenerImplementor that carries every
	/// LiftOnScrollEvent handler of this layout. Because the link is weak, this field alone does
	/// not keep the implementor alive.
	/// </summary>
	WeakReference? weak_implementor_AddLiftOnScrollListener;

	/// <summary>
	/// C# event view of the lift-on-scroll listener. EventHelper reuses the implementor in the weak
	/// field if it is still alive. Otherwise it creates one with
	/// __CreateILiftOnScrollListenerImplementor and registers it with Java through
	/// AddLiftOnScrollListener, then adds the handler to its Handler delegate. Three subscriptions
	/// therefore give one Java listener carrying three handlers.
	/// </summary>
	public event global::System.EventHandler<global::Google.Android.Material.AppBar.AppBarLayout.LiftOnScrollEventArgs> LiftOnScrollEvent {
		add {
			global::Java.Interop.EventHelper.AddEventHandler<global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener, global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListenerImplementor>(
				ref weak_implementor_AddLiftOnScrollListener,
				__CreateILiftOnScrollListenerImplementor,
				a => AddLiftOnScrollListener(a),
				h => h.Handler += value);
		}
		// Takes the handler off the implementor. Once __IsEmpty reports that no handlers remain,
		// EventHelper unregisters the implementor from Java through RemoveLiftOnScrollListener and
		// drops the weak reference, so a later add starts a fresh implementor.
		remove {
			global::Java.Interop.EventHelper.RemoveEventHandler<global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener, global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListenerImplementor>(
				ref weak_implementor_AddLiftOnScrollListener,
				global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListenerImplementor.__IsEmpty,
				a => RemoveLiftOnScrollListener(a),
				h => h.Handler -= value);
		}
	}

	/// <summary>
	/// Passes this layout as the sender, so every LiftOnScrollEvent handler receives the
	/// AppBarLayout as its sender argument.
	/// </summary>
	ILiftOnScrollListenerImplementor __CreateILiftOnScrollListenerImplementor() => new ILiftOnScrollListenerImplementor(this);

	/// <summary>
	/// Separate weak link for the offset listener implementor, so lift-on-scroll and offset
	/// handlers never share a Java listener object.
	/// </summary>
	WeakReference? weak_implementor_AddOnOffsetChangedListener;

	/// <summary>
	/// Same add and remove scheme as LiftOnScrollEvent, built on AddOnOffsetChangedListener and
	/// RemoveOnOffsetChangedListener, with OffsetChangedEventArgs carrying the layout and the
	/// vertical offset to each handler.
	/// </summary>
	public event global::System.EventHandler<global::Google.Android.Material.AppBar.AppBarLayout.OffsetChangedEventArgs> OffsetChanged {
		add {
			global::Java.Interop.EventHelper.AddEventHandler<global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener, global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListenerImplementor>(
				ref weak_implementor_AddOnOffsetChangedListener,
				__CreateIOnOffsetChangedListenerImplementor,
				a => AddOnOffsetChangedListener(a),
				h => h.Handler += value);
		}
		remove {
			global::Java.Interop.EventHelper.RemoveEventHandler<global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener, global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListenerImplementor>(
				ref weak_implementor_AddOnOffsetChangedListener,
				global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListenerImplementor.__IsEmpty,
				a => RemoveOnOffsetChangedListener(a),
				h => h.Handler -= value);
		}
	}

	/// <summary>
	/// Factory used by the OffsetChanged add accessor; it makes this layout the sender for every
	/// offset handler.
	/// </summary>
	IOnOffsetChangedListenerImplementor __CreateIOnOffsetChangedListenerImplementor() => new IOnOffsetChangedListenerImplementor(this);

	/// <summary>
	/// The Java class is generic over T extends AppBarLayout, and the binding erases T. That is why
	/// several callbacks below take the layout as Java.Lang.Object while their JNI descriptors name
	/// AppBarLayout.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$BaseBehavior", DoNotGenerateAcw=true)]
	[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.google.android.material.appbar.AppBarLayout"})]
	public class BaseBehavior : global::Google.Android.Material.AppBar.HeaderBehavior
	{
		// BaseBehavior's own peer table, so its overrides resolve against the BaseBehavior Java
		// class and not against HeaderBehavior's.
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$BaseBehavior", typeof (BaseBehavior));

		// Hides the base class's class_ref, so code referring to BaseBehavior.class_ref gets the
		// BaseBehavior Java class.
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

		// Wraps an existing Java behavior object, for example one returned by
		// AppBarLayout.GetBehavior.
		protected BaseBehavior (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static Delegate cb_onLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I;
#pragma warning disable 0169
		static Delegate GetOnLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IHandler ()
		{
			if (cb_onLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I == null)
				cb_onLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLI_Z (n_OnLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I));
			return cb_onLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I;
		}

		// Java's AppBarLayout argument is looked up as a plain Java.Lang.Object, to match the
		// erased parameter type of the managed override. The layout direction int is passed
		// through.
		static bool n_OnLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_abl, int layoutDirection)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object? abl = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_abl, JniHandleOwnership.DoNotTransfer);
			bool __result = __this.OnLayoutChild (parent, abl, layoutDirection);
			return __result;
		}
#pragma warning restore 0169

		// Overrides the layout hook and forwards it to Java. The layout argument goes through
		// ToLocalJniHandle, which yields a new local reference or zero for null, so it must be
		// deleted in finally. The result is Java's boolean.
		[global::Android.Runtime.Register ("onLayoutChild", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;I)Z", "GetOnLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IHandler")]
		public override unsafe bool OnLayoutChild (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? abl, int layoutDirection)
		{
			const string __id = "onLayoutChild.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;I)Z";
			// Created before the try, so the finally can release it on every exit path after it
			// exists.
			IntPtr native_abl = JNIEnv.ToLocalJniHandle (abl);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_abl);
				__args [2] = new JniArgumentValue (layoutDirection);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				// Frees the local reference made above. Local references take space in a limited
				// JNI table until they are freed or the current native frame ends, so each call
				// releases its own.
				JNIEnv.DeleteLocalRef (native_abl);
				GC.KeepAlive (parent);
				GC.KeepAlive (abl);
			}
		}

		static Delegate cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII;
#pragma warning disable 0169
		static Delegate GetOnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIIIHandler ()
		{
			if (cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII == null)
				cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLIIII_Z (n_OnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII));
			return cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII;
		}

		// The six Java arguments arrive in descriptor order. The two object arguments are wrapped
		// with DoNotTransfer, and the four ints are passed on unchanged.
		static bool n_OnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object? child = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_child, JniHandleOwnership.DoNotTransfer);
			bool __result = __this.OnMeasureChild (parent!, child!, parentWidthMeasureSpec, widthUsed, parentHeightMeasureSpec, heightUsed);
			return __result;
		}
#pragma warning restore 0169

		// Six slots in Java parameter order: parent, child, width spec, width used, height spec,
		// height used. Measure specs are Android's packed mode-and-size ints and pass through
		// unchanged; for example, an exact 500-pixel spec is 1073742324, the mode bit 1<<30 plus
		// 500.
		[global::Android.Runtime.Register ("onMeasureChild", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;IIII)Z", "GetOnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIIIHandler")]
		public override unsafe bool OnMeasureChild (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
		{
			const string __id = "onMeasureChild.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;IIII)Z";
			IntPtr native_child = JNIEnv.ToLocalJniHandle (child);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [6];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_child);
				__args [2] = new JniArgumentValue (parentWidthMeasureSpec);
				__args [3] = new JniArgumentValue (widthUsed);
				__args [4] = new JniArgumentValue (parentHeightMeasureSpec);
				__args [5] = new JniArgumentValue (heightUsed);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_child);
				GC.KeepAlive (parent);
				GC.KeepAlive (child);
			}
		}

		static Delegate cb_onNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII;
#pragma warning disable 0169
		static Delegate GetOnNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayIIHandler ()
		{
			if (cb_onNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII == null)
				cb_onNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLLIILI_V (n_OnNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII));
			return cb_onNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII;
		}

		// GetArray copies Java's consumed array into a new managed int[], the managed override
		// fills it, and CopyArray writes the managed values back into the Java array, because the
		// two are separate copies. For example, Java passes {0, 0}, the override sets consumed[1]
		// to 24, and after the copy-back Java reads {0, 24}. A null Java array stays null, and
		// nothing is copied.
		static void n_OnNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII (IntPtr jnienv, IntPtr native__this, IntPtr native_coordinatorLayout, IntPtr native_child, IntPtr native_target, int dx, int dy, IntPtr native_consumed, int type)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_coordinatorLayout, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object? child = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_child, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? target = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_target, JniHandleOwnership.DoNotTransfer);
			int[]? consumed = (int[]?) JNIEnv.GetArray (native_consumed, JniHandleOwnership.DoNotTransfer, typeof (int));
			__this.OnNestedPreScroll (coordinatorLayout!, child!, target!, dx, dy, consumed, type);
			if (consumed != null)
				JNIEnv.CopyArray (consumed, native_consumed);
		}
#pragma warning restore 0169

		// Managed-to-Java direction: NewArray copies the managed consumed array into a fresh Java
		// array, Java may write into it, and the finally copies the contents back before deleting
		// the local reference. dx and dy pass through unchanged.
		[global::Android.Runtime.Register ("onNestedPreScroll", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;II[II)V", "GetOnNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayIIHandler")]
		public override unsafe void OnNestedPreScroll (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout, global::Java.Lang.Object? child, global::Android.Views.View? target, int dx, int dy, int[]? consumed, int type)
		{
			const string __id = "onNestedPreScroll.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;II[II)V";
			// Both local references are made before the try, so the finally can release them. The
			// child reference is freed unconditionally; the array reference is freed only if it
			// was made.
			IntPtr native_child = JNIEnv.ToLocalJniHandle (child);
			IntPtr native_consumed = JNIEnv.NewArray (consumed);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [7];
				__args [0] = new JniArgumentValue (((object)coordinatorLayout) != null ? ((global::Java.Lang.Object) coordinatorLayout).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_child);
				__args [2] = new JniArgumentValue (((object)target) != null ? ((global::Java.Lang.Object) target).Handle : IntPtr.Zero);
				__args [3] = new JniArgumentValue (dx);
				__args [4] = new JniArgumentValue (dy);
				__args [5] = new JniArgumentValue (native_consumed);
				__args [6] = new JniArgumentValue (type);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_child);
				// Copy-back sits in finally, so it runs on every exit path. When consumed is null
				// no Java array was created, so there is nothing to copy back or free.
				if (consumed != null) {
					JNIEnv.CopyArray (native_consumed, consumed);
					JNIEnv.DeleteLocalRef (native_consumed);
				}
				GC.KeepAlive (coordinatorLayout);
				GC.KeepAlive (child);
				GC.KeepAlive (target);
				GC.KeepAlive (consumed);
			}
		}

		static Delegate cb_onNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI;
#pragma warning disable 0169
		static Delegate GetOnNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayIHandler ()
		{
			if (cb_onNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI == null)
				cb_onNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLLIIIIIL_V (n_OnNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI));
			return cb_onNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI;
		}

		// Same copy-in, call, copy-back sequence as in onNestedPreScroll, except that the consumed
		// array is the last Java argument here, after the type int.
		static void n_OnNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_coordinatorLayout, IntPtr native_child, IntPtr native_target, int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed, int type, IntPtr native_consumed)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_coordinatorLayout, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object? child = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_child, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? target = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_target, JniHandleOwnership.DoNotTransfer);
			int[] consumed = (int[]?) JNIEnv.GetArray (native_consumed, JniHandleOwnership.DoNotTransfer, typeof (int));
			__this.OnNestedScroll (coordinatorLayout!, child!, target!, dxConsumed, dyConsumed, dxUnconsumed, dyUnconsumed, type, consumed!);
			if (consumed != null)
				JNIEnv.CopyArray (consumed, native_consumed);
		}
#pragma warning restore 0169

		// Nine slots in Java order: three objects, dxConsumed, dyConsumed, dxUnconsumed,
		// dyUnconsumed, type, then the consumed array. The descriptor "IIIII[I" fixes that order,
		// and a mismatch would put the values into the wrong parameters.
		[global::Android.Runtime.Register ("onNestedScroll", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;IIIII[I)V", "GetOnNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayIHandler")]
		public override unsafe void OnNestedScroll (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout, global::Java.Lang.Object? child, global::Android.Views.View? target, int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed, int type, int[]? consumed)
		{
			const string __id = "onNestedScroll.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;IIIII[I)V";
			IntPtr native_child = JNIEnv.ToLocalJniHandle (child);
			IntPtr native_consumed = JNIEnv.NewArray (consumed);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [9];
				__args [0] = new JniArgumentValue (((object)coordinatorLayout) != null ? ((global::Java.Lang.Object) coordinatorLayout).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_child);
				__args [2] = new JniArgumentValue (((object)target) != null ? ((global::Java.Lang.Object) target).Handle : IntPtr.Zero);
				__args [3] = new JniArgumentValue (dxConsumed);
				__args [4] = new JniArgumentValue (dyConsumed);
				__args [5] = new JniArgumentValue (dxUnconsumed);
				__args [6] = new JniArgumentValue (dyUnconsumed);
				__args [7] = new JniArgumentValue (type);
				__args [8] = new JniArgumentValue (native_consumed);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_child);
				if (consumed != null) {
					// Writes back whatever Java stored in its copy of consumed, so the caller's
					// array reflects Java's changes once this method returns.
					JNIEnv.CopyArray (native_consumed, consumed);
					JNIEnv.DeleteLocalRef (native_consumed);
				}
				GC.KeepAlive (coordinatorLayout);
				GC.KeepAlive (child);
				GC.KeepAlive (target);
				GC.KeepAlive (consumed);
			}
		}

		static Delegate cb_onRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_;
#pragma warning disable 0169
		static Delegate GetOnRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_Handler ()
		{
			if (cb_onRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_ == null)
				cb_onRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLL_V (n_OnRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_));
			return cb_onRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_;
		}

		// The state is looked up as IParcelable. GetObject finds or creates a wrapper for whatever
		// Parcelable class Java passes.
		static void n_OnRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_appBarLayout, IntPtr native_state)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object? appBarLayout = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_appBarLayout, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.IParcelable? state = global::Java.Lang.Object.GetObject<global::Android.OS.IParcelable> (native_state, JniHandleOwnership.DoNotTransfer);
			__this.OnRestoreInstanceState (parent, appBarLayout!, state!);
		}
#pragma warning restore 0169

		// The state is cast to Java.Lang.Object for its handle, so it must be a Java-backed
		// object, such as one returned earlier by OnSaveInstanceState. Null is sent as zero.
		[global::Android.Runtime.Register ("onRestoreInstanceState", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/os/Parcelable;)V", "GetOnRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_Handler")]
		public override unsafe void OnRestoreInstanceState (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? appBarLayout, global::Android.OS.IParcelable? state)
		{
			const string __id = "onRestoreInstanceState.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/os/Parcelable;)V";
			IntPtr native_appBarLayout = JNIEnv.ToLocalJniHandle (appBarLayout);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_appBarLayout);
				__args [2] = new JniArgumentValue (((object)state) != null ? ((global::Java.Lang.Object) state).Handle : IntPtr.Zero);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_appBarLayout);
				GC.KeepAlive (parent);
				GC.KeepAlive (appBarLayout);
				GC.KeepAlive (state);
			}
		}

		static Delegate cb_onSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_;
#pragma warning disable 0169
		static Delegate GetOnSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Handler ()
		{
			if (cb_onSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_ == null)
				cb_onSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLL_L (n_OnSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_));
			return cb_onSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_;
		}

		static IntPtr n_OnSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_abl)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object? abl = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_abl, JniHandleOwnership.DoNotTransfer);
			// The saved-state object returned by the managed method goes back to Java as a new
			// local reference, or as zero for null.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.OnSaveInstanceState (parent!, abl!));
			return __ret;
		}
#pragma warning restore 0169

		// Returns Java's saved-state object wrapped as IParcelable, or null when Java returns
		// null. TransferLocalRef gives the wrapper ownership of the returned reference.
		[global::Android.Runtime.Register ("onSaveInstanceState", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;)Landroid/os/Parcelable;", "GetOnSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Handler")]
		public override unsafe global::Android.OS.IParcelable? OnSaveInstanceState (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? abl)
		{
			const string __id = "onSaveInstanceState.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;)Landroid/os/Parcelable;";
			IntPtr native_abl = JNIEnv.ToLocalJniHandle (abl);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_abl);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.OS.IParcelable> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_abl);
				GC.KeepAlive (parent);
				GC.KeepAlive (abl);
			}
		}

		static Delegate cb_onStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II;
#pragma warning disable 0169
		static Delegate GetOnStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_IIHandler ()
		{
			if (cb_onStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II == null)
				cb_onStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLLLII_Z (n_OnStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II));
			return cb_onStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II;
		}

		// All four object arguments are wrapped with DoNotTransfer. The two ints, the axes mask
		// and the scroll type, are passed through unchanged.
		static bool n_OnStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_child, IntPtr native_directTargetChild, IntPtr native_target, int nestedScrollAxes, int type)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object? child = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_child, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? directTargetChild = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_directTargetChild, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? target = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_target, JniHandleOwnership.DoNotTransfer);
			bool __result = __this.OnStartNestedScroll (parent, child, directTargetChild, target, nestedScrollAxes, type);
			return __result;
		}
#pragma warning restore 0169

		// Java's boolean answer decides whether this behavior takes part in the nested scroll that
		// follows, as in the CoordinatorLayout behavior API. nestedScrollAxes is a bit mask; a
		// vertical scroll gives 2. Two view handles follow the child in the argument list.
		[global::Android.Runtime.Register ("onStartNestedScroll", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;Landroid/view/View;II)Z", "GetOnStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_IIHandler")]
		public override unsafe bool OnStartNestedScroll (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? child, global::Android.Views.View? directTargetChild, global::Android.Views.View? target, int nestedScrollAxes, int type)
		{
			const string __id = "onStartNestedScroll.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;Landroid/view/View;II)Z";
			IntPtr native_child = JNIEnv.ToLocalJniHandle (child);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [6];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_child);
				__args [2] = new JniArgumentValue (((object)directTargetChild) != null ? ((global::Java.Lang.Object) directTargetChild).Handle : IntPtr.Zero);
				__args [3] = new JniArgumentValue (((object)target) != null ? ((global::Java.Lang.Object) target).Handle : IntPtr.Zero);
				__args [4] = new JniArgumentValue (nestedScrollAxes);
				__args [5] = new JniArgumentValue (type);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_child);
				GC.KeepAlive (parent);
				GC.KeepAlive (child);
				GC.KeepAlive (directTargetChild);
				GC.KeepAlive (target);
			}
		}

		static Delegate cb_onStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I;
#pragma warning disable 0169
		static Delegate GetOnStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IHandler ()
		{
			if (cb_onStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I == null)
				cb_onStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLLI_V (n_OnStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I));
			return cb_onStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I;
		}

		// The layout argument is wrapped as Java.Lang.Object for the erased parameter. The target
		// view and type are forwarded unchanged.
		static void n_OnStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I (IntPtr jnienv, IntPtr native__this, IntPtr native_coordinatorLayout, IntPtr native_abl, IntPtr native_target, int type)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_coordinatorLayout, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object? abl = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_abl, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? target = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_target, JniHandleOwnership.DoNotTransfer);
			__this.OnStopNestedScroll (coordinatorLayout, abl, target, type);
		}
#pragma warning restore 0169

		// Forwards the end of a nested scroll to Java. It has the same local-reference pairing for
		// the layout argument as the other BaseBehavior overrides.
		[global::Android.Runtime.Register ("onStopNestedScroll", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;I)V", "GetOnStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IHandler")]
		public override unsafe void OnStopNestedScroll (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout, global::Java.Lang.Object? abl, global::Android.Views.View? target, int type)
		{
			const string __id = "onStopNestedScroll.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;I)V";
			IntPtr native_abl = JNIEnv.ToLocalJniHandle (abl);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (((object)coordinatorLayout) != null ? ((global::Java.Lang.Object) coordinatorLayout).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_abl);
				__args [2] = new JniArgumentValue (((object)target) != null ? ((global::Java.Lang.Object) target).Handle : IntPtr.Zero);
				__args [3] = new JniArgumentValue (type);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_abl);
				GC.KeepAlive (coordinatorLayout);
				GC.KeepAlive (abl);
				GC.KeepAlive (target);
			}
		}

		static Delegate cb_setDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_;
#pragma warning disable 0169
		static Delegate GetSetDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_Handler ()
		{
			if (cb_setDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_ == null)
				cb_setDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_SetDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_));
			return cb_setDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_;
		}

		// The callback is looked up as the abstract BaseDragCallback type. A Java-only callback
		// therefore comes back wrapped in BaseDragCallbackInvoker.
		static void n_SetDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native__callback)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior.BaseDragCallback? callback = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior.BaseDragCallback> (native__callback, JniHandleOwnership.DoNotTransfer);
			__this.SetDragCallback (callback);
		}
#pragma warning restore 0169

		// The callback is a class object, not an interface, so its handle is read without a cast.
		// Null is sent as the zero handle.
		[global::Android.Runtime.Register ("setDragCallback", "(Lcom/google/android/material/appbar/AppBarLayout$BaseBehavior$BaseDragCallback;)V", "GetSetDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_Handler")]
		public virtual unsafe void SetDragCallback (global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior.BaseDragCallback? callback)
		{
			const string __id = "setDragCallback.(Lcom/google/android/material/appbar/AppBarLayout$BaseBehavior$BaseDragCallback;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((callback == null) ? IntPtr.Zero : callback.Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (callback);
			}
		}

		// Abstract Java callback held by the behavior. A C# subclass implements CanDrag, and Java
		// calls reach that implementation through n_CanDrag.
		[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$BaseBehavior$BaseDragCallback", DoNotGenerateAcw=true)]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.google.android.material.appbar.AppBarLayout"})]
		public abstract class BaseDragCallback : global::Java.Lang.Object
		{
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$BaseBehavior$BaseDragCallback", typeof (BaseDragCallback));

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

			// Used when an existing Java callback object is wrapped, including through
			// BaseDragCallbackInvoker.
			protected BaseDragCallback (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			static Delegate cb_canDrag_Lcom_google_android_material_appbar_AppBarLayout_;
	#pragma warning disable 0169
			static Delegate GetCanDrag_Lcom_google_android_material_appbar_AppBarLayout_Handler ()
			{
				if (cb_canDrag_Lcom_google_android_material_appbar_AppBarLayout_ == null)
					cb_canDrag_Lcom_google_android_material_appbar_AppBarLayout_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_Z (n_CanDrag_Lcom_google_android_material_appbar_AppBarLayout_));
				return cb_canDrag_Lcom_google_android_material_appbar_AppBarLayout_;
			}

			// The Java argument is declared with the type parameter T, so it arrives as
			// Java.Lang.Object. The boolean the override returns is what Java receives.
			static bool n_CanDrag_Lcom_google_android_material_appbar_AppBarLayout_ (IntPtr jnienv, IntPtr native__this, IntPtr native__object)
			{
				global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior.BaseDragCallback __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior.BaseDragCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Java.Lang.Object? object_ = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native__object, JniHandleOwnership.DoNotTransfer);
				bool __result = __this.CanDrag (object_!);
				return __result;
			}
	#pragma warning restore 0169

			[global::Android.Runtime.Register ("canDrag", "(Lcom/google/android/material/appbar/AppBarLayout;)Z", "GetCanDrag_Lcom_google_android_material_appbar_AppBarLayout_Handler")]
			public abstract bool CanDrag (global::Java.Lang.Object @object);
		}

		// Concrete wrapper that the runtime uses when Java hands over a BaseDragCallback with no
		// managed subclass behind it, because the abstract type itself cannot be instantiated. It
		// shares the Java class name with BaseDragCallback.
		[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$BaseBehavior$BaseDragCallback", DoNotGenerateAcw=true)]
		internal class BaseDragCallbackInvoker : BaseDragCallback {
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$BaseBehavior$BaseDragCallback", typeof (BaseDragCallbackInvoker));

			public BaseDragCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// InvokeAbstractBooleanMethod dispatches virtually, because an abstract Java method
			/// has no implementation to call nonvirtually. The argument is made into a local
			/// reference and released in finally.
			/// </summary>
			[global::Android.Runtime.Register ("canDrag", "(Lcom/google/android/material/appbar/AppBarLayout;)Z", "GetCanDrag_Lcom_google_android_material_appbar_AppBarLayout_Handler")]
			public override unsafe bool CanDrag (global::Java.Lang.Object @object)
			{
				const string __id = "canDrag.(Lcom/google/android/material/appbar/AppBarLayout;)Z";
				IntPtr native_object = JNIEnv.ToLocalJniHandle (@object);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_object);
					var __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod (__id, this, __args);
					return __rm;
				} finally {
					JNIEnv.DeleteLocalRef (native_object);
					GC.KeepAlive (@object);
				}
			}
		}
	}

	/// <summary>
	/// Concrete behavior for AppBarLayout, layered on BaseBehavior. Its overrides resolve through
	/// Behavior's own peer table, and unlike BaseBehavior they pass the layout's existing Handle
	/// directly instead of making and freeing a local reference.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$Behavior", DoNotGenerateAcw=true)]
	public class Behavior : global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior
	{
		/// <summary>
		/// Separate table keyed to the Behavior Java class. Calls made through Behavior members
		/// never fall back to BaseBehavior's table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$Behavior", typeof (Behavior));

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
		/// Wraps an existing Java Behavior, such as the one that GetBehavior on a layout returns
		/// after a cast.
		/// </summary>
		protected Behavior (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static Delegate cb_isHorizontalOffsetEnabled;
#pragma warning disable 0169
		static Delegate GetIsHorizontalOffsetEnabledHandler ()
		{
			if (cb_isHorizontalOffsetEnabled == null)
				cb_isHorizontalOffsetEnabled = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_Z (n_IsHorizontalOffsetEnabled));
			return cb_isHorizontalOffsetEnabled;
		}

		static bool n_IsHorizontalOffsetEnabled (IntPtr jnienv, IntPtr native__this)
		{
			// Forwards the managed property, so a C# subclass that overrides
			// HorizontalOffsetEnabled decides what Java's isHorizontalOffsetEnabled returns.
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.HorizontalOffsetEnabled;
		}
#pragma warning restore 0169

		static Delegate cb_setHorizontalOffsetEnabled_Z;
#pragma warning disable 0169
		static Delegate GetSetHorizontalOffsetEnabled_ZHandler ()
		{
			if (cb_setHorizontalOffsetEnabled_Z == null)
				cb_setHorizontalOffsetEnabled_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_V (n_SetHorizontalOffsetEnabled_Z));
			return cb_setHorizontalOffsetEnabled_Z;
		}

		static void n_SetHorizontalOffsetEnabled_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.HorizontalOffsetEnabled = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Overrides the inherited offset toggle. Reads and writes go to isHorizontalOffsetEnabled
		/// and setHorizontalOffsetEnabled, resolved through Behavior's table.
		/// </summary>
		public override unsafe bool HorizontalOffsetEnabled {
			[global::Android.Runtime.Register ("isHorizontalOffsetEnabled", "()Z", "GetIsHorizontalOffsetEnabledHandler")]
			get {
				const string __id = "isHorizontalOffsetEnabled.()Z";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}

			[global::Android.Runtime.Register ("setHorizontalOffsetEnabled", "(Z)V", "GetSetHorizontalOffsetEnabled_ZHandler")]
			set {
				const string __id = "setHorizontalOffsetEnabled.(Z)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		static Delegate cb_getLeftAndRightOffset;
#pragma warning disable 0169
		static Delegate GetGetLeftAndRightOffsetHandler ()
		{
			if (cb_getLeftAndRightOffset == null)
				cb_getLeftAndRightOffset = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_I (n_GetLeftAndRightOffset));
			return cb_getLeftAndRightOffset;
		}

		static int n_GetLeftAndRightOffset (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.LeftAndRightOffset;
		}
#pragma warning restore 0169

		/// <summary>
		/// Getter only. Changing the horizontal offset goes through SetLeftAndRightOffset below,
		/// which returns a boolean from Java.
		/// </summary>
		public override unsafe int LeftAndRightOffset {
			[global::Android.Runtime.Register ("getLeftAndRightOffset", "()I", "GetGetLeftAndRightOffsetHandler")]
			get {
				const string __id = "getLeftAndRightOffset.()I";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		static Delegate cb_getTopAndBottomOffset;
#pragma warning disable 0169
		static Delegate GetGetTopAndBottomOffsetHandler ()
		{
			if (cb_getTopAndBottomOffset == null)
				cb_getTopAndBottomOffset = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_I (n_GetTopAndBottomOffset));
			return cb_getTopAndBottomOffset;
		}

		static int n_GetTopAndBottomOffset (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.TopAndBottomOffset;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read from Java on every access and paired with SetTopAndBottomOffset below; no managed
		/// field shadows the value.
		/// </summary>
		public override unsafe int TopAndBottomOffset {
			[global::Android.Runtime.Register ("getTopAndBottomOffset", "()I", "GetGetTopAndBottomOffsetHandler")]
			get {
				const string __id = "getTopAndBottomOffset.()I";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		static Delegate cb_isVerticalOffsetEnabled;
#pragma warning disable 0169
		static Delegate GetIsVerticalOffsetEnabledHandler ()
		{
			if (cb_isVerticalOffsetEnabled == null)
				cb_isVerticalOffsetEnabled = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_Z (n_IsVerticalOffsetEnabled));
			return cb_isVerticalOffsetEnabled;
		}

		static bool n_IsVerticalOffsetEnabled (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.VerticalOffsetEnabled;
		}
#pragma warning restore 0169

		static Delegate cb_setVerticalOffsetEnabled_Z;
#pragma warning disable 0169
		static Delegate GetSetVerticalOffsetEnabled_ZHandler ()
		{
			if (cb_setVerticalOffsetEnabled_Z == null)
				cb_setVerticalOffsetEnabled_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_V (n_SetVerticalOffsetEnabled_Z));
			return cb_setVerticalOffsetEnabled_Z;
		}

		static void n_SetVerticalOffsetEnabled_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.VerticalOffsetEnabled = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Same read and write pattern as HorizontalOffsetEnabled, for the vertical toggle; each
		/// accessor is a separate Java method with its own connector.
		/// </summary>
		public override unsafe bool VerticalOffsetEnabled {
			[global::Android.Runtime.Register ("isVerticalOffsetEnabled", "()Z", "GetIsVerticalOffsetEnabledHandler")]
			get {
				const string __id = "isVerticalOffsetEnabled.()Z";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}

			[global::Android.Runtime.Register ("setVerticalOffsetEnabled", "(Z)V", "GetSetVerticalOffsetEnabled_ZHandler")]
			set {
				const string __id = "setVerticalOffsetEnabled.(Z)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		static Delegate cb_onLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I;
#pragma warning disable 0169
		static Delegate GetOnLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IHandler ()
		{
			if (cb_onLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I == null)
				cb_onLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLI_Z (n_OnLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I));
			return cb_onLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I;
		}

		/// <summary>
		/// The layout is looked up as AppBarLayout and then cast to Java.Lang.Object for the erased
		/// parameter, so the peer gets the specific AppBarLayout wrapper when one has to be
		/// created.
		/// </summary>
		static bool n_OnLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_I (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_abl, int layoutDirection)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.AppBar.AppBarLayout? abl = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_abl, JniHandleOwnership.DoNotTransfer);
			bool __result = __this.OnLayoutChild (parent, (global::Java.Lang.Object?) abl, layoutDirection);
			return __result;
		}
#pragma warning restore 0169

		/// <summary>
		/// Passes abl.Handle directly, so no extra local reference is made and the finally only
		/// keeps the arguments reachable.
		/// </summary>
		[global::Android.Runtime.Register ("onLayoutChild", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;I)Z", "GetOnLayoutChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IHandler")]
		public override unsafe bool OnLayoutChild (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? abl, int layoutDirection)
		{
			const string __id = "onLayoutChild.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)abl) != null ? abl.Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (layoutDirection);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				GC.KeepAlive (parent);
				GC.KeepAlive (abl);
			}
		}

		static Delegate cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII;
#pragma warning disable 0169
		static Delegate GetOnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIIIHandler ()
		{
			if (cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII == null)
				cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLIIII_Z (n_OnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII));
			return cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII;
		}

		static bool n_OnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIII (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.AppBar.AppBarLayout? child = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_child, JniHandleOwnership.DoNotTransfer);
			// The child is looked up as AppBarLayout before being passed as Java.Lang.Object. The
			// four measure ints pass through unchanged.
			bool __result = __this.OnMeasureChild (parent, (global::Java.Lang.Object?) child, parentWidthMeasureSpec, widthUsed, parentHeightMeasureSpec, heightUsed);
			return __result;
		}
#pragma warning restore 0169

		/// <summary>
		/// Same six-slot layout as BaseBehavior.OnMeasureChild, but it reads the child's handle
		/// directly instead of making a local reference.
		/// </summary>
		[global::Android.Runtime.Register ("onMeasureChild", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;IIII)Z", "GetOnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_IIIIHandler")]
		public override unsafe bool OnMeasureChild (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
		{
			const string __id = "onMeasureChild.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;IIII)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [6];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)child) != null ? child.Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (parentWidthMeasureSpec);
				__args [3] = new JniArgumentValue (widthUsed);
				__args [4] = new JniArgumentValue (parentHeightMeasureSpec);
				__args [5] = new JniArgumentValue (heightUsed);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				GC.KeepAlive (parent);
				GC.KeepAlive (child);
			}
		}

		static Delegate cb_onNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII;
#pragma warning disable 0169
		static Delegate GetOnNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayIIHandler ()
		{
			if (cb_onNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII == null)
				cb_onNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLLIILI_V (n_OnNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII));
			return cb_onNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII;
		}

		/// <summary>
		/// Same array round trip as in BaseBehavior: the Java array is copied into managed memory,
		/// the override runs, and the values are copied back so Java sees them.
		/// </summary>
		static void n_OnNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayII (IntPtr jnienv, IntPtr native__this, IntPtr native_coordinatorLayout, IntPtr native_child, IntPtr native_target, int dx, int dy, IntPtr native_consumed, int type)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_coordinatorLayout, JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.AppBar.AppBarLayout? child = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_child, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? target = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_target, JniHandleOwnership.DoNotTransfer);
			int[]? consumed = (int[]?) JNIEnv.GetArray (native_consumed, JniHandleOwnership.DoNotTransfer, typeof (int));
			__this.OnNestedPreScroll (coordinatorLayout!, (global::Java.Lang.Object) child!, target!, dx, dy, consumed, type);
			if (consumed != null)
				JNIEnv.CopyArray (consumed, native_consumed);
		}
#pragma warning restore 0169

		/// <summary>
		/// Only the consumed array needs a Java copy here; the child's handle is used directly. For
		/// example, managed consumed {0, 0} is copied to Java, Java sets the second slot to 24, and
		/// the finally copies {0, 24} back into the caller's array.
		/// </summary>
		[global::Android.Runtime.Register ("onNestedPreScroll", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;II[II)V", "GetOnNestedPreScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIarrayIIHandler")]
		public override unsafe void OnNestedPreScroll (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout, global::Java.Lang.Object? child, global::Android.Views.View? target, int dx, int dy, int[]? consumed, int type)
		{
			const string __id = "onNestedPreScroll.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;II[II)V";
			IntPtr native_consumed = JNIEnv.NewArray (consumed);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [7];
				__args [0] = new JniArgumentValue (((object)coordinatorLayout) != null ? ((global::Java.Lang.Object) coordinatorLayout).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)child) != null ? child.Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (((object)target) != null ? ((global::Java.Lang.Object) target).Handle : IntPtr.Zero);
				__args [3] = new JniArgumentValue (dx);
				__args [4] = new JniArgumentValue (dy);
				__args [5] = new JniArgumentValue (native_consumed);
				__args [6] = new JniArgumentValue (type);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				if (consumed != null) {
					JNIEnv.CopyArray (native_consumed, consumed);
					JNIEnv.DeleteLocalRef (native_consumed);
				}
				GC.KeepAlive (coordinatorLayout);
				GC.KeepAlive (child);
				GC.KeepAlive (target);
				GC.KeepAlive (consumed);
			}
		}

		static Delegate cb_onNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI;
#pragma warning disable 0169
		static Delegate GetOnNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayIHandler ()
		{
			if (cb_onNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI == null)
				cb_onNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLLIIIIIL_V (n_OnNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI));
			return cb_onNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI;
		}

		/// <summary>
		/// p8, the only array parameter, goes through the same copy-in, call, copy-back sequence as
		/// consumed in the other nested-scroll callbacks.
		/// </summary>
		static void n_OnNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, int p3, int p4, int p5, int p6, int p7, IntPtr native_p8)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? p0 = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.AppBar.AppBarLayout? p1 = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? p2 = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_p2, JniHandleOwnership.DoNotTransfer);
			int[] p8 = (int[]?) JNIEnv.GetArray (native_p8, JniHandleOwnership.DoNotTransfer, typeof (int));
			__this.OnNestedScroll (p0, (global::Java.Lang.Object) p1!, p2!, p3, p4, p5, p6, p7, p8!);
			if (p8 != null)
				JNIEnv.CopyArray (p8, native_p8);
		}
#pragma warning restore 0169

		/// <summary>
		/// Nine slots in the same order as BaseBehavior.OnNestedScroll. Only p8 gets a Java copy,
		/// and it is copied back and freed in finally when it is not null.
		/// </summary>
		[global::Android.Runtime.Register ("onNestedScroll", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;IIIII[I)V", "GetOnNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IIIIIarrayIHandler")]
		public override unsafe void OnNestedScroll (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? p0, global::Java.Lang.Object? p1, global::Android.Views.View? p2, int p3, int p4, int p5, int p6, int p7, int[]? p8)
		{
			const string __id = "onNestedScroll.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;IIIII[I)V";
			IntPtr native_p8 = JNIEnv.NewArray (p8);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [9];
				__args [0] = new JniArgumentValue (((object)p0) != null ? ((global::Java.Lang.Object) p0).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)p1) != null ? p1.Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (((object)p2) != null ? ((global::Java.Lang.Object) p2).Handle : IntPtr.Zero);
				__args [3] = new JniArgumentValue (p3);
				__args [4] = new JniArgumentValue (p4);
				__args [5] = new JniArgumentValue (p5);
				__args [6] = new JniArgumentValue (p6);
				__args [7] = new JniArgumentValue (p7);
				__args [8] = new JniArgumentValue (native_p8);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				if (p8 != null) {
					JNIEnv.CopyArray (native_p8, p8);
					JNIEnv.DeleteLocalRef (native_p8);
				}
				GC.KeepAlive (p0);
				GC.KeepAlive (p1);
				GC.KeepAlive (p2);
				GC.KeepAlive (p8);
			}
		}

		static Delegate cb_onRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_;
#pragma warning disable 0169
		static Delegate GetOnRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_Handler ()
		{
			if (cb_onRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_ == null)
				cb_onRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLL_V (n_OnRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_));
			return cb_onRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_;
		}

		static void n_OnRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_appBarLayout, IntPtr native_state)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.AppBar.AppBarLayout? appBarLayout = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_appBarLayout, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.IParcelable? state = global::Java.Lang.Object.GetObject<global::Android.OS.IParcelable> (native_state, JniHandleOwnership.DoNotTransfer);
			// The layout is cast to Java.Lang.Object after the AppBarLayout lookup. The state is
			// forwarded as the wrapper GetObject produced.
			__this.OnRestoreInstanceState (parent, (global::Java.Lang.Object) appBarLayout!, state!);
		}
#pragma warning restore 0169

		/// <summary>
		/// Passes the layout's and the state's existing handles, with zero for null, and keeps all
		/// three arguments reachable until Java returns.
		/// </summary>
		[global::Android.Runtime.Register ("onRestoreInstanceState", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/os/Parcelable;)V", "GetOnRestoreInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_os_Parcelable_Handler")]
		public override unsafe void OnRestoreInstanceState (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? appBarLayout, global::Android.OS.IParcelable? state)
		{
			const string __id = "onRestoreInstanceState.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/os/Parcelable;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)appBarLayout) != null ? appBarLayout.Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (((object)state) != null ? ((global::Java.Lang.Object) state).Handle : IntPtr.Zero);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (parent);
				GC.KeepAlive (appBarLayout);
				GC.KeepAlive (state);
			}
		}

		static Delegate cb_onSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_;
#pragma warning disable 0169
		static Delegate GetOnSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Handler ()
		{
			if (cb_onSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_ == null)
				cb_onSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLL_L (n_OnSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_));
			return cb_onSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_;
		}

		static IntPtr n_OnSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_abl)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.AppBar.AppBarLayout? abl = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_abl, JniHandleOwnership.DoNotTransfer);
			// The managed result is turned into a new local reference for Java's return value, or
			// zero when it is null.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.OnSaveInstanceState (parent, (global::Java.Lang.Object?) abl));
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Returns Java's saved state as IParcelable, with ownership of the returned local
		/// reference given to the wrapper.
		/// </summary>
		[global::Android.Runtime.Register ("onSaveInstanceState", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;)Landroid/os/Parcelable;", "GetOnSaveInstanceState_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Handler")]
		public override unsafe global::Android.OS.IParcelable? OnSaveInstanceState (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? abl)
		{
			const string __id = "onSaveInstanceState.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;)Landroid/os/Parcelable;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)abl) != null ? abl.Handle : IntPtr.Zero);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.OS.IParcelable> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (parent);
				GC.KeepAlive (abl);
			}
		}

		static Delegate cb_onStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II;
#pragma warning disable 0169
		static Delegate GetOnStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_IIHandler ()
		{
			if (cb_onStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II == null)
				cb_onStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLLLII_Z (n_OnStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II));
			return cb_onStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II;
		}

		static bool n_OnStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_II (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_child, IntPtr native_directTargetChild, IntPtr native_target, int nestedScrollAxes, int type)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.AppBar.AppBarLayout? child = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_child, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? directTargetChild = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_directTargetChild, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? target = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_target, JniHandleOwnership.DoNotTransfer);
			// The child is cast to Java.Lang.Object after an AppBarLayout lookup. The other two
			// view arguments are forwarded as View wrappers or null.
			bool __result = __this.OnStartNestedScroll (parent, (global::Java.Lang.Object) child!, directTargetChild, target, nestedScrollAxes, type);
			return __result;
		}
#pragma warning restore 0169

		/// <summary>
		/// Returns Java's boolean on whether the nested scroll is accepted. Each view argument is
		/// sent as its handle, or as zero for null.
		/// </summary>
		[global::Android.Runtime.Register ("onStartNestedScroll", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;Landroid/view/View;II)Z", "GetOnStartNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_Landroid_view_View_IIHandler")]
		public override unsafe bool OnStartNestedScroll (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Java.Lang.Object? child, global::Android.Views.View? directTargetChild, global::Android.Views.View? target, int nestedScrollAxes, int type)
		{
			const string __id = "onStartNestedScroll.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;Landroid/view/View;II)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [6];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)child) != null ? child.Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (((object)directTargetChild) != null ? ((global::Java.Lang.Object) directTargetChild).Handle : IntPtr.Zero);
				__args [3] = new JniArgumentValue (((object)target) != null ? ((global::Java.Lang.Object) target).Handle : IntPtr.Zero);
				__args [4] = new JniArgumentValue (nestedScrollAxes);
				__args [5] = new JniArgumentValue (type);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				GC.KeepAlive (parent);
				GC.KeepAlive (child);
				GC.KeepAlive (directTargetChild);
				GC.KeepAlive (target);
			}
		}

		static Delegate cb_onStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I;
#pragma warning disable 0169
		static Delegate GetOnStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IHandler ()
		{
			if (cb_onStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I == null)
				cb_onStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLLI_V (n_OnStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I));
			return cb_onStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I;
		}

		static void n_OnStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_I (IntPtr jnienv, IntPtr native__this, IntPtr native_coordinatorLayout, IntPtr native_abl, IntPtr native_target, int type)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_coordinatorLayout, JniHandleOwnership.DoNotTransfer);
			global::Google.Android.Material.AppBar.AppBarLayout? abl = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_abl, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? target = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_target, JniHandleOwnership.DoNotTransfer);
			// The layout is cast after the AppBarLayout lookup. The target may be null and is
			// forwarded as is.
			__this.OnStopNestedScroll (coordinatorLayout, (global::Java.Lang.Object) abl!, target, type);
		}
#pragma warning restore 0169

		/// <summary>
		/// Forwards the end of a nested scroll. No local references are made, so the finally only
		/// holds the arguments reachable.
		/// </summary>
		[global::Android.Runtime.Register ("onStopNestedScroll", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;I)V", "GetOnStopNestedScroll_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_IHandler")]
		public override unsafe void OnStopNestedScroll (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? coordinatorLayout, global::Java.Lang.Object? abl, global::Android.Views.View? target, int type)
		{
			const string __id = "onStopNestedScroll.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;I)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (((object)coordinatorLayout) != null ? ((global::Java.Lang.Object) coordinatorLayout).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)abl) != null ? abl.Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (((object)target) != null ? ((global::Java.Lang.Object) target).Handle : IntPtr.Zero);
				__args [3] = new JniArgumentValue (type);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (coordinatorLayout);
				GC.KeepAlive (abl);
				GC.KeepAlive (target);
			}
		}

		static Delegate cb_setDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_;
#pragma warning disable 0169
		static Delegate GetSetDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_Handler ()
		{
			if (cb_setDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_ == null)
				cb_setDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_SetDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_));
			return cb_setDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_;
		}

		static void n_SetDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_callback)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.Behavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior.BaseDragCallback? callback = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior.BaseDragCallback> (native_callback, JniHandleOwnership.DoNotTransfer);
			// Java's callback argument is wrapped as BaseDragCallback, or as its invoker for a
			// Java-only object, before the managed setter runs.
			__this.SetDragCallback (callback);
		}
#pragma warning restore 0169

		/// <summary>
		/// Overrides BaseBehavior.SetDragCallback with the same body, keyed through Behavior's own
		/// table.
		/// </summary>
		[global::Android.Runtime.Register ("setDragCallback", "(Lcom/google/android/material/appbar/AppBarLayout$BaseBehavior$BaseDragCallback;)V", "GetSetDragCallback_Lcom_google_android_material_appbar_AppBarLayout_BaseBehavior_BaseDragCallback_Handler")]
		public override unsafe void SetDragCallback (global::Google.Android.Material.AppBar.AppBarLayout.BaseBehavior.BaseDragCallback? callback_)
		{
			const string __id = "setDragCallback.(Lcom/google/android/material/appbar/AppBarLayout$BaseBehavior$BaseDragCallback;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((callback_ == null) ? IntPtr.Zero : callback_.Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (callback_);
			}
		}

		static Delegate cb_setLeftAndRightOffset_I;
#pragma warning disable 0169
		static Delegate GetSetLeftAndRightOffset_IHandler ()
		{
			if (cb_setLeftAndRightOffset_I == null)
				cb_setLeftAndRightOffset_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_Z (n_SetLeftAndRightOffset_I));
			return cb_setLeftAndRightOffset_I;
		}

		static bool n_SetLeftAndRightOffset_I (IntPtr jnienv, IntPtr native__this, int offset)
		{
			// Forwards the managed boolean result to Java, so an override can report its own
			// outcome for the offset request.
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetLeftAndRightOffset (offset);
		}
#pragma warning restore 0169

		/// <summary>
		/// Returns Java's boolean for the request. The offset is a plain int, so a negative value
		/// such as -40 arrives in Java as -40.
		/// </summary>
		[global::Android.Runtime.Register ("setLeftAndRightOffset", "(I)Z", "GetSetLeftAndRightOffset_IHandler")]
		public override unsafe bool SetLeftAndRightOffset (int offset)
		{
			const string __id = "setLeftAndRightOffset.(I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (offset);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
			}
		}

		static Delegate cb_setTopAndBottomOffset_I;
#pragma warning disable 0169
		static Delegate GetSetTopAndBottomOffset_IHandler ()
		{
			if (cb_setTopAndBottomOffset_I == null)
				cb_setTopAndBottomOffset_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_Z (n_SetTopAndBottomOffset_I));
			return cb_setTopAndBottomOffset_I;
		}

		static bool n_SetTopAndBottomOffset_I (IntPtr jnienv, IntPtr native__this, int offset)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.Behavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetTopAndBottomOffset (offset);
		}
#pragma warning restore 0169

		/// <summary>
		/// Vertical counterpart of SetLeftAndRightOffset, with the same (I)Z shape: an int goes in
		/// and Java's boolean comes back.
		/// </summary>
		[global::Android.Runtime.Register ("setTopAndBottomOffset", "(I)Z", "GetSetTopAndBottomOffset_IHandler")]
		public override unsafe bool SetTopAndBottomOffset (int offset)
		{
			const string __id = "setTopAndBottomOffset.(I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (offset);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
			}
		}
	}

	/// <summary>
	/// Abstract Java hook that a child's LayoutParams.ScrollEffect holds. Java calls
	/// OnOffsetChanged with a layout, a view and a float, and a C# subclass receives those through
	/// n_OnOffsetChanged.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$ChildScrollEffect", DoNotGenerateAcw=true)]
	public abstract class ChildScrollEffect : global::Java.Lang.Object
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$ChildScrollEffect", typeof (ChildScrollEffect));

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

		protected ChildScrollEffect (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static Delegate cb_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_F;
#pragma warning disable 0169
		static Delegate GetOnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_FHandler ()
		{
			if (cb_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_F == null)
				cb_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_F = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLF_V (n_OnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_F));
			return cb_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_F;
		}

		/// <summary>
		/// The layout and the view are wrapped with DoNotTransfer and asserted non-null before the
		/// abstract method runs. The float p2 is passed through unchanged.
		/// </summary>
		static void n_OnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_F (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, float p2)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.ChildScrollEffect __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ChildScrollEffect> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Google.Android.Material.AppBar.AppBarLayout? p0 = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? p1 = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnOffsetChanged (p0!, p1!, p2);
		}
#pragma warning restore 0169

		[global::Android.Runtime.Register ("onOffsetChanged", "(Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;F)V", "GetOnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_FHandler")]
		public abstract void OnOffsetChanged (global::Google.Android.Material.AppBar.AppBarLayout? p0, global::Android.Views.View? p1, float p2);
	}

	/// <summary>
	/// Concrete wrapper used when Java supplies a ChildScrollEffect with no managed subclass, for
	/// example through the ScrollEffect getter.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$ChildScrollEffect", DoNotGenerateAcw=true)]
	internal class ChildScrollEffectInvoker : global::Google.Android.Material.AppBar.AppBarLayout.ChildScrollEffect {
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$ChildScrollEffect", typeof (ChildScrollEffectInvoker));

		public ChildScrollEffectInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Sends the layout and view handles, with zero for null, and the float in descriptor
		/// order. The call dispatches as an abstract method on the Java object.
		/// </summary>
		[global::Android.Runtime.Register ("onOffsetChanged", "(Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;F)V", "GetOnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_Landroid_view_View_FHandler")]
		public override unsafe void OnOffsetChanged (global::Google.Android.Material.AppBar.AppBarLayout? p0, global::Android.Views.View? p1, float p2)
		{
			const string __id = "onOffsetChanged.(Lcom/google/android/material/appbar/AppBarLayout;Landroid/view/View;F)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (((object)p0) != null ? ((global::Java.Lang.Object) p0).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)p1) != null ? ((global::Java.Lang.Object) p1).Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (p2);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (p0);
				GC.KeepAlive (p1);
			}
		}
	}

	/// <summary>
	/// Per-child layout parameters of AppBarLayout, built on LinearLayout's. The values set here
	/// live on the Java object, so changes made from either C# or Java are visible through these
	/// accessors.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$LayoutParams", DoNotGenerateAcw=true)]
	public class LayoutParams : global::Android.Widget.LinearLayout.LayoutParams
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$LayoutParams", typeof (LayoutParams));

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

		protected LayoutParams (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static Delegate cb_getScrollEffect;
#pragma warning disable 0169
		static Delegate GetGetScrollEffectHandler ()
		{
			if (cb_getScrollEffect == null)
				cb_getScrollEffect = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetScrollEffect));
			return cb_getScrollEffect;
		}

		static IntPtr n_GetScrollEffect (IntPtr jnienv, IntPtr native__this)
		{
			// The current scroll effect goes back to Java as a new local reference, or as zero
			// when there is none.
			return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.ScrollEffect);
		}
#pragma warning restore 0169

		static Delegate cb_setScrollEffect_Lcom_google_android_material_appbar_AppBarLayout_ChildScrollEffect_;
#pragma warning disable 0169
		static Delegate GetSetScrollEffect_Lcom_google_android_material_appbar_AppBarLayout_ChildScrollEffect_Handler ()
		{
			if (cb_setScrollEffect_Lcom_google_android_material_appbar_AppBarLayout_ChildScrollEffect_ == null)
				cb_setScrollEffect_Lcom_google_android_material_appbar_AppBarLayout_ChildScrollEffect_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_SetScrollEffect_Lcom_google_android_material_appbar_AppBarLayout_ChildScrollEffect_));
			return cb_setScrollEffect_Lcom_google_android_material_appbar_AppBarLayout_ChildScrollEffect_;
		}

		/// <summary>
		/// The incoming effect is wrapped as ChildScrollEffect, or as its invoker for a Java-only
		/// object, before the managed setter runs.
		/// </summary>
		static void n_SetScrollEffect_Lcom_google_android_material_appbar_AppBarLayout_ChildScrollEffect_ (IntPtr jnienv, IntPtr native__this, IntPtr native_scrollEffect)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Google.Android.Material.AppBar.AppBarLayout.ChildScrollEffect? scrollEffect = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ChildScrollEffect> (native_scrollEffect, JniHandleOwnership.DoNotTransfer);
			__this.ScrollEffect = scrollEffect;
		}
#pragma warning restore 0169

		/// <summary>
		/// Object-valued accessor. The getter wraps Java's result, so a Java-only effect becomes a
		/// ChildScrollEffectInvoker, and the setter sends zero for null.
		/// </summary>
		public virtual unsafe global::Google.Android.Material.AppBar.AppBarLayout.ChildScrollEffect? ScrollEffect {
			[Register ("getScrollEffect", "()Lcom/google/android/material/appbar/AppBarLayout$ChildScrollEffect;", "GetGetScrollEffectHandler")]
			get {
				const string __id = "getScrollEffect.()Lcom/google/android/material/appbar/AppBarLayout$ChildScrollEffect;";

				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ChildScrollEffect> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}

			[Register ("setScrollEffect", "(Lcom/google/android/material/appbar/AppBarLayout$ChildScrollEffect;)V", "GetSetScrollEffect_Lcom_google_android_material_appbar_AppBarLayout_ChildScrollEffect_Handler")]
			set {
				const string __id = "setScrollEffect.(Lcom/google/android/material/appbar/AppBarLayout$ChildScrollEffect;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : value.Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					GC.KeepAlive (value);
				}
			}
		}

		static Delegate cb_getScrollFlags;
#pragma warning disable 0169
		static Delegate GetGetScrollFlagsHandler ()
		{
			if (cb_getScrollFlags == null)
				cb_getScrollFlags = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_I (n_GetScrollFlags));
			return cb_getScrollFlags;
		}

		static int n_GetScrollFlags (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.ScrollFlags;
		}
#pragma warning restore 0169

		static Delegate cb_setScrollFlags_I;
#pragma warning disable 0169
		static Delegate GetSetScrollFlags_IHandler ()
		{
			if (cb_setScrollFlags_I == null)
				cb_setScrollFlags_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_V (n_SetScrollFlags_I));
			return cb_setScrollFlags_I;
		}

		static void n_SetScrollFlags_I (IntPtr jnienv, IntPtr native__this, int flags)
		{
			global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.ScrollFlags = flags;
		}
#pragma warning restore 0169

		/// <summary>
		/// An int bit set passed to and from Java unchanged. Flags are combined with bitwise OR
		/// before setting, so two flags with values 1 and 4 give 5.
		/// </summary>
		public virtual unsafe int ScrollFlags {
			[Register ("getScrollFlags", "()I", "GetGetScrollFlagsHandler")]
			get {
				const string __id = "getScrollFlags.()I";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
					return __rm;
				} finally {
				}
			}

			[Register ("setScrollFlags", "(I)V", "GetSetScrollFlags_IHandler")]
			set {
				const string __id = "setScrollFlags.(I)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		static Delegate cb_getScrollInterpolator;
#pragma warning disable 0169
		static Delegate GetGetScrollInterpolatorHandler ()
		{
			if (cb_getScrollInterpolator == null)
				cb_getScrollInterpolator = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetScrollInterpolator));
			return cb_getScrollInterpolator;
		}

		static IntPtr n_GetScrollInterpolator (IntPtr jnienv, IntPtr native__this)
		{
			return JNIEnv.ToLocalJniHandle (global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.ScrollInterpolator);
		}
#pragma warning restore 0169

		static Delegate cb_setScrollInterpolator_Landroid_view_animation_Interpolator_;
#pragma warning disable 0169
		static Delegate GetSetScrollInterpolator_Landroid_view_animation_Interpolator_Handler ()
		{
			if (cb_setScrollInterpolator_Landroid_view_animation_Interpolator_ == null)
				cb_setScrollInterpolator_Landroid_view_animation_Interpolator_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_SetScrollInterpolator_Landroid_view_animation_Interpolator_));
			return cb_setScrollInterpolator_Landroid_view_animation_Interpolator_;
		}

		static void n_SetScrollInterpolator_Landroid_view_animation_Interpolator_ (IntPtr jnienv, IntPtr native__this, IntPtr native_interpolator)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Android.Views.Animations.IInterpolator? interpolator = global::Java.Lang.Object.GetObject<global::Android.Views.Animations.IInterpolator> (native_interpolator, JniHandleOwnership.DoNotTransfer);
			__this.ScrollInterpolator = interpolator;
		}
#pragma warning restore 0169

		/// <summary>
		/// The interpolator is an interface, so the setter casts it to Java.Lang.Object to get its
		/// handle. It must therefore be a Java-backed object, and null is sent as zero.
		/// </summary>
		public virtual unsafe global::Android.Views.Animations.IInterpolator? ScrollInterpolator {
			[Register ("getScrollInterpolator", "()Landroid/view/animation/Interpolator;", "GetGetScrollInterpolatorHandler")]
			get {
				const string __id = "getScrollInterpolator.()Landroid/view/animation/Interpolator;";

				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::Android.Views.Animations.IInterpolator> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}

			[Register ("setScrollInterpolator", "(Landroid/view/animation/Interpolator;)V", "GetSetScrollInterpolator_Landroid_view_animation_Interpolator_Handler")]
			set {
				const string __id = "setScrollInterpolator.(Landroid/view/animation/Interpolator;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					GC.KeepAlive (value);
				}
			}
		}

		static Delegate cb_setScrollEffect_I;
#pragma warning disable 0169
		static Delegate GetSetScrollEffect_IHandler ()
		{
			if (cb_setScrollEffect_I == null)
				cb_setScrollEffect_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_V (n_SetScrollEffect_I));
			return cb_setScrollEffect_I;
		}

		static void n_SetScrollEffect_I (IntPtr jnienv, IntPtr native__this, int scrollEffect)
		{
			// Forwards the int to the managed SetScrollEffect, so a C# override of the int
			// overload receives Java's calls.
			global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.LayoutParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetScrollEffect (scrollEffect);
		}
#pragma warning restore 0169

		/// <summary>
		/// Takes an int where the ScrollEffect setter takes an object. It is a separate Java
		/// method, (I)V, and what the number selects is decided on the Java side.
		/// </summary>
		[Register ("setScrollEffect", "(I)V", "GetSetScrollEffect_IHandler")]
		public virtual unsafe void SetScrollEffect (int scrollEffect)
		{
			const string __id = "setScrollEffect.(I)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (scrollEffect);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}
	}

	/// <summary>
	/// The third string names the invoker type that the runtime builds when Java hands over a
	/// listener with no managed peer. The OnUpdate connector string likewise names its handler
	/// method and the assembly that holds it.
	/// </summary>
	[Register ("com/google/android/material/appbar/AppBarLayout$LiftOnScrollListener", "", "Google.Android.Material.AppBar.AppBarLayout/ILiftOnScrollListenerInvoker")]
	public interface ILiftOnScrollListener : IJavaObject
	{

		[Register ("onUpdate", "(FI)V", "GetOnUpdate_FIHandler:Google.Android.Material.AppBar.AppBarLayout/ILiftOnScrollListenerInvoker, Xamarin.Google.Android.Material")]
		void OnUpdate (float p0, int p1);

	}

	/// <summary>
	/// Calls a Java-implemented LiftOnScrollListener from C#. Unlike the classes above, it uses raw
	/// JNIEnv calls with a method id looked up on the object's own class.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$LiftOnScrollListener", DoNotGenerateAcw=true)]
	internal class ILiftOnScrollListenerInvoker : global::Java.Lang.Object, global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$LiftOnScrollListener", typeof (ILiftOnScrollListenerInvoker));

		/// <summary>
		/// Class of the interface itself, used only by Validate. class_ref below holds the concrete
		/// class of the wrapped object.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the wrapped object's own class instead of the interface, so threshold checks use
		/// the concrete Java class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Global reference to the wrapped object's runtime class, set once in the constructor. A
		/// global reference stays valid across calls and threads, which a local one does not.
		/// </summary>
		IntPtr class_ref;

		public static global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor takes the handle. If the object does not implement the
		/// Java interface, it throws InvalidCastException naming the object's actual Java class, so
		/// no wrapper is built around the wrong kind of object.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.google.android.material.appbar.AppBarLayout.LiftOnScrollListener"));
			return handle;
		}

		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Gets the object's class as a local reference, promotes it to a global one for class_ref,
		/// then frees the local copy. The order matters: the local reference must still be valid
		/// when NewGlobalRef reads it.
		/// </summary>
		public ILiftOnScrollListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			var __c = JNIEnv.GetObjectClass (base.Handle);
			class_ref = JNIEnv.NewGlobalRef (__c);
			JNIEnv.DeleteLocalRef (__c);
		}

		static Delegate cb_onUpdate_FI;
#pragma warning disable 0169
		static Delegate GetOnUpdate_FIHandler ()
		{
			if (cb_onUpdate_FI == null)
				cb_onUpdate_FI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPFI_V) n_OnUpdate_FI);
			return cb_onUpdate_FI;
		}

		/// <summary>
		/// Receives Java's onUpdate call on a managed implementation and forwards the float and the
		/// int unchanged.
		/// </summary>
		static void n_OnUpdate_FI (IntPtr jnienv, IntPtr native__this, float p0, int p1)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.OnUpdate (p0, p1);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method id cached per instance after the first call, with zero meaning it has not been
		/// looked up yet. JNI method ids stay valid while the class is loaded, and class_ref's
		/// global reference keeps it loaded.
		/// </summary>
		IntPtr id_onUpdate_FI;
		/// <summary>
		/// Calls onUpdate on the Java object with the float and then the int, matching the (FI)V
		/// descriptor; the JValue slots must be filled in that order.
		/// </summary>
		public unsafe void OnUpdate (float p0, int p1)
		{
			if (id_onUpdate_FI == IntPtr.Zero)
				id_onUpdate_FI = JNIEnv.GetMethodID (class_ref, "onUpdate", "(FI)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (Handle, id_onUpdate_FI, __args);
		}

	}

	/// <summary>
	/// Carries the two onUpdate values to LiftOnScrollEvent handlers. The constructor stores them
	/// exactly as received.
	/// </summary>
	public class LiftOnScrollEventArgs : global::System.EventArgs
	{

		public LiftOnScrollEventArgs (float p0, int p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		float p0;

		int p1;
	}

	/// <summary>
	/// Java-visible listener created from C#. The Java class named in Register forwards onUpdate
	/// into OnUpdate here, which raises the layout's LiftOnScrollEvent handlers.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/google/android/material/appbar/AppBarLayout_LiftOnScrollListenerImplementor")]
	internal sealed class ILiftOnScrollListenerImplementor : global::Java.Lang.Object, global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListener {
		object sender;

		/// <summary>
		/// StartCreateInstance makes the Java object through its no-argument constructor and hands
		/// its local reference to the base with TransferLocalRef. FinishCreateInstance then
		/// completes construction once the managed peer exists.
		/// </summary>
		public ILiftOnScrollListenerImplementor (object sender) : base (
			global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/google/android/material/appbar/AppBarLayout_LiftOnScrollListenerImplementor", "()V"),
			JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
			// The sender is the AppBarLayout passed by __CreateILiftOnScrollListenerImplementor;
			// it is given to every handler.
			this.sender = sender;
		}

		/// <summary>
		/// Multicast delegate that the event's add and remove accessors build up. Every
		/// LiftOnScrollEvent subscriber of one layout lives here.
		/// </summary>
		public global::System.EventHandler<global::Google.Android.Material.AppBar.AppBarLayout.LiftOnScrollEventArgs> Handler;

#pragma warning disable 0169
		/// <summary>
		/// Copies Handler into a local before testing it, so a handler removed on another thread
		/// between the test and the call cannot turn the call into a null invocation. Each call
		/// builds a fresh LiftOnScrollEventArgs.
		/// </summary>
		public void OnUpdate (float p0, int p1)
		{
			global::System.EventHandler<global::Google.Android.Material.AppBar.AppBarLayout.LiftOnScrollEventArgs>? __h = Handler;
			if (__h != null)
				__h (sender, new global::Google.Android.Material.AppBar.AppBarLayout.LiftOnScrollEventArgs (p0, p1));
		}
#pragma warning restore 0169

		/// <summary>
		/// Tells EventHelper when the last handler is gone, which is the point at which the
		/// listener is unregistered from Java.
		/// </summary>
		internal static bool __IsEmpty (global::Google.Android.Material.AppBar.AppBarLayout.ILiftOnScrollListenerImplementor value)
		{
			return value.Handler == null;
		}
	}

	/// <summary>
	/// Same binding scheme as ILiftOnScrollListener: the third Register string names
	/// IOnOffsetChangedListenerInvoker for Java-only listeners.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$OnOffsetChangedListener", "", "Google.Android.Material.AppBar.AppBarLayout/IOnOffsetChangedListenerInvoker")]
	public interface IOnOffsetChangedListener : global::Android.Runtime.IJavaObject
	{

		[global::Android.Runtime.Register ("onOffsetChanged", "(Lcom/google/android/material/appbar/AppBarLayout;I)V", "GetOnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_IHandler:Google.Android.Material.AppBar.AppBarLayout/IOnOffsetChangedListenerInvoker, Xamarin.Google.Android.Material")]
		void OnOffsetChanged (global::Google.Android.Material.AppBar.AppBarLayout? appBarLayout, int verticalOffset);

	}

	/// <summary>
	/// Invoker for Java-implemented offset listeners. It uses the same validation, class capture
	/// and lazy method-id lookup as ILiftOnScrollListenerInvoker.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$OnOffsetChangedListener", DoNotGenerateAcw=true)]
	internal class IOnOffsetChangedListenerInvoker : global::Java.Lang.Object, global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$OnOffsetChangedListener", typeof (IOnOffsetChangedListenerInvoker));

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		IntPtr class_ref;

		public static global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener> (handle, transfer);
		}

		/// <summary>
		/// Rejects handles whose object does not implement OnOffsetChangedListener, and reports the
		/// actual class name in the exception.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.google.android.material.appbar.AppBarLayout.OnOffsetChangedListener"));
			return handle;
		}

		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Stores a global reference to the object's concrete class, and uses it both for threshold
		/// checks and for looking up onOffsetChanged.
		/// </summary>
		public IOnOffsetChangedListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			var __c = JNIEnv.GetObjectClass (base.Handle);
			class_ref = JNIEnv.NewGlobalRef (__c);
			JNIEnv.DeleteLocalRef (__c);
		}

		static Delegate cb_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I;
#pragma warning disable 0169
		static Delegate GetOnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_IHandler ()
		{
			if (cb_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I == null)
				cb_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_V) n_OnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I);
			return cb_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I;
		}

		/// <summary>
		/// The layout argument may be null in Java; it then reaches the managed method as null.
		/// </summary>
		static void n_OnOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I (IntPtr jnienv, IntPtr native__this, IntPtr native_appBarLayout, int verticalOffset)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Google.Android.Material.AppBar.AppBarLayout? appBarLayout = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout> (native_appBarLayout, JniHandleOwnership.DoNotTransfer);
			__this.OnOffsetChanged (appBarLayout, verticalOffset);
		}
#pragma warning restore 0169

		IntPtr id_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I;
		/// <summary>
		/// Sends the layout handle, or zero for null, first and verticalOffset second, as the
		/// descriptor orders them. An offset such as -120 reaches Java as -120, with no conversion.
		/// </summary>
		public unsafe void OnOffsetChanged (global::Google.Android.Material.AppBar.AppBarLayout? appBarLayout, int verticalOffset)
		{
			if (id_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I == IntPtr.Zero)
				id_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I = JNIEnv.GetMethodID (class_ref, "onOffsetChanged", "(Lcom/google/android/material/appbar/AppBarLayout;I)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (((object)appBarLayout) != null ? ((global::Java.Lang.Object) appBarLayout).Handle : IntPtr.Zero);
			__args [1] = new JValue (verticalOffset);
			JNIEnv.CallVoidMethod (Handle, id_onOffsetChanged_Lcom_google_android_material_appbar_AppBarLayout_I, __args);
		}

	}

	/// <summary>
	/// Carries the layout and the vertical offset to OffsetChanged handlers. The constructor stores
	/// both as given, including a null layout.
	/// </summary>
	public class OffsetChangedEventArgs : global::System.EventArgs
	{

		public OffsetChangedEventArgs (global::Google.Android.Material.AppBar.AppBarLayout? appBarLayout, int verticalOffset)
		{
			this.appBarLayout = appBarLayout;
			this.verticalOffset = verticalOffset;
		}

		global::Google.Android.Material.AppBar.AppBarLayout? appBarLayout;

		int verticalOffset;
	}

	/// <summary>
	/// Java-visible offset listener created from C#. Its Java class forwards onOffsetChanged into
	/// OnOffsetChanged here, which raises every OffsetChanged handler of one layout.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/google/android/material/appbar/AppBarLayout_OnOffsetChangedListenerImplementor")]
	internal sealed class IOnOffsetChangedListenerImplementor : global::Java.Lang.Object, global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListener {
		object sender;

		/// <summary>
		/// Two-step construction: the Java object is created first and its reference transferred to
		/// the base, and FinishCreateInstance runs once the managed peer exists.
		/// </summary>
		public IOnOffsetChangedListenerImplementor (object sender) : base (
			global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/google/android/material/appbar/AppBarLayout_OnOffsetChangedListenerImplementor", "()V"),
			JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
			this.sender = sender;
		}

		public global::System.EventHandler<global::Google.Android.Material.AppBar.AppBarLayout.OffsetChangedEventArgs> Handler;

#pragma warning disable 0169
		/// <summary>
		/// Reads Handler into a local before invoking it, so a concurrent removal of the last
		/// handler cannot cause a null call. The layout and offset go into new event args each
		/// time.
		/// </summary>
		public void OnOffsetChanged (global::Google.Android.Material.AppBar.AppBarLayout? appBarLayout, int verticalOffset)
		{
			global::System.EventHandler<global::Google.Android.Material.AppBar.AppBarLayout.OffsetChangedEventArgs>? __h = Handler;
			if (__h != null)
				__h (sender, new global::Google.Android.Material.AppBar.AppBarLayout.OffsetChangedEventArgs (appBarLayout, verticalOffset));
		}
#pragma warning restore 0169

		/// <summary>
		/// Lets the OffsetChanged remove accessor find out when no handlers remain, so the
		/// implementor can be unregistered from Java.
		/// </summary>
		internal static bool __IsEmpty (global::Google.Android.Material.AppBar.AppBarLayout.IOnOffsetChangedListenerImplementor value)
		{
			return value.Handler == null;
		}
	}

	/// <summary>
	/// Bound on HeaderScrollingViewBehavior. It exposes the same offset accessors as Behavior plus
	/// its own measure hook, each keyed to this Java class through its own table.
	/// </summary>
	[global::Android.Runtime.Register ("com/google/android/material/appbar/AppBarLayout$ScrollingViewBehavior", DoNotGenerateAcw=true)]
	public class ScrollingViewBehavior : global::Google.Android.Material.AppBar.HeaderScrollingViewBehavior
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/appbar/AppBarLayout$ScrollingViewBehavior", typeof (ScrollingViewBehavior));

		/// <summary>
		/// Hides the base class_ref with this Java class's handle, in the same way as the other
		/// nested behavior classes.
		/// </summary>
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

		protected ScrollingViewBehavior (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static Delegate cb_isHorizontalOffsetEnabled;
#pragma warning disable 0169
		static Delegate GetIsHorizontalOffsetEnabledHandler ()
		{
			if (cb_isHorizontalOffsetEnabled == null)
				cb_isHorizontalOffsetEnabled = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_Z (n_IsHorizontalOffsetEnabled));
			return cb_isHorizontalOffsetEnabled;
		}

		static bool n_IsHorizontalOffsetEnabled (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.HorizontalOffsetEnabled;
		}
#pragma warning restore 0169

		static Delegate cb_setHorizontalOffsetEnabled_Z;
#pragma warning disable 0169
		static Delegate GetSetHorizontalOffsetEnabled_ZHandler ()
		{
			if (cb_setHorizontalOffsetEnabled_Z == null)
				cb_setHorizontalOffsetEnabled_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_V (n_SetHorizontalOffsetEnabled_Z));
			return cb_setHorizontalOffsetEnabled_Z;
		}

		static void n_SetHorizontalOffsetEnabled_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.HorizontalOffsetEnabled = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Same toggle as Behavior.HorizontalOffsetEnabled, but resolved against the
		/// ScrollingViewBehavior Java class.
		/// </summary>
		public override unsafe bool HorizontalOffsetEnabled {
			[global::Android.Runtime.Register ("isHorizontalOffsetEnabled", "()Z", "GetIsHorizontalOffsetEnabledHandler")]
			get {
				const string __id = "isHorizontalOffsetEnabled.()Z";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}

			[global::Android.Runtime.Register ("setHorizontalOffsetEnabled", "(Z)V", "GetSetHorizontalOffsetEnabled_ZHandler")]
			set {
				const string __id = "setHorizontalOffsetEnabled.(Z)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		static Delegate cb_getLeftAndRightOffset;
#pragma warning disable 0169
		static Delegate GetGetLeftAndRightOffsetHandler ()
		{
			if (cb_getLeftAndRightOffset == null)
				cb_getLeftAndRightOffset = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_I (n_GetLeftAndRightOffset));
			return cb_getLeftAndRightOffset;
		}

		static int n_GetLeftAndRightOffset (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.LeftAndRightOffset;
		}
#pragma warning restore 0169

		/// <summary>
		/// Getter only, read from Java on every access. Changes go through SetLeftAndRightOffset.
		/// </summary>
		public override unsafe int LeftAndRightOffset {
			[global::Android.Runtime.Register ("getLeftAndRightOffset", "()I", "GetGetLeftAndRightOffsetHandler")]
			get {
				const string __id = "getLeftAndRightOffset.()I";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		static Delegate cb_getTopAndBottomOffset;
#pragma warning disable 0169
		static Delegate GetGetTopAndBottomOffsetHandler ()
		{
			if (cb_getTopAndBottomOffset == null)
				cb_getTopAndBottomOffset = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_I (n_GetTopAndBottomOffset));
			return cb_getTopAndBottomOffset;
		}

		static int n_GetTopAndBottomOffset (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.TopAndBottomOffset;
		}
#pragma warning restore 0169

		/// <summary>
		/// Read from Java on every access. It pairs with SetTopAndBottomOffset below, which reports
		/// a boolean.
		/// </summary>
		public override unsafe int TopAndBottomOffset {
			[global::Android.Runtime.Register ("getTopAndBottomOffset", "()I", "GetGetTopAndBottomOffsetHandler")]
			get {
				const string __id = "getTopAndBottomOffset.()I";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		static Delegate cb_isVerticalOffsetEnabled;
#pragma warning disable 0169
		static Delegate GetIsVerticalOffsetEnabledHandler ()
		{
			if (cb_isVerticalOffsetEnabled == null)
				cb_isVerticalOffsetEnabled = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_Z (n_IsVerticalOffsetEnabled));
			return cb_isVerticalOffsetEnabled;
		}

		static bool n_IsVerticalOffsetEnabled (IntPtr jnienv, IntPtr native__this)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.VerticalOffsetEnabled;
		}
#pragma warning restore 0169

		static Delegate cb_setVerticalOffsetEnabled_Z;
#pragma warning disable 0169
		static Delegate GetSetVerticalOffsetEnabled_ZHandler ()
		{
			if (cb_setVerticalOffsetEnabled_Z == null)
				cb_setVerticalOffsetEnabled_Z = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPZ_V (n_SetVerticalOffsetEnabled_Z));
			return cb_setVerticalOffsetEnabled_Z;
		}

		static void n_SetVerticalOffsetEnabled_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.VerticalOffsetEnabled = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Vertical counterpart of HorizontalOffsetEnabled. The getter and the setter are separate
		/// Java methods with separate connectors.
		/// </summary>
		public override unsafe bool VerticalOffsetEnabled {
			[global::Android.Runtime.Register ("isVerticalOffsetEnabled", "()Z", "GetIsVerticalOffsetEnabledHandler")]
			get {
				const string __id = "isVerticalOffsetEnabled.()Z";
				try {
					 var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}

			[global::Android.Runtime.Register ("setVerticalOffsetEnabled", "(Z)V", "GetSetVerticalOffsetEnabled_ZHandler")]
			set {
				const string __id = "setVerticalOffsetEnabled.(Z)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (value);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		static Delegate cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Landroid_view_View_IIII;
#pragma warning disable 0169
		static Delegate GetOnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Landroid_view_View_IIIIHandler ()
		{
			if (cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Landroid_view_View_IIII == null)
				cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Landroid_view_View_IIII = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLIIII_Z (n_OnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Landroid_view_View_IIII));
			return cb_onMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Landroid_view_View_IIII;
		}

		static bool n_OnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Landroid_view_View_IIII (IntPtr jnienv, IntPtr native__this, IntPtr native_parent, IntPtr native_child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
		{
			global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent = global::Java.Lang.Object.GetObject<global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout> (native_parent, JniHandleOwnership.DoNotTransfer);
			// The child is looked up as View, because this Java method's descriptor names
			// android.view.View, not the AppBarLayout type parameter.
			global::Android.Views.View? child = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_child, JniHandleOwnership.DoNotTransfer);
			bool __result = __this.OnMeasureChild (parent!, child!, parentWidthMeasureSpec, widthUsed, parentHeightMeasureSpec, heightUsed);
			return __result;
		}
#pragma warning restore 0169

		/// <summary>
		/// Unlike the AppBarLayout behaviors, the child parameter is a View, so its handle is read
		/// after a cast to Java.Lang.Object. The four measure ints pass through in descriptor
		/// order.
		/// </summary>
		[global::Android.Runtime.Register ("onMeasureChild", "(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Landroid/view/View;IIII)Z", "GetOnMeasureChild_Landroidx_coordinatorlayout_widget_CoordinatorLayout_Landroid_view_View_IIIIHandler")]
		public override unsafe bool OnMeasureChild (global::AndroidX.CoordinatorLayout.Widget.CoordinatorLayout? parent, global::Android.Views.View? child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
		{
			const string __id = "onMeasureChild.(Landroidx/coordinatorlayout/widget/CoordinatorLayout;Landroid/view/View;IIII)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [6];
				__args [0] = new JniArgumentValue (((object)parent) != null ? ((global::Java.Lang.Object) parent).Handle : IntPtr.Zero);
				__args [1] = new JniArgumentValue (((object)child) != null ? ((global::Java.Lang.Object) child).Handle : IntPtr.Zero);
				__args [2] = new JniArgumentValue (parentWidthMeasureSpec);
				__args [3] = new JniArgumentValue (widthUsed);
				__args [4] = new JniArgumentValue (parentHeightMeasureSpec);
				__args [5] = new JniArgumentValue (heightUsed);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				GC.KeepAlive (parent);
				GC.KeepAlive (child);
			}
		}

		static Delegate cb_setLeftAndRightOffset_I;
#pragma warning disable 0169
		static Delegate GetSetLeftAndRightOffset_IHandler ()
		{
			if (cb_setLeftAndRightOffset_I == null)
				cb_setLeftAndRightOffset_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_Z (n_SetLeftAndRightOffset_I));
			return cb_setLeftAndRightOffset_I;
		}

		static bool n_SetLeftAndRightOffset_I (IntPtr jnienv, IntPtr native__this, int offset)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetLeftAndRightOffset (offset);
		}
#pragma warning restore 0169

		/// <summary>
		/// Sends the int offset and returns Java's boolean, with the same (I)Z shape as in Behavior
		/// but keyed to this class.
		/// </summary>
		[global::Android.Runtime.Register ("setLeftAndRightOffset", "(I)Z", "GetSetLeftAndRightOffset_IHandler")]
		public override unsafe bool SetLeftAndRightOffset (int offset)
		{
			const string __id = "setLeftAndRightOffset.(I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (offset);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
			}
		}

		static Delegate cb_setTopAndBottomOffset_I;
#pragma warning disable 0169
		static Delegate GetSetTopAndBottomOffset_IHandler ()
		{
			if (cb_setTopAndBottomOffset_I == null)
				cb_setTopAndBottomOffset_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPI_Z (n_SetTopAndBottomOffset_I));
			return cb_setTopAndBottomOffset_I;
		}

		static bool n_SetTopAndBottomOffset_I (IntPtr jnienv, IntPtr native__this, int offset)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.AppBar.AppBarLayout.ScrollingViewBehavior> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.SetTopAndBottomOffset (offset);
		}
#pragma warning restore 0169

		/// <summary>
		/// Vertical offset setter with the same (I)Z shape. The boolean comes straight from the
		/// Java method.
		/// </summary>
		[global::Android.Runtime.Register ("setTopAndBottomOffset", "(I)Z", "GetSetTopAndBottomOffset_IHandler")]
		public override unsafe bool SetTopAndBottomOffset (int offset)
		{
			const string __id = "setTopAndBottomOffset.(I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (offset);
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
			}
		}
	}
}
