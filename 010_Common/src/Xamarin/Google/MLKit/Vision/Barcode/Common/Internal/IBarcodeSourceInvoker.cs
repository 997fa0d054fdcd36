/*
 * Wraps a Java object that implements BarcodeSource so managed code can call its getters through
 * JNI, and also hosts the static callbacks Java uses to reach a managed implementation. The
 * constructor checks the handle against the interface, then keeps a global reference to the
 * object's runtime class. Each getter lazily resolves its method ID against that class, calls it,
 * and converts the result into a managed wrapper, string, array or int. In the other direction,
 * each GetGet…Handler builds and caches a delegate to an n_ method, which finds the managed
 * implementer behind the Java this and converts its answer back into a JNI value.
 */
using System;
using System.Text;
using Android.Runtime;

namespace Xamarin.Google.MLKit.Vision.Barcode.Common.Internal {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']"
	[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/internal/BarcodeSource", DoNotGenerateAcw=true)]
	internal class IBarcodeSourceInvoker : global::Java.Lang.Object, global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource {
		/// <summary>
		/// Peer metadata for the Java interface itself; java_class_ref and the JniPeerMembers and
		/// ThresholdType overrides all read from this one static instance.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/internal/BarcodeSource", typeof (IBarcodeSourceInvoker));

		/// <summary>
		/// Handle to the interface class, not the object's concrete class; it is used only by
		/// Validate for its instance-of test.
		/// </summary>
		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Returns class_ref, so the base class works with the same concrete runtime class the
		/// getters resolve their method IDs on.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// The managed type recorded in _members, which is IBarcodeSourceInvoker.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference to the wrapped object's runtime class, set once in the constructor; the
		/// id_ caches are instance fields because they are resolved against it, and two invokers
		/// may wrap different implementing classes.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Hides the base GetObject to return the managed peer typed as IBarcodeSource; transfer
		/// decides whether the caller's reference to handle is taken over or left with the caller.
		/// </summary>
		public static new global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (handle, transfer);
		}

		/// <summary>
		/// Runs as the base-constructor argument, so a wrong handle throws before any wrapper
		/// exists. Example: a handle to a java.lang.String fails the instance-of test and yields an
		/// InvalidCastException naming java.lang.String and the BarcodeSource interface.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.google.mlkit.vision.barcode.common.internal.BarcodeSource"));
			return handle;
		}

		public IBarcodeSourceInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference, valid only in the current JNI frame; it is
			// promoted to a global reference for class_ref and the local one is released at once
			// so it does not linger in the local reference table.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Delegate for Java-to-managed calls of getBoundingBox, kept in a static field so it stays
		/// reachable while native code may still call it.
		/// </summary>
		static Delegate? cb_getBoundingBox;
#pragma warning disable 0169
		/// <summary>
		/// Reached by name through the connector string in IBarcodeSource's Register attribute
		/// rather than by direct calls.
		/// </summary>
		static Delegate GetGetBoundingBoxHandler ()
		{
			// The first request creates the delegate; later requests return the same instance.
			if (cb_getBoundingBox == null)
				cb_getBoundingBox = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetBoundingBox);
			return cb_getBoundingBox;
		}

		/// <summary>
		/// native__this is borrowed from the Java caller, hence DoNotTransfer: the wrapper must not
		/// delete it. The managed Rect goes back as a new local reference to its Java peer, which
		/// the JNI caller then owns.
		/// </summary>
		static IntPtr n_GetBoundingBox (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.BoundingBox);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache; IntPtr.Zero means it has not been looked up yet.
		/// </summary>
		IntPtr id_getBoundingBox;
		public unsafe global::Android.Graphics.Rect BoundingBox {
			get {
				// Resolves getBoundingBox on class_ref once per instance; later calls reuse the
				// cached ID.
				if (id_getBoundingBox == IntPtr.Zero)
					id_getBoundingBox = JNIEnv.GetMethodID (class_ref, "getBoundingBox", "()Landroid/graphics/Rect;");
				// TransferLocalRef hands the local reference from CallObjectMethod to the returned
				// wrapper so it is not leaked; the ! only silences the nullable warning and checks
				// nothing at run time, so a null Java result comes back as null.
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.Rect> (JNIEnv.CallObjectMethod (Handle, id_getBoundingBox), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getCalendarEvent;
#pragma warning disable 0169
		static Delegate GetGetCalendarEventHandler ()
		{
			if (cb_getCalendarEvent == null)
				cb_getCalendarEvent = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetCalendarEvent);
			return cb_getCalendarEvent;
		}

		static IntPtr n_GetCalendarEvent (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Same conversion as n_GetBoundingBox: the managed payload object is returned as a
			// local reference to its Java peer.
			return JNIEnv.ToLocalJniHandle (__this.CalendarEvent);
		}
#pragma warning restore 0169

		IntPtr id_getCalendarEvent;
		public unsafe Barcode.CalendarEvent CalendarEvent {
			get {
				if (id_getCalendarEvent == IntPtr.Zero)
					id_getCalendarEvent = JNIEnv.GetMethodID (class_ref, "getCalendarEvent", "()Lcom/google/mlkit/vision/barcode/common/Barcode$CalendarEvent;");
				// Same lookup, call and wrap steps as BoundingBox, with the CalendarEvent
				// signature; a mistyped signature string would make GetMethodID fail on first use.
				return global::Java.Lang.Object.GetObject<Barcode.CalendarEvent> (JNIEnv.CallObjectMethod (Handle, id_getCalendarEvent), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getContactInfo;
#pragma warning disable 0169
		static Delegate GetGetContactInfoHandler ()
		{
			if (cb_getContactInfo == null)
				cb_getContactInfo = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetContactInfo);
			return cb_getContactInfo;
		}

		static IntPtr n_GetContactInfo (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.ContactInfo);
		}
#pragma warning restore 0169

		IntPtr id_getContactInfo;
		public unsafe Barcode.ContactInfo ContactInfo {
			get {
				if (id_getContactInfo == IntPtr.Zero)
					id_getContactInfo = JNIEnv.GetMethodID (class_ref, "getContactInfo", "()Lcom/google/mlkit/vision/barcode/common/Barcode$ContactInfo;");
				return global::Java.Lang.Object.GetObject<Barcode.ContactInfo> (JNIEnv.CallObjectMethod (Handle, id_getContactInfo), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getDisplayValue;
#pragma warning disable 0169
		static Delegate GetGetDisplayValueHandler ()
		{
			if (cb_getDisplayValue == null)
				cb_getDisplayValue = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDisplayValue);
			return cb_getDisplayValue;
		}

		static IntPtr n_GetDisplayValue (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Strings cross as new Java String objects built from the managed value, not as
			// wrapped peers.
			return JNIEnv.NewString (__this.DisplayValue);
		}
#pragma warning restore 0169

		IntPtr id_getDisplayValue;
		public unsafe string DisplayValue {
			get {
				if (id_getDisplayValue == IntPtr.Zero)
					id_getDisplayValue = JNIEnv.GetMethodID (class_ref, "getDisplayValue", "()Ljava/lang/String;");
				// GetString reads the Java String into a managed string and, with
				// TransferLocalRef, releases the local reference it was given.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getDisplayValue), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getDriverLicense;
#pragma warning disable 0169
		static Delegate GetGetDriverLicenseHandler ()
		{
			if (cb_getDriverLicense == null)
				cb_getDriverLicense = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDriverLicense);
			return cb_getDriverLicense;
		}

		static IntPtr n_GetDriverLicense (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.DriverLicense);
		}
#pragma warning restore 0169

		IntPtr id_getDriverLicense;
		public unsafe Barcode.DriverLicense DriverLicense {
			get {
				if (id_getDriverLicense == IntPtr.Zero)
					id_getDriverLicense = JNIEnv.GetMethodID (class_ref, "getDriverLicense", "()Lcom/google/mlkit/vision/barcode/common/Barcode$DriverLicense;");
				return global::Java.Lang.Object.GetObject<Barcode.DriverLicense> (JNIEnv.CallObjectMethod (Handle, id_getDriverLicense), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getEmail;
#pragma warning disable 0169
		static Delegate GetGetEmailHandler ()
		{
			if (cb_getEmail == null)
				cb_getEmail = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetEmail);
			return cb_getEmail;
		}

		static IntPtr n_GetEmail (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Email);
		}
#pragma warning restore 0169

		IntPtr id_getEmail;
		public unsafe Barcode.Email Email {
			get {
				if (id_getEmail == IntPtr.Zero)
					id_getEmail = JNIEnv.GetMethodID (class_ref, "getEmail", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Email;");
				return global::Java.Lang.Object.GetObject<Barcode.Email> (JNIEnv.CallObjectMethod (Handle, id_getEmail), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getFormat;
#pragma warning disable 0169
		static Delegate GetGetFormatHandler ()
		{
			// Uses the int-returning delegate shape, because getFormat returns a primitive rather
			// than an object reference.
			if (cb_getFormat == null)
				cb_getFormat = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetFormat);
			return cb_getFormat;
		}

		static int n_GetFormat (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// A primitive result needs no reference conversion, so it is returned as is.
			return __this.Format;
		}
#pragma warning restore 0169

		IntPtr id_getFormat;
		public unsafe int Format {
			get {
				if (id_getFormat == IntPtr.Zero)
					id_getFormat = JNIEnv.GetMethodID (class_ref, "getFormat", "()I");
				// CallIntMethod returns the Java int directly; there is no reference to own or
				// release.
				return JNIEnv.CallIntMethod (Handle, id_getFormat);
			}
		}

		static Delegate? cb_getGeoPoint;
#pragma warning disable 0169
		static Delegate GetGetGeoPointHandler ()
		{
			if (cb_getGeoPoint == null)
				cb_getGeoPoint = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetGeoPoint);
			return cb_getGeoPoint;
		}

		static IntPtr n_GetGeoPoint (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.GeoPoint);
		}
#pragma warning restore 0169

		IntPtr id_getGeoPoint;
		public unsafe Barcode.GeoPoint GeoPoint {
			get {
				if (id_getGeoPoint == IntPtr.Zero)
					id_getGeoPoint = JNIEnv.GetMethodID (class_ref, "getGeoPoint", "()Lcom/google/mlkit/vision/barcode/common/Barcode$GeoPoint;");
				return global::Java.Lang.Object.GetObject<Barcode.GeoPoint> (JNIEnv.CallObjectMethod (Handle, id_getGeoPoint), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getCornerPoints;
#pragma warning disable 0169
		static Delegate GetGetCornerPointsHandler ()
		{
			if (cb_getCornerPoints == null)
				cb_getCornerPoints = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetCornerPoints);
			return cb_getCornerPoints;
		}

		static IntPtr n_GetCornerPoints (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// NewArray builds a Java Point[] from the managed array and returns a local reference
			// to it for the Java caller.
			return JNIEnv.NewArray (__this.GetCornerPoints ());
		}
#pragma warning restore 0169

		IntPtr id_getCornerPoints;
		public unsafe global::Android.Graphics.Point[] GetCornerPoints ()
		{
			if (id_getCornerPoints == IntPtr.Zero)
				id_getCornerPoints = JNIEnv.GetMethodID (class_ref, "getCornerPoints", "()[Landroid/graphics/Point;");
			// GetArray turns the returned Java array into a managed array whose element type is
			// Point; TransferLocalRef releases the array's local reference.
			return (global::Android.Graphics.Point[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod (Handle, id_getCornerPoints), JniHandleOwnership.TransferLocalRef, typeof (global::Android.Graphics.Point))!;
		}

		static Delegate? cb_getPhone;
#pragma warning disable 0169
		static Delegate GetGetPhoneHandler ()
		{
			if (cb_getPhone == null)
				cb_getPhone = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetPhone);
			return cb_getPhone;
		}

		static IntPtr n_GetPhone (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Phone);
		}
#pragma warning restore 0169

		IntPtr id_getPhone;
		public unsafe Barcode.Phone Phone {
			get {
				if (id_getPhone == IntPtr.Zero)
					id_getPhone = JNIEnv.GetMethodID (class_ref, "getPhone", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Phone;");
				return global::Java.Lang.Object.GetObject<Barcode.Phone> (JNIEnv.CallObjectMethod (Handle, id_getPhone), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getRawBytes;
#pragma warning disable 0169
		static Delegate GetGetRawBytesHandler ()
		{
			if (cb_getRawBytes == null)
				cb_getRawBytes = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetRawBytes);
			return cb_getRawBytes;
		}

		static IntPtr n_GetRawBytes (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Creates a Java byte[] from the managed bytes for the Java caller.
			return JNIEnv.NewArray (__this.GetRawBytes ());
		}
#pragma warning restore 0169

		IntPtr id_getRawBytes;
		public unsafe byte[] GetRawBytes ()
		{
			if (id_getRawBytes == IntPtr.Zero)
				id_getRawBytes = JNIEnv.GetMethodID (class_ref, "getRawBytes", "()[B");
			// The byte element type passed to GetArray selects a byte array, which is why the cast
			// to byte[] holds.
			return (byte[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod (Handle, id_getRawBytes), JniHandleOwnership.TransferLocalRef, typeof (byte))!;
		}

		static Delegate? cb_getRawValue;
#pragma warning disable 0169
		static Delegate GetGetRawValueHandler ()
		{
			if (cb_getRawValue == null)
				cb_getRawValue = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetRawValue);
			return cb_getRawValue;
		}

		static IntPtr n_GetRawValue (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// As with DisplayValue, the managed string is returned as a new Java String.
			return JNIEnv.NewString (__this.RawValue);
		}
#pragma warning restore 0169

		IntPtr id_getRawValue;
		public unsafe string RawValue {
			get {
				if (id_getRawValue == IntPtr.Zero)
					id_getRawValue = JNIEnv.GetMethodID (class_ref, "getRawValue", "()Ljava/lang/String;");
				// Same string conversion as DisplayValue, against getRawValue.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getRawValue), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getSms;
#pragma warning disable 0169
		static Delegate GetGetSmsHandler ()
		{
			if (cb_getSms == null)
				cb_getSms = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetSms);
			return cb_getSms;
		}

		static IntPtr n_GetSms (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Sms);
		}
#pragma warning restore 0169

		IntPtr id_getSms;
		public unsafe Barcode.Sms Sms {
			get {
				if (id_getSms == IntPtr.Zero)
					id_getSms = JNIEnv.GetMethodID (class_ref, "getSms", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Sms;");
				return global::Java.Lang.Object.GetObject<Barcode.Sms> (JNIEnv.CallObjectMethod (Handle, id_getSms), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getUrl;
#pragma warning disable 0169
		static Delegate GetGetUrlHandler ()
		{
			if (cb_getUrl == null)
				cb_getUrl = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetUrl);
			return cb_getUrl;
		}

		static IntPtr n_GetUrl (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Url);
		}
#pragma warning restore 0169

		IntPtr id_getUrl;
		/// <summary>
		/// Returns Barcode.UrlBookmark, the payload type in getUrl's signature.
		/// </summary>
		public unsafe Barcode.UrlBookmark Url {
			get {
				if (id_getUrl == IntPtr.Zero)
					id_getUrl = JNIEnv.GetMethodID (class_ref, "getUrl", "()Lcom/google/mlkit/vision/barcode/common/Barcode$UrlBookmark;");
				return global::Java.Lang.Object.GetObject<Barcode.UrlBookmark> (JNIEnv.CallObjectMethod (Handle, id_getUrl), JniHandleOwnership.TransferLocalRef)!;
			}
		}

		static Delegate? cb_getValueType;
#pragma warning disable 0169
		static Delegate GetGetValueTypeHandler ()
		{
			if (cb_getValueType == null)
				cb_getValueType = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetValueType);
			return cb_getValueType;
		}

		static int n_GetValueType (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.ValueType;
		}
#pragma warning restore 0169

		IntPtr id_getValueType;
		public unsafe int ValueType {
			get {
				if (id_getValueType == IntPtr.Zero)
					id_getValueType = JNIEnv.GetMethodID (class_ref, "getValueType", "()I");
				// Primitive int from CallIntMethod, returned without conversion.
				return JNIEnv.CallIntMethod (Handle, id_getValueType);
			}
		}

		static Delegate? cb_getWifi;
#pragma warning disable 0169
		static Delegate GetGetWifiHandler ()
		{
			if (cb_getWifi == null)
				cb_getWifi = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetWifi);
			return cb_getWifi;
		}

		static IntPtr n_GetWifi (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Wifi);
		}
#pragma warning restore 0169

		IntPtr id_getWifi;
		/// <summary>
		/// Last payload getter, built from the same lookup, call and wrap steps as the others.
		/// </summary>
		public unsafe Barcode.WiFi Wifi {
			get {
				if (id_getWifi == IntPtr.Zero)
					id_getWifi = JNIEnv.GetMethodID (class_ref, "getWifi", "()Lcom/google/mlkit/vision/barcode/common/Barcode$WiFi;");
				return global::Java.Lang.Object.GetObject<Barcode.WiFi> (JNIEnv.CallObjectMethod (Handle, id_getWifi), JniHandleOwnership.TransferLocalRef)!;
			}
		}

	}
}
