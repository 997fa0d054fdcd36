/*
 * Wraps a Java barcode result and its nested value classes as managed peers, so C# reads every
 * field through a JNI call on the underlying Java object rather than from data stored here. Every
 * class keeps one static JniPeerMembers table naming its Java class, and each property or Get
 * method passes a name-plus-signature key to that table. The table invokes the Java getter, and
 * the returned value or local reference is turned into an int, double, bool, string, managed
 * array, list wrapper or another peer. The outer Barcode peer hands out the nested peers, and the
 * contact and calendar-event peers hand out further address, email, phone, name and date-time
 * peers. Each getter is also paired with a cached delegate and a static n_ callback, named in its
 * Register attribute, so Java can reach a managed subclass's override along the same path in
 * reverse.
 */
#nullable restore
using System;
using Android.Runtime;
using Java.Interop;

namespace Xamarin.Google.MLKit.Vision.Barcode.Common {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']"
	[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode", DoNotGenerateAcw=true)]
	public partial class Barcode : global::Java.Lang.Object {
		/// <summary>
		/// Raw JNI class handle for the Java Barcode class, taken from the shared _members table.
		/// It lets code in this assembly pass a jclass to JNI calls. The handle belongs to that
		/// table, so callers use it without deleting it.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Hands the Java.Lang.Object base this type's member table, so instance calls made through
		/// the base class resolve against the Java Barcode class. A subclass reports this same
		/// table unless it overrides the property.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Paired with ThresholdType, this gives the runtime a reference point for dispatch. It
		/// compares an instance's managed type with ThresholdType to decide whether a call can go
		/// out as an ordinary virtual Java call, or must be made non-virtually against this class.
		/// Without the pair, a managed override could call back into itself.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// The managed type recorded in _members, used in the threshold comparison above. A
		/// subclass that does not override this property still reports Barcode here.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The runtime uses this to wrap a Java object that already exists: javaReference is its
		/// JNI handle, and transfer says whether the new peer adopts that reference. With
		/// TransferLocalRef, the caller's local ref is released once the peer holds its own
		/// reference. No public constructor is declared, so Barcode peers come only from references
		/// handed over by Java.
		/// </summary>
		protected Barcode (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Address']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$Address", DoNotGenerateAcw=true)]
		public partial class Address : global::Java.Lang.Object {
			/// <summary>
			/// Same lookup as the outer class handle, but resolved from Address's own table. Its
			/// JNI name separates the nested Java class with a dollar sign, as in Barcode$Address.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Supplies Address's own table to the base class, so members are resolved on
			/// Barcode$Address rather than on the outer Barcode class.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold handle for Address. Because each nested type has its own members table,
			/// the choice between virtual and non-virtual dispatch is made separately for each
			/// nested type.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// The managed type against which a subclass of Address is compared when the runtime
			/// picks a dispatch path.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Address peers appear when Java hands back an Address object, for example as elements
			/// of the list returned by ContactInfo.Addresses. The transfer flag decides whether the
			/// incoming reference is adopted or only borrowed.
			/// </summary>
			protected Address (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Caches the delegate Java calls when a managed subclass overrides Type. It starts
			/// null, is filled on the first request by the handler below, and is reused afterwards.
			/// </summary>
			static Delegate cb_getType;
#pragma warning disable 0169
			/// <summary>
			/// Named as the third string of the Register attribute on Type's getter, and looked up
			/// by that name during JNI registration, so renaming it means updating that string too.
			/// JNINativeWrapper.CreateDelegate wraps n_GetType so that a managed exception thrown
			/// inside is handed to the runtime's exception handling instead of unwinding through
			/// the native frame.
			/// </summary>
			static Delegate GetGetTypeHandler ()
			{
				// The delegate is built only on the first request; later requests return the
				// stored instance instead of wrapping n_GetType again.
				if (cb_getType == null)
					cb_getType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetType);
				return cb_getType;
			}

			/// <summary>
			/// Entry point Java uses for getType() when the receiver's class is a managed subclass.
			/// jnienv is the calling thread's JNI environment and native__this is the Java
			/// receiver. The int result is returned as is, since a C# int matches a Java int.
			/// </summary>
			static int n_GetType (IntPtr jnienv, IntPtr native__this)
			{
				// DoNotTransfer is used because native__this is a local reference owned by the JNI
				// caller, so the peer lookup must not delete it. The trailing ! tells the compiler
				// the lookup is expected to yield a peer for a live receiver.
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Address __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Address> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// Reads the virtual property, so a subclass override supplies the value. Java
				// therefore gets the managed answer rather than looping back into its own getter.
				int __ret = __this.Type;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Delegate cache for the getAddressLines callback, filled lazily by the handler that
			/// follows.
			/// </summary>
			static Delegate cb_getAddressLines;
#pragma warning disable 0169
			/// <summary>
			/// Connector named in GetAddressLines' Register attribute. The Func shape (IntPtr,
			/// IntPtr) returning IntPtr matches a JNI method that returns an object reference.
			/// </summary>
			static Delegate GetGetAddressLinesHandler ()
			{
				if (cb_getAddressLines == null)
					cb_getAddressLines = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAddressLines);
				return cb_getAddressLines;
			}

			/// <summary>
			/// Reverse path for getAddressLines(): the managed array returned by an override is
			/// turned into a new Java String[] local reference. The JNI caller takes ownership of
			/// that reference.
			/// </summary>
			static IntPtr n_GetAddressLines (IntPtr jnienv, IntPtr native__this)
			{
				// Borrows the caller's receiver reference without taking ownership, as in every
				// callback of this file.
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Address __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Address> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				var __ret = __this.GetAddressLines ();
				// JNIEnv.NewArray builds a fresh Java array and copies each string into it. A null
				// managed array becomes a null Java reference rather than an empty array.
				return JNIEnv.NewArray (__ret);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Address']/method[@name='getType' and count(parameter)=0]"
			public virtual unsafe int Type {
				// Binds the getter to Java getType with signature ()I, meaning no parameters and
				// an int result. The third string names the connector above.
				[Register ("getType", "()I", "GetGetTypeHandler")]
				get {
					const string __id = "getType.()I";
					// The null argument list matches the empty parameter list. The Java int comes
					// straight back with no conversion step.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Address']/method[@name='getAddressLines' and count(parameter)=0]"
			[Register ("getAddressLines", "()[Ljava/lang/String;", "GetGetAddressLinesHandler")]
			public virtual unsafe string[]? GetAddressLines ()
			{
				// Key for a zero-argument method returning String[]. The bracket marks an array,
				// and Ljava/lang/String; names its element class.
				const string __id = "getAddressLines.()[Ljava/lang/String;";
				try {
					// The Java call yields a local reference to the array, or a null reference if
					// the getter returned null.
					JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// GetArray copies the elements into a new managed string[] and, under
					// TransferLocalRef, deletes the local reference afterwards. A null handle
					// gives null, which is why the cast is nullable. Changing the returned array
					// does not change the Java object.
					return (string[]?) JNIEnv.GetArray (__r.Handle, JniHandleOwnership.TransferLocalRef, typeof (string));
				} finally {
				}
			}

			/// <summary>
			/// A single table shared by all Address peers, holding the JNI class name and the
			/// managed type. class_ref, the threshold values and every method ID lookup for this
			/// type come from it. As a static readonly field, it is created once when the type is
			/// first initialized.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$Address", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Address));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$CalendarDateTime", DoNotGenerateAcw=true)]
		public partial class CalendarDateTime : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$CalendarDateTime, obtained through this class's own
			/// table.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Points base-class calls at CalendarDateTime's table rather than the outer Barcode
			/// table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class for date-time peers; it works as described for the outer class, but
			/// is checked against this nested type.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that a CalendarDateTime subclass is measured against when the runtime
			/// chooses between virtual and non-virtual calls.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers arise from CalendarEvent.Start and CalendarEvent.End. They hold no
			/// managed fields, so each property read below is a fresh JNI call and reflects the
			/// Java object as it is at that moment.
			/// </summary>
			protected CalendarDateTime (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getDay callback delegate; it stays null until a managed override is
			/// registered with Java.
			/// </summary>
			static Delegate cb_getDay;
#pragma warning disable 0169
			/// <summary>
			/// Connector for Day, matched by name to the string in the getter's Register attribute.
			/// </summary>
			static Delegate GetGetDayHandler ()
			{
				if (cb_getDay == null)
					cb_getDay = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetDay);
				return cb_getDay;
			}

			/// <summary>
			/// Java reaches this when getDay() is invoked on a Java object backed by a managed
			/// subclass. It returns the override's int unchanged.
			/// </summary>
			static int n_GetDay (IntPtr jnienv, IntPtr native__this)
			{
				// The receiver reference is borrowed with DoNotTransfer, so the JNI caller keeps
				// ownership and frees it.
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.Day;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getHours callback, built on demand by the handler below.
			/// </summary>
			static Delegate cb_getHours;
#pragma warning disable 0169
			static Delegate GetGetHoursHandler ()
			{
				if (cb_getHours == null)
					cb_getHours = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetHours);
				return cb_getHours;
			}

			/// <summary>
			/// Reverse path for getHours(): the managed Hours value is returned to Java as a plain
			/// int.
			/// </summary>
			static int n_GetHours (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.Hours;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the isUtc callback; its delegate type returns bool rather than int.
			/// </summary>
			static Delegate cb_isUtc;
#pragma warning disable 0169
			/// <summary>
			/// Connector for IsUtc. The Func returns bool, which the JNI boundary carries as a Java
			/// boolean.
			/// </summary>
			static Delegate GetIsUtcHandler ()
			{
				if (cb_isUtc == null)
					cb_isUtc = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsUtc);
				return cb_isUtc;
			}

			/// <summary>
			/// Returns the override's IsUtc value to Java. The managed bool maps to the Java
			/// boolean result of isUtc().
			/// </summary>
			static bool n_IsUtc (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				bool __ret = __this.IsUtc;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getMinutes callback delegate.
			/// </summary>
			static Delegate cb_getMinutes;
#pragma warning disable 0169
			static Delegate GetGetMinutesHandler ()
			{
				if (cb_getMinutes == null)
					cb_getMinutes = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetMinutes);
				return cb_getMinutes;
			}

			/// <summary>
			/// Reverse path for getMinutes(); the int passes through untouched.
			/// </summary>
			static int n_GetMinutes (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.Minutes;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getMonth callback delegate.
			/// </summary>
			static Delegate cb_getMonth;
#pragma warning disable 0169
			static Delegate GetGetMonthHandler ()
			{
				if (cb_getMonth == null)
					cb_getMonth = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetMonth);
				return cb_getMonth;
			}

			/// <summary>
			/// Reverse path for getMonth(). Whatever range the managed override uses reaches Java
			/// unchanged, since no conversion happens here.
			/// </summary>
			static int n_GetMonth (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.Month;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getRawValue callback. This static belongs to CalendarDateTime alone
			/// and is separate from the outer Barcode's field of the same name.
			/// </summary>
			static Delegate cb_getRawValue;
#pragma warning disable 0169
			static Delegate GetGetRawValueHandler ()
			{
				if (cb_getRawValue == null)
					cb_getRawValue = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRawValue);
				return cb_getRawValue;
			}

			/// <summary>
			/// Turns the override's RawValue string into a new Java String local reference for the
			/// JNI caller.
			/// </summary>
			static IntPtr n_GetRawValue (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.RawValue;
				// NewString creates a Java string from the managed text, and a null string becomes
				// a null reference. The caller owns the returned local reference.
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getSeconds callback delegate.
			/// </summary>
			static Delegate cb_getSeconds;
#pragma warning disable 0169
			static Delegate GetGetSecondsHandler ()
			{
				if (cb_getSeconds == null)
					cb_getSeconds = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetSeconds);
				return cb_getSeconds;
			}

			/// <summary>
			/// Reverse path for getSeconds(), returning the managed int directly.
			/// </summary>
			static int n_GetSeconds (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.Seconds;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getYear callback delegate.
			/// </summary>
			static Delegate cb_getYear;
#pragma warning disable 0169
			static Delegate GetGetYearHandler ()
			{
				if (cb_getYear == null)
					cb_getYear = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetYear);
				return cb_getYear;
			}

			/// <summary>
			/// Reverse path for getYear(), returning the managed int directly.
			/// </summary>
			static int n_GetYear (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.Year;
				return __ret;
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']/method[@name='getDay' and count(parameter)=0]"
			public virtual unsafe int Day {
				// Binds Day to Java getDay with signature ()I. The last argument names the
				// connector used when a subclass overrides Day.
				[Register ("getDay", "()I", "GetGetDayHandler")]
				get {
					// Cache key built from the name and signature: getDay followed by a dot and
					// ()I.
					const string __id = "getDay.()I";
					// Calls through the member table. For a plain peer this runs the Java getter,
					// and the int result needs no marshaling.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']/method[@name='getHours' and count(parameter)=0]"
			public virtual unsafe int Hours {
				// Binds Hours to Java getHours with signature ()I, meaning no arguments and an int
				// result.
				[Register ("getHours", "()I", "GetGetHoursHandler")]
				get {
					const string __id = "getHours.()I";
					// Each read crosses JNI, so code that reads several fields in a loop pays for
					// one Java call per read.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']/method[@name='isUtc' and count(parameter)=0]"
			public virtual unsafe bool IsUtc {
				// Z is the JNI code for boolean. The Java name keeps its is prefix, so the binding
				// is isUtc rather than getIsUtc.
				[Register ("isUtc", "()Z", "GetIsUtcHandler")]
				get {
					const string __id = "isUtc.()Z";
					// InvokeVirtualBooleanMethod converts the Java boolean result into a C# bool.
					return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']/method[@name='getMinutes' and count(parameter)=0]"
			public virtual unsafe int Minutes {
				// Binds Minutes to Java getMinutes with signature ()I.
				[Register ("getMinutes", "()I", "GetGetMinutesHandler")]
				get {
					const string __id = "getMinutes.()I";
					// Same int path as Day. Nothing is cached in the peer, so the value is read
					// fresh on each access.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']/method[@name='getMonth' and count(parameter)=0]"
			public virtual unsafe int Month {
				// Binds Month to Java getMonth with signature ()I. The number comes from Java as
				// is, with no offset applied here.
				[Register ("getMonth", "()I", "GetGetMonthHandler")]
				get {
					const string __id = "getMonth.()I";
					// Returns the Java int unchanged. Whether the month count starts at 0 or 1 is
					// decided by the Java side, not by this getter.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']/method[@name='getRawValue' and count(parameter)=0]"
			public virtual unsafe string? RawValue {
				// The signature ()Ljava/lang/String; marks a zero-argument getter returning a Java
				// String object. The getter therefore takes the object-reference path rather than
				// a primitive one.
				[Register ("getRawValue", "()Ljava/lang/String;", "GetGetRawValueHandler")]
				get {
					// Key string for the String-returning getRawValue, used only within this
					// class's table.
					const string __id = "getRawValue.()Ljava/lang/String;";
					try {
						// The result is a local JNI reference to the Java string, or a null
						// reference.
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// GetString copies the characters into a managed string and, under
						// TransferLocalRef, deletes the local reference. This keeps repeated reads
						// from piling up local references. A null reference yields null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']/method[@name='getSeconds' and count(parameter)=0]"
			public virtual unsafe int Seconds {
				// Binds Seconds to Java getSeconds with signature ()I.
				[Register ("getSeconds", "()I", "GetGetSecondsHandler")]
				get {
					const string __id = "getSeconds.()I";
					// Returns the Java int directly; no range check is applied.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarDateTime']/method[@name='getYear' and count(parameter)=0]"
			public virtual unsafe int Year {
				// Binds Year to Java getYear with signature ()I.
				[Register ("getYear", "()I", "GetGetYearHandler")]
				get {
					const string __id = "getYear.()I";
					// Cache key getYear.()I. A typo here would only surface at run time, when the
					// method lookup fails.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			/// <summary>
			/// Per-type table for CalendarDateTime, naming Barcode$CalendarDateTime. Every getter
			/// in this class resolves its Java method through it.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$CalendarDateTime", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarEvent']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$CalendarEvent", DoNotGenerateAcw=true)]
		public partial class CalendarEvent : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$CalendarEvent from this type's own table.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class CalendarEvent's table so member lookups target the event class.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class for event peers, used when the runtime compares a subclass against
			/// this type.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type against which a CalendarEvent subclass is compared when choosing a
			/// dispatch path.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers are returned by Barcode.GetCalendarEvent. The string properties and the
			/// two date-time properties below each make a separate JNI call.
			/// </summary>
			protected CalendarEvent (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getDescription callback, filled lazily.
			/// </summary>
			static Delegate cb_getDescription;
#pragma warning disable 0169
			static Delegate GetGetDescriptionHandler ()
			{
				if (cb_getDescription == null)
					cb_getDescription = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDescription);
				return cb_getDescription;
			}

			/// <summary>
			/// Reverse path for getDescription(): the override's string is turned into a new Java
			/// string local reference, and null becomes a null reference.
			/// </summary>
			static IntPtr n_GetDescription (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Description;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getEnd callback; its delegate returns an object handle.
			/// </summary>
			static Delegate cb_getEnd;
#pragma warning disable 0169
			static Delegate GetGetEndHandler ()
			{
				if (cb_getEnd == null)
					cb_getEnd = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetEnd);
				return cb_getEnd;
			}

			/// <summary>
			/// Reverse path for getEnd(): ToLocalJniHandle creates a new local reference to the
			/// Java object behind the returned peer, so the caller can own it. A null peer gives a
			/// zero handle.
			/// </summary>
			static IntPtr n_GetEnd (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// Reads End through the virtual property, so the CalendarDateTime produced by an
				// override is what Java receives.
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime? __ret = __this.End;
				return JNIEnv.ToLocalJniHandle (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getLocation callback delegate.
			/// </summary>
			static Delegate cb_getLocation;
#pragma warning disable 0169
			static Delegate GetGetLocationHandler ()
			{
				if (cb_getLocation == null)
					cb_getLocation = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetLocation);
				return cb_getLocation;
			}

			/// <summary>
			/// Converts the managed Location text into a Java string for the JNI caller.
			/// </summary>
			static IntPtr n_GetLocation (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Location;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getOrganizer callback delegate.
			/// </summary>
			static Delegate cb_getOrganizer;
#pragma warning disable 0169
			static Delegate GetGetOrganizerHandler ()
			{
				if (cb_getOrganizer == null)
					cb_getOrganizer = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetOrganizer);
				return cb_getOrganizer;
			}

			/// <summary>
			/// Reverse path for getOrganizer(), using the same string conversion as the other text
			/// fields.
			/// </summary>
			static IntPtr n_GetOrganizer (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Organizer;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getStart callback delegate.
			/// </summary>
			static Delegate cb_getStart;
#pragma warning disable 0169
			static Delegate GetGetStartHandler ()
			{
				if (cb_getStart == null)
					cb_getStart = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetStart);
				return cb_getStart;
			}

			/// <summary>
			/// Returns the Start peer's Java object as a fresh local reference, mirroring n_GetEnd.
			/// </summary>
			static IntPtr n_GetStart (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime? __ret = __this.Start;
				return JNIEnv.ToLocalJniHandle (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getStatus callback delegate.
			/// </summary>
			static Delegate cb_getStatus;
#pragma warning disable 0169
			static Delegate GetGetStatusHandler ()
			{
				if (cb_getStatus == null)
					cb_getStatus = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetStatus);
				return cb_getStatus;
			}

			/// <summary>
			/// Reverse path for getStatus(); Status is plain text here, not a numeric code.
			/// </summary>
			static IntPtr n_GetStatus (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Status;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getSummary callback delegate.
			/// </summary>
			static Delegate cb_getSummary;
#pragma warning disable 0169
			static Delegate GetGetSummaryHandler ()
			{
				if (cb_getSummary == null)
					cb_getSummary = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSummary);
				return cb_getSummary;
			}

			/// <summary>
			/// Converts the override's Summary into a Java string reference.
			/// </summary>
			static IntPtr n_GetSummary (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Summary;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarEvent']/method[@name='getDescription' and count(parameter)=0]"
			public virtual unsafe string? Description {
				// Binds Description to Java getDescription, which returns a String.
				[Register ("getDescription", "()Ljava/lang/String;", "GetGetDescriptionHandler")]
				get {
					const string __id = "getDescription.()Ljava/lang/String;";
					try {
						// Yields a local reference that the next line consumes and releases.
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the Java text into a managed string, then deletes the local
						// reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarEvent']/method[@name='getEnd' and count(parameter)=0]"
			public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime? End {
				// The return type in the signature names the nested Java class with a dollar sign,
				// in the L...; form JNI uses for object types.
				[Register ("getEnd", "()Lcom/google/mlkit/vision/barcode/common/Barcode$CalendarDateTime;", "GetGetEndHandler")]
				get {
					// Key for getEnd. It must reproduce the full object signature, including the
					// package path.
					const string __id = "getEnd.()Lcom/google/mlkit/vision/barcode/common/Barcode$CalendarDateTime;";
					// GetObject reuses an existing peer if one is already registered for the same
					// Java object; otherwise it builds one through CalendarDateTime's protected
					// constructor. TransferLocalRef lets it release the call's local reference,
					// and a null result gives null.
					return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarEvent']/method[@name='getLocation' and count(parameter)=0]"
			public virtual unsafe string? Location {
				// Binds Location to Java getLocation, a String getter.
				[Register ("getLocation", "()Ljava/lang/String;", "GetGetLocationHandler")]
				get {
					const string __id = "getLocation.()Ljava/lang/String;";
					try {
						// Invokes getLocation on this instance through the member table.
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// A null Java string comes back as null, not as an empty string.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarEvent']/method[@name='getOrganizer' and count(parameter)=0]"
			public virtual unsafe string? Organizer {
				// Binds Organizer to Java getOrganizer, a String getter.
				[Register ("getOrganizer", "()Ljava/lang/String;", "GetGetOrganizerHandler")]
				get {
					const string __id = "getOrganizer.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Converts the Java text to managed form and drops the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarEvent']/method[@name='getStart' and count(parameter)=0]"
			public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime? Start {
				// Binds Start to Java getStart, which returns a CalendarDateTime object.
				[Register ("getStart", "()Lcom/google/mlkit/vision/barcode/common/Barcode$CalendarDateTime;", "GetGetStartHandler")]
				get {
					const string __id = "getStart.()Lcom/google/mlkit/vision/barcode/common/Barcode$CalendarDateTime;";
					// Works like End: it wraps the returned reference in a CalendarDateTime peer,
					// or yields null when Java returns null.
					return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarDateTime> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarEvent']/method[@name='getStatus' and count(parameter)=0]"
			public virtual unsafe string? Status {
				// Binds Status to Java getStatus, a String getter.
				[Register ("getStatus", "()Ljava/lang/String;", "GetGetStatusHandler")]
				get {
					const string __id = "getStatus.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the Java text into a managed string and deletes the local
						// reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.CalendarEvent']/method[@name='getSummary' and count(parameter)=0]"
			public virtual unsafe string? Summary {
				// Binds Summary to Java getSummary, a String getter.
				[Register ("getSummary", "()Ljava/lang/String;", "GetGetSummaryHandler")]
				get {
					const string __id = "getSummary.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the managed copy of the Java string, or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <summary>
			/// Table naming Barcode$CalendarEvent. Start, End and every text property of this class
			/// use it.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$CalendarEvent", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.ContactInfo']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$ContactInfo", DoNotGenerateAcw=true)]
		public partial class ContactInfo : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$ContactInfo.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class ContactInfo's own member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class used when the runtime handles a ContactInfo subclass.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that a ContactInfo subclass is compared against when the runtime picks
			/// a dispatch path.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers are returned by Barcode.GetContactInfo. They link onward to Address,
			/// Email, Phone and PersonName peers through the properties below.
			/// </summary>
			protected ContactInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getAddresses callback delegate.
			/// </summary>
			static Delegate cb_getAddresses;
#pragma warning disable 0169
			static Delegate GetGetAddressesHandler ()
			{
				if (cb_getAddresses == null)
					cb_getAddresses = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAddresses);
				return cb_getAddresses;
			}

			/// <summary>
			/// Reverse path for getAddresses(): the override's IList of Address is turned into a
			/// Java list local reference for the caller.
			/// </summary>
			static IntPtr n_GetAddresses (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// Reads the virtual Addresses property. An override may return any IList, not
				// necessarily one that came from Java.
				var __ret = __this.Addresses;
				// If the list is already a JavaList, ToLocalJniHandle returns a new local
				// reference to its Java list. Otherwise it copies the elements into a new Java
				// list first. A null list becomes a null reference.
				return global::Android.Runtime.JavaList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Address>.ToLocalJniHandle (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getEmails callback delegate.
			/// </summary>
			static Delegate cb_getEmails;
#pragma warning disable 0169
			static Delegate GetGetEmailsHandler ()
			{
				if (cb_getEmails == null)
					cb_getEmails = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetEmails);
				return cb_getEmails;
			}

			/// <summary>
			/// Reverse path for getEmails(), converting an IList of Email into a Java list.
			/// </summary>
			static IntPtr n_GetEmails (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				var __ret = __this.Emails;
				// Uses the same list conversion as Addresses, with Email as the element type.
				return global::Android.Runtime.JavaList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email>.ToLocalJniHandle (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getName callback delegate.
			/// </summary>
			static Delegate cb_getName;
#pragma warning disable 0169
			static Delegate GetGetNameHandler ()
			{
				if (cb_getName == null)
					cb_getName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetName);
				return cb_getName;
			}

			/// <summary>
			/// Returns the override's PersonName peer to Java as a new local reference, or a zero
			/// handle for null.
			/// </summary>
			static IntPtr n_GetName (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName? __ret = __this.Name;
				return JNIEnv.ToLocalJniHandle (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getOrganization callback delegate.
			/// </summary>
			static Delegate cb_getOrganization;
#pragma warning disable 0169
			static Delegate GetGetOrganizationHandler ()
			{
				if (cb_getOrganization == null)
					cb_getOrganization = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetOrganization);
				return cb_getOrganization;
			}

			/// <summary>
			/// Reverse path for getOrganization(), a plain string conversion.
			/// </summary>
			static IntPtr n_GetOrganization (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Organization;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getPhones callback delegate.
			/// </summary>
			static Delegate cb_getPhones;
#pragma warning disable 0169
			static Delegate GetGetPhonesHandler ()
			{
				if (cb_getPhones == null)
					cb_getPhones = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPhones);
				return cb_getPhones;
			}

			/// <summary>
			/// Reverse path for getPhones(): the IList of Phone is handed to Java as a list
			/// reference.
			/// </summary>
			static IntPtr n_GetPhones (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				var __ret = __this.Phones;
				return global::Android.Runtime.JavaList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone>.ToLocalJniHandle (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getTitle callback. This one belongs to ContactInfo; UrlBookmark has
			/// its own field with the same name.
			/// </summary>
			static Delegate cb_getTitle;
#pragma warning disable 0169
			static Delegate GetGetTitleHandler ()
			{
				if (cb_getTitle == null)
					cb_getTitle = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTitle);
				return cb_getTitle;
			}

			/// <summary>
			/// Converts the contact Title string into a Java string reference.
			/// </summary>
			static IntPtr n_GetTitle (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Title;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getUrls callback delegate.
			/// </summary>
			static Delegate cb_getUrls;
#pragma warning disable 0169
			static Delegate GetGetUrlsHandler ()
			{
				if (cb_getUrls == null)
					cb_getUrls = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetUrls);
				return cb_getUrls;
			}

			/// <summary>
			/// Reverse path for getUrls(), where the elements are strings rather than peers.
			/// </summary>
			static IntPtr n_GetUrls (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				var __ret = __this.Urls;
				// JavaList<string> marshals each element as a Java String when the list has to be
				// built.
				return global::Android.Runtime.JavaList<string>.ToLocalJniHandle (__ret);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.ContactInfo']/method[@name='getAddresses' and count(parameter)=0]"
			public virtual unsafe global::System.Collections.Generic.IList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Address>? Addresses {
				// The signature says only java/util/List because Java generics are erased. The
				// element type comes from the JavaList<Address> type argument used below.
				[Register ("getAddresses", "()Ljava/util/List;", "GetGetAddressesHandler")]
				get {
					// Key getAddresses.()Ljava/util/List;, resolved once per table and then
					// cached.
					const string __id = "getAddresses.()Ljava/util/List;";
					try {
						// Produces a local reference to the Java list, or a null reference.
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// FromJniHandle wraps the Java list in a JavaList<Address> instead of
						// copying it, and releases the local reference under TransferLocalRef.
						// Elements become Address peers as they are read, and a null handle gives
						// null.
						return global::Android.Runtime.JavaList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Address>.FromJniHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.ContactInfo']/method[@name='getEmails' and count(parameter)=0]"
			public virtual unsafe global::System.Collections.Generic.IList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email>? Emails {
				// Binds Emails to Java getEmails, an erased List getter.
				[Register ("getEmails", "()Ljava/util/List;", "GetGetEmailsHandler")]
				get {
					const string __id = "getEmails.()Ljava/util/List;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Wraps the Java list with Email as the element type. Elements are
						// converted to Email peers as they are read.
						return global::Android.Runtime.JavaList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email>.FromJniHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.ContactInfo']/method[@name='getName' and count(parameter)=0]"
			public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName? Name {
				// Binds Name to Java getName, which returns a PersonName object.
				[Register ("getName", "()Lcom/google/mlkit/vision/barcode/common/Barcode$PersonName;", "GetGetNameHandler")]
				get {
					const string __id = "getName.()Lcom/google/mlkit/vision/barcode/common/Barcode$PersonName;";
					// Wraps the returned reference in a PersonName peer, or yields null when Java
					// returns null.
					return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.ContactInfo']/method[@name='getOrganization' and count(parameter)=0]"
			public virtual unsafe string? Organization {
				// Binds Organization to Java getOrganization, a String getter.
				[Register ("getOrganization", "()Ljava/lang/String;", "GetGetOrganizationHandler")]
				get {
					const string __id = "getOrganization.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.ContactInfo']/method[@name='getPhones' and count(parameter)=0]"
			public virtual unsafe global::System.Collections.Generic.IList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone>? Phones {
				// Binds Phones to Java getPhones, an erased List getter.
				[Register ("getPhones", "()Ljava/util/List;", "GetGetPhonesHandler")]
				get {
					const string __id = "getPhones.()Ljava/util/List;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Wraps the Java list as a list of Phone peers. Reading an element
						// converts it through a JNI call.
						return global::Android.Runtime.JavaList<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone>.FromJniHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.ContactInfo']/method[@name='getTitle' and count(parameter)=0]"
			public virtual unsafe string? Title {
				// Binds Title to Java getTitle on ContactInfo. This resolves against
				// Barcode$ContactInfo, not against UrlBookmark.
				[Register ("getTitle", "()Ljava/lang/String;", "GetGetTitleHandler")]
				get {
					const string __id = "getTitle.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the contact title as a managed string, or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.ContactInfo']/method[@name='getUrls' and count(parameter)=0]"
			public virtual unsafe global::System.Collections.Generic.IList<string>? Urls {
				// Binds Urls to Java getUrls, an erased List getter whose elements are handled as
				// strings.
				[Register ("getUrls", "()Ljava/util/List;", "GetGetUrlsHandler")]
				get {
					const string __id = "getUrls.()Ljava/util/List;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Wraps the Java list as a list of strings, each converted from a Java
						// String when read.
						return global::Android.Runtime.JavaList<string>.FromJniHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <summary>
			/// Table naming Barcode$ContactInfo. All seven properties of this class resolve their
			/// Java methods through it.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$ContactInfo", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$DriverLicense", DoNotGenerateAcw=true)]
		public partial class DriverLicense : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$DriverLicense.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class DriverLicense's member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class for license peers when a subclass is involved.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that a DriverLicense subclass is compared against.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers are returned by Barcode.GetDriverLicense. Every property of this class
			/// is a String getter, so each one follows the same three steps: call Java, copy the
			/// text, release the reference.
			/// </summary>
			protected DriverLicense (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getAddressCity callback delegate.
			/// </summary>
			static Delegate cb_getAddressCity;
#pragma warning disable 0169
			static Delegate GetGetAddressCityHandler ()
			{
				if (cb_getAddressCity == null)
					cb_getAddressCity = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAddressCity);
				return cb_getAddressCity;
			}

			/// <summary>
			/// Reverse path for getAddressCity(), returning a new Java string or a null reference.
			/// </summary>
			static IntPtr n_GetAddressCity (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.AddressCity;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getAddressState callback delegate.
			/// </summary>
			static Delegate cb_getAddressState;
#pragma warning disable 0169
			static Delegate GetGetAddressStateHandler ()
			{
				if (cb_getAddressState == null)
					cb_getAddressState = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAddressState);
				return cb_getAddressState;
			}

			/// <summary>
			/// Converts the override's AddressState into a Java string for the caller.
			/// </summary>
			static IntPtr n_GetAddressState (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.AddressState;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getAddressStreet callback delegate.
			/// </summary>
			static Delegate cb_getAddressStreet;
#pragma warning disable 0169
			static Delegate GetGetAddressStreetHandler ()
			{
				if (cb_getAddressStreet == null)
					cb_getAddressStreet = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAddressStreet);
				return cb_getAddressStreet;
			}

			/// <summary>
			/// Reverse path for getAddressStreet(), a plain string conversion.
			/// </summary>
			static IntPtr n_GetAddressStreet (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.AddressStreet;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getAddressZip callback delegate.
			/// </summary>
			static Delegate cb_getAddressZip;
#pragma warning disable 0169
			static Delegate GetGetAddressZipHandler ()
			{
				if (cb_getAddressZip == null)
					cb_getAddressZip = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAddressZip);
				return cb_getAddressZip;
			}

			/// <summary>
			/// The zip value crosses as text, so leading zeros in the managed string reach Java
			/// intact.
			/// </summary>
			static IntPtr n_GetAddressZip (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.AddressZip;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getBirthDate callback delegate.
			/// </summary>
			static Delegate cb_getBirthDate;
#pragma warning disable 0169
			static Delegate GetGetBirthDateHandler ()
			{
				if (cb_getBirthDate == null)
					cb_getBirthDate = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetBirthDate);
				return cb_getBirthDate;
			}

			/// <summary>
			/// Reverse path for getBirthDate(). The date is passed as a string, with no date type
			/// involved.
			/// </summary>
			static IntPtr n_GetBirthDate (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.BirthDate;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getDocumentType callback delegate.
			/// </summary>
			static Delegate cb_getDocumentType;
#pragma warning disable 0169
			static Delegate GetGetDocumentTypeHandler ()
			{
				if (cb_getDocumentType == null)
					cb_getDocumentType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDocumentType);
				return cb_getDocumentType;
			}

			/// <summary>
			/// Converts the managed DocumentType string into a Java string reference.
			/// </summary>
			static IntPtr n_GetDocumentType (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.DocumentType;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getExpiryDate callback delegate.
			/// </summary>
			static Delegate cb_getExpiryDate;
#pragma warning disable 0169
			static Delegate GetGetExpiryDateHandler ()
			{
				if (cb_getExpiryDate == null)
					cb_getExpiryDate = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetExpiryDate);
				return cb_getExpiryDate;
			}

			/// <summary>
			/// Reverse path for getExpiryDate(); like the other dates, it stays text end to end.
			/// </summary>
			static IntPtr n_GetExpiryDate (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.ExpiryDate;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getFirstName callback delegate.
			/// </summary>
			static Delegate cb_getFirstName;
#pragma warning disable 0169
			static Delegate GetGetFirstNameHandler ()
			{
				if (cb_getFirstName == null)
					cb_getFirstName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetFirstName);
				return cb_getFirstName;
			}

			/// <summary>
			/// Converts the override's FirstName into a Java string reference.
			/// </summary>
			static IntPtr n_GetFirstName (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.FirstName;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getGender callback delegate.
			/// </summary>
			static Delegate cb_getGender;
#pragma warning disable 0169
			static Delegate GetGetGenderHandler ()
			{
				if (cb_getGender == null)
					cb_getGender = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetGender);
				return cb_getGender;
			}

			/// <summary>
			/// Reverse path for getGender(), returning the managed text as a Java string.
			/// </summary>
			static IntPtr n_GetGender (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Gender;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getIssueDate callback delegate.
			/// </summary>
			static Delegate cb_getIssueDate;
#pragma warning disable 0169
			static Delegate GetGetIssueDateHandler ()
			{
				if (cb_getIssueDate == null)
					cb_getIssueDate = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetIssueDate);
				return cb_getIssueDate;
			}

			/// <summary>
			/// Converts the managed IssueDate string into a Java string reference.
			/// </summary>
			static IntPtr n_GetIssueDate (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.IssueDate;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getIssuingCountry callback delegate.
			/// </summary>
			static Delegate cb_getIssuingCountry;
#pragma warning disable 0169
			static Delegate GetGetIssuingCountryHandler ()
			{
				if (cb_getIssuingCountry == null)
					cb_getIssuingCountry = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetIssuingCountry);
				return cb_getIssuingCountry;
			}

			/// <summary>
			/// Reverse path for getIssuingCountry(), a plain string conversion.
			/// </summary>
			static IntPtr n_GetIssuingCountry (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.IssuingCountry;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getLastName callback delegate.
			/// </summary>
			static Delegate cb_getLastName;
#pragma warning disable 0169
			static Delegate GetGetLastNameHandler ()
			{
				if (cb_getLastName == null)
					cb_getLastName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetLastName);
				return cb_getLastName;
			}

			/// <summary>
			/// Converts the override's LastName into a Java string reference.
			/// </summary>
			static IntPtr n_GetLastName (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.LastName;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getLicenseNumber callback delegate.
			/// </summary>
			static Delegate cb_getLicenseNumber;
#pragma warning disable 0169
			static Delegate GetGetLicenseNumberHandler ()
			{
				if (cb_getLicenseNumber == null)
					cb_getLicenseNumber = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetLicenseNumber);
				return cb_getLicenseNumber;
			}

			/// <summary>
			/// The license number travels as a string, so any letters or separators in it are
			/// preserved.
			/// </summary>
			static IntPtr n_GetLicenseNumber (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.LicenseNumber;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getMiddleName callback delegate.
			/// </summary>
			static Delegate cb_getMiddleName;
#pragma warning disable 0169
			static Delegate GetGetMiddleNameHandler ()
			{
				if (cb_getMiddleName == null)
					cb_getMiddleName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetMiddleName);
				return cb_getMiddleName;
			}

			/// <summary>
			/// Reverse path for getMiddleName(), returning a new Java string or a null reference.
			/// </summary>
			static IntPtr n_GetMiddleName (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.MiddleName;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getAddressCity' and count(parameter)=0]"
			public virtual unsafe string? AddressCity {
				// Binds AddressCity to Java getAddressCity, a String getter, and names its
				// connector.
				[Register ("getAddressCity", "()Ljava/lang/String;", "GetGetAddressCityHandler")]
				get {
					const string __id = "getAddressCity.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the Java string into managed memory and deletes the local
						// reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getAddressState' and count(parameter)=0]"
			public virtual unsafe string? AddressState {
				// Binds AddressState to Java getAddressState, a String getter.
				[Register ("getAddressState", "()Ljava/lang/String;", "GetGetAddressStateHandler")]
				get {
					const string __id = "getAddressState.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns null when the Java getter returns null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getAddressStreet' and count(parameter)=0]"
			public virtual unsafe string? AddressStreet {
				// Binds AddressStreet to Java getAddressStreet, a String getter.
				[Register ("getAddressStreet", "()Ljava/lang/String;", "GetGetAddressStreetHandler")]
				get {
					const string __id = "getAddressStreet.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the street text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getAddressZip' and count(parameter)=0]"
			public virtual unsafe string? AddressZip {
				// Binds AddressZip to Java getAddressZip, a String getter.
				[Register ("getAddressZip", "()Ljava/lang/String;", "GetGetAddressZipHandler")]
				get {
					const string __id = "getAddressZip.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the zip text unchanged, with no numeric parsing.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getBirthDate' and count(parameter)=0]"
			public virtual unsafe string? BirthDate {
				// Binds BirthDate to Java getBirthDate. The value stays a string here, so callers
				// that need a DateTime must parse it themselves.
				[Register ("getBirthDate", "()Ljava/lang/String;", "GetGetBirthDateHandler")]
				get {
					const string __id = "getBirthDate.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the raw date text exactly as Java supplies it.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getDocumentType' and count(parameter)=0]"
			public virtual unsafe string? DocumentType {
				// Binds DocumentType to Java getDocumentType, a String getter.
				[Register ("getDocumentType", "()Ljava/lang/String;", "GetGetDocumentTypeHandler")]
				get {
					const string __id = "getDocumentType.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the text and deletes the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getExpiryDate' and count(parameter)=0]"
			public virtual unsafe string? ExpiryDate {
				// Binds ExpiryDate to Java getExpiryDate. Like BirthDate, it is not parsed here.
				[Register ("getExpiryDate", "()Ljava/lang/String;", "GetGetExpiryDateHandler")]
				get {
					const string __id = "getExpiryDate.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the expiry text or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getFirstName' and count(parameter)=0]"
			public virtual unsafe string? FirstName {
				// Binds FirstName to Java getFirstName, a String getter.
				[Register ("getFirstName", "()Ljava/lang/String;", "GetGetFirstNameHandler")]
				get {
					const string __id = "getFirstName.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the first-name text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getGender' and count(parameter)=0]"
			public virtual unsafe string? Gender {
				// Binds Gender to Java getGender, which returns text rather than a numeric code.
				[Register ("getGender", "()Ljava/lang/String;", "GetGetGenderHandler")]
				get {
					const string __id = "getGender.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the managed copy of the Java string.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getIssueDate' and count(parameter)=0]"
			public virtual unsafe string? IssueDate {
				// Binds IssueDate to Java getIssueDate, another unparsed date string.
				[Register ("getIssueDate", "()Ljava/lang/String;", "GetGetIssueDateHandler")]
				get {
					const string __id = "getIssueDate.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the issue-date text or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getIssuingCountry' and count(parameter)=0]"
			public virtual unsafe string? IssuingCountry {
				// Binds IssuingCountry to Java getIssuingCountry, a String getter.
				[Register ("getIssuingCountry", "()Ljava/lang/String;", "GetGetIssuingCountryHandler")]
				get {
					const string __id = "getIssuingCountry.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the country text and deletes the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getLastName' and count(parameter)=0]"
			public virtual unsafe string? LastName {
				// Binds LastName to Java getLastName, a String getter.
				[Register ("getLastName", "()Ljava/lang/String;", "GetGetLastNameHandler")]
				get {
					const string __id = "getLastName.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the last-name text or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getLicenseNumber' and count(parameter)=0]"
			public virtual unsafe string? LicenseNumber {
				// Binds LicenseNumber to Java getLicenseNumber, a String getter.
				[Register ("getLicenseNumber", "()Ljava/lang/String;", "GetGetLicenseNumberHandler")]
				get {
					const string __id = "getLicenseNumber.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the license number as text, exactly as Java supplies it.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.DriverLicense']/method[@name='getMiddleName' and count(parameter)=0]"
			public virtual unsafe string? MiddleName {
				// Binds MiddleName to Java getMiddleName, a String getter.
				[Register ("getMiddleName", "()Ljava/lang/String;", "GetGetMiddleNameHandler")]
				get {
					const string __id = "getMiddleName.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the middle-name text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <summary>
			/// Table naming Barcode$DriverLicense. All fourteen string properties of this class
			/// resolve through it.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$DriverLicense", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Email']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$Email", DoNotGenerateAcw=true)]
		public partial class Email : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$Email.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class Email's own member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class used when the runtime handles an Email subclass.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that an Email subclass is compared against.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers come from Barcode.GetEmail and from the ContactInfo.Emails list. The
			/// same peer type serves both paths.
			/// </summary>
			protected Email (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getAddress callback of Email, unrelated to the nested Address type.
			/// </summary>
			static Delegate cb_getAddress;
#pragma warning disable 0169
			static Delegate GetGetAddressHandler ()
			{
				if (cb_getAddress == null)
					cb_getAddress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAddress);
				return cb_getAddress;
			}

			/// <summary>
			/// Reverse path for getAddress() on an email. The value is a single string here, not an
			/// Address peer.
			/// </summary>
			static IntPtr n_GetAddress (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// Inside Email, the simple name Address refers to this string property, which
				// hides the nested Address type within this class.
				string? __ret = __this.Address;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getBody callback delegate.
			/// </summary>
			static Delegate cb_getBody;
#pragma warning disable 0169
			static Delegate GetGetBodyHandler ()
			{
				if (cb_getBody == null)
					cb_getBody = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetBody);
				return cb_getBody;
			}

			/// <summary>
			/// Converts the override's Body text into a Java string reference.
			/// </summary>
			static IntPtr n_GetBody (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Body;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getSubject callback delegate.
			/// </summary>
			static Delegate cb_getSubject;
#pragma warning disable 0169
			static Delegate GetGetSubjectHandler ()
			{
				if (cb_getSubject == null)
					cb_getSubject = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSubject);
				return cb_getSubject;
			}

			/// <summary>
			/// Reverse path for getSubject(), a plain string conversion.
			/// </summary>
			static IntPtr n_GetSubject (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Subject;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for Email's getType callback. It is distinct from the getType caches in
			/// Address and Phone, because each class owns its statics.
			/// </summary>
			static Delegate cb_getType;
#pragma warning disable 0169
			static Delegate GetGetTypeHandler ()
			{
				if (cb_getType == null)
					cb_getType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetType);
				return cb_getType;
			}

			/// <summary>
			/// Returns the override's Type int directly to Java.
			/// </summary>
			static int n_GetType (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.Type;
				return __ret;
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Email']/method[@name='getAddress' and count(parameter)=0]"
			public virtual unsafe string? Address {
				// Binds the string property Address to Java getAddress on Barcode$Email.
				[Register ("getAddress", "()Ljava/lang/String;", "GetGetAddressHandler")]
				get {
					const string __id = "getAddress.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the address text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Email']/method[@name='getBody' and count(parameter)=0]"
			public virtual unsafe string? Body {
				// Binds Body to Java getBody, a String getter.
				[Register ("getBody", "()Ljava/lang/String;", "GetGetBodyHandler")]
				get {
					const string __id = "getBody.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the body text or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Email']/method[@name='getSubject' and count(parameter)=0]"
			public virtual unsafe string? Subject {
				// Binds Subject to Java getSubject, a String getter.
				[Register ("getSubject", "()Ljava/lang/String;", "GetGetSubjectHandler")]
				get {
					const string __id = "getSubject.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the subject text and deletes the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Email']/method[@name='getType' and count(parameter)=0]"
			public virtual unsafe int Type {
				// Binds Type to Java getType with signature ()I, resolved against the Email class.
				[Register ("getType", "()I", "GetGetTypeHandler")]
				get {
					const string __id = "getType.()I";
					// Returns the Java int as is. Its meaning is fixed on the Java side, not here.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			/// <summary>
			/// Table naming Barcode$Email. All four properties of this class use it.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$Email", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.GeoPoint']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$GeoPoint", DoNotGenerateAcw=true)]
		public partial class GeoPoint : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$GeoPoint.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class GeoPoint's member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class for coordinate peers when a subclass overrides a getter.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that a GeoPoint subclass is compared against.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers are returned by Barcode.GetGeoPoint and expose two double getters.
			/// </summary>
			protected GeoPoint (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getLat callback; its delegate returns double.
			/// </summary>
			static Delegate cb_getLat;
#pragma warning disable 0169
			/// <summary>
			/// Connector for Lat. The Func returns double, matching the Java double result.
			/// </summary>
			static Delegate GetGetLatHandler ()
			{
				if (cb_getLat == null)
					cb_getLat = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, double>) n_GetLat);
				return cb_getLat;
			}

			/// <summary>
			/// Reverse path for getLat(): the managed double reaches Java bit for bit, with no
			/// rounding.
			/// </summary>
			static double n_GetLat (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.GeoPoint __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.GeoPoint> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				double __ret = __this.Lat;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getLng callback delegate.
			/// </summary>
			static Delegate cb_getLng;
#pragma warning disable 0169
			static Delegate GetGetLngHandler ()
			{
				if (cb_getLng == null)
					cb_getLng = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, double>) n_GetLng);
				return cb_getLng;
			}

			/// <summary>
			/// Reverse path for getLng(), returning the double directly.
			/// </summary>
			static double n_GetLng (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.GeoPoint __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.GeoPoint> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				double __ret = __this.Lng;
				return __ret;
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.GeoPoint']/method[@name='getLat' and count(parameter)=0]"
			public virtual unsafe double Lat {
				// D is the JNI code for double, so ()D describes a zero-argument getter returning
				// double.
				[Register ("getLat", "()D", "GetGetLatHandler")]
				get {
					const string __id = "getLat.()D";
					// InvokeVirtualDoubleMethod returns the Java double unchanged.
					return _members.InstanceMethods.InvokeVirtualDoubleMethod (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.GeoPoint']/method[@name='getLng' and count(parameter)=0]"
			public virtual unsafe double Lng {
				// Binds Lng to Java getLng with signature ()D.
				[Register ("getLng", "()D", "GetGetLngHandler")]
				get {
					const string __id = "getLng.()D";
					// Returns the longitude double straight from the Java call.
					return _members.InstanceMethods.InvokeVirtualDoubleMethod (__id, this, null);
				}
			}

			/// <summary>
			/// Table naming Barcode$GeoPoint, shared by Lat and Lng.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$GeoPoint", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.GeoPoint));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.PersonName']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$PersonName", DoNotGenerateAcw=true)]
		public partial class PersonName : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$PersonName.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class PersonName's member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class for name peers when a subclass is involved.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that a PersonName subclass is compared against.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers come from ContactInfo.Name. All seven properties below are String
			/// getters.
			/// </summary>
			protected PersonName (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getFirst callback delegate.
			/// </summary>
			static Delegate cb_getFirst;
#pragma warning disable 0169
			static Delegate GetGetFirstHandler ()
			{
				if (cb_getFirst == null)
					cb_getFirst = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetFirst);
				return cb_getFirst;
			}

			/// <summary>
			/// Reverse path for getFirst(), returning a new Java string or a null reference.
			/// </summary>
			static IntPtr n_GetFirst (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.First;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getFormattedName callback delegate.
			/// </summary>
			static Delegate cb_getFormattedName;
#pragma warning disable 0169
			static Delegate GetGetFormattedNameHandler ()
			{
				if (cb_getFormattedName == null)
					cb_getFormattedName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetFormattedName);
				return cb_getFormattedName;
			}

			/// <summary>
			/// Converts the override's FormattedName into a Java string reference.
			/// </summary>
			static IntPtr n_GetFormattedName (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.FormattedName;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getLast callback delegate.
			/// </summary>
			static Delegate cb_getLast;
#pragma warning disable 0169
			static Delegate GetGetLastHandler ()
			{
				if (cb_getLast == null)
					cb_getLast = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetLast);
				return cb_getLast;
			}

			/// <summary>
			/// Reverse path for getLast(), a plain string conversion.
			/// </summary>
			static IntPtr n_GetLast (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Last;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getMiddle callback delegate.
			/// </summary>
			static Delegate cb_getMiddle;
#pragma warning disable 0169
			static Delegate GetGetMiddleHandler ()
			{
				if (cb_getMiddle == null)
					cb_getMiddle = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetMiddle);
				return cb_getMiddle;
			}

			/// <summary>
			/// Converts the override's Middle into a Java string reference.
			/// </summary>
			static IntPtr n_GetMiddle (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Middle;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getPrefix callback delegate.
			/// </summary>
			static Delegate cb_getPrefix;
#pragma warning disable 0169
			static Delegate GetGetPrefixHandler ()
			{
				if (cb_getPrefix == null)
					cb_getPrefix = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPrefix);
				return cb_getPrefix;
			}

			/// <summary>
			/// Reverse path for getPrefix(), returning the managed text as a Java string.
			/// </summary>
			static IntPtr n_GetPrefix (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Prefix;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getPronunciation callback delegate.
			/// </summary>
			static Delegate cb_getPronunciation;
#pragma warning disable 0169
			static Delegate GetGetPronunciationHandler ()
			{
				if (cb_getPronunciation == null)
					cb_getPronunciation = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPronunciation);
				return cb_getPronunciation;
			}

			/// <summary>
			/// Converts the override's Pronunciation into a Java string reference.
			/// </summary>
			static IntPtr n_GetPronunciation (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Pronunciation;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getSuffix callback delegate.
			/// </summary>
			static Delegate cb_getSuffix;
#pragma warning disable 0169
			static Delegate GetGetSuffixHandler ()
			{
				if (cb_getSuffix == null)
					cb_getSuffix = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSuffix);
				return cb_getSuffix;
			}

			/// <summary>
			/// Reverse path for getSuffix(), a plain string conversion.
			/// </summary>
			static IntPtr n_GetSuffix (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Suffix;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.PersonName']/method[@name='getFirst' and count(parameter)=0]"
			public virtual unsafe string? First {
				// Binds First to Java getFirst, a String getter.
				[Register ("getFirst", "()Ljava/lang/String;", "GetGetFirstHandler")]
				get {
					const string __id = "getFirst.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the text and deletes the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.PersonName']/method[@name='getFormattedName' and count(parameter)=0]"
			public virtual unsafe string? FormattedName {
				// Binds FormattedName to Java getFormattedName. The text is whatever Java returns;
				// nothing here assembles it from the other parts.
				[Register ("getFormattedName", "()Ljava/lang/String;", "GetGetFormattedNameHandler")]
				get {
					const string __id = "getFormattedName.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the formatted-name text or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.PersonName']/method[@name='getLast' and count(parameter)=0]"
			public virtual unsafe string? Last {
				// Binds Last to Java getLast, a String getter.
				[Register ("getLast", "()Ljava/lang/String;", "GetGetLastHandler")]
				get {
					const string __id = "getLast.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the last-name text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.PersonName']/method[@name='getMiddle' and count(parameter)=0]"
			public virtual unsafe string? Middle {
				// Binds Middle to Java getMiddle, a String getter.
				[Register ("getMiddle", "()Ljava/lang/String;", "GetGetMiddleHandler")]
				get {
					const string __id = "getMiddle.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the middle-name text or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.PersonName']/method[@name='getPrefix' and count(parameter)=0]"
			public virtual unsafe string? Prefix {
				// Binds Prefix to Java getPrefix, a String getter.
				[Register ("getPrefix", "()Ljava/lang/String;", "GetGetPrefixHandler")]
				get {
					const string __id = "getPrefix.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the prefix text and deletes the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.PersonName']/method[@name='getPronunciation' and count(parameter)=0]"
			public virtual unsafe string? Pronunciation {
				// Binds Pronunciation to Java getPronunciation, a String getter.
				[Register ("getPronunciation", "()Ljava/lang/String;", "GetGetPronunciationHandler")]
				get {
					const string __id = "getPronunciation.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the pronunciation text or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.PersonName']/method[@name='getSuffix' and count(parameter)=0]"
			public virtual unsafe string? Suffix {
				// Binds Suffix to Java getSuffix, a String getter.
				[Register ("getSuffix", "()Ljava/lang/String;", "GetGetSuffixHandler")]
				get {
					const string __id = "getSuffix.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the suffix text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <summary>
			/// Table naming Barcode$PersonName, shared by all seven name properties.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$PersonName", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.PersonName));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Phone']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$Phone", DoNotGenerateAcw=true)]
		public partial class Phone : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$Phone.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class Phone's member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class used when the runtime handles a Phone subclass.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that a Phone subclass is compared against.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers come from Barcode.GetPhone and from the ContactInfo.Phones list.
			/// </summary>
			protected Phone (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getNumber callback delegate.
			/// </summary>
			static Delegate cb_getNumber;
#pragma warning disable 0169
			static Delegate GetGetNumberHandler ()
			{
				if (cb_getNumber == null)
					cb_getNumber = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetNumber);
				return cb_getNumber;
			}

			/// <summary>
			/// Reverse path for getNumber(). The number is text, so symbols such as a plus sign
			/// survive.
			/// </summary>
			static IntPtr n_GetNumber (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Number;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for Phone's own getType callback, separate from the same-named fields in
			/// Address and Email.
			/// </summary>
			static Delegate cb_getType;
#pragma warning disable 0169
			static Delegate GetGetTypeHandler ()
			{
				if (cb_getType == null)
					cb_getType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetType);
				return cb_getType;
			}

			/// <summary>
			/// Returns the override's Type int directly to Java.
			/// </summary>
			static int n_GetType (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.Type;
				return __ret;
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Phone']/method[@name='getNumber' and count(parameter)=0]"
			public virtual unsafe string? Number {
				// Binds Number to Java getNumber, a String getter.
				[Register ("getNumber", "()Ljava/lang/String;", "GetGetNumberHandler")]
				get {
					const string __id = "getNumber.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the number text and deletes the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Phone']/method[@name='getType' and count(parameter)=0]"
			public virtual unsafe int Type {
				[Register ("getType", "()I", "GetGetTypeHandler")]
				get {
					const string __id = "getType.()I";
					// Returns the Java int as is, with no mapping applied.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			/// <summary>
			/// Table naming Barcode$Phone, shared by Number and Type.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$Phone", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Sms']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$Sms", DoNotGenerateAcw=true)]
		public partial class Sms : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$Sms.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class Sms's member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class for SMS peers when a subclass is involved.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that an Sms subclass is compared against.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers are returned by Barcode.GetSms and expose the message text and the phone
			/// number.
			/// </summary>
			protected Sms (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getMessage callback delegate.
			/// </summary>
			static Delegate cb_getMessage;
#pragma warning disable 0169
			static Delegate GetGetMessageHandler ()
			{
				if (cb_getMessage == null)
					cb_getMessage = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetMessage);
				return cb_getMessage;
			}

			/// <summary>
			/// Reverse path for getMessage(), converting the managed text into a Java string.
			/// </summary>
			static IntPtr n_GetMessage (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Sms __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Sms> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Message;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getPhoneNumber callback delegate.
			/// </summary>
			static Delegate cb_getPhoneNumber;
#pragma warning disable 0169
			static Delegate GetGetPhoneNumberHandler ()
			{
				if (cb_getPhoneNumber == null)
					cb_getPhoneNumber = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPhoneNumber);
				return cb_getPhoneNumber;
			}

			/// <summary>
			/// Reverse path for getPhoneNumber(), returning a new Java string or a null reference.
			/// </summary>
			static IntPtr n_GetPhoneNumber (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Sms __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Sms> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.PhoneNumber;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Sms']/method[@name='getMessage' and count(parameter)=0]"
			public virtual unsafe string? Message {
				// Binds Message to Java getMessage, a String getter.
				[Register ("getMessage", "()Ljava/lang/String;", "GetGetMessageHandler")]
				get {
					const string __id = "getMessage.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the message text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.Sms']/method[@name='getPhoneNumber' and count(parameter)=0]"
			public virtual unsafe string? PhoneNumber {
				// Binds PhoneNumber to Java getPhoneNumber, a String getter.
				[Register ("getPhoneNumber", "()Ljava/lang/String;", "GetGetPhoneNumberHandler")]
				get {
					const string __id = "getPhoneNumber.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the phone-number text or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <summary>
			/// Table naming Barcode$Sms, shared by both properties.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$Sms", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Sms));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.UrlBookmark']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$UrlBookmark", DoNotGenerateAcw=true)]
		public partial class UrlBookmark : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$UrlBookmark.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class UrlBookmark's member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class for bookmark peers when a subclass overrides a getter.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that a UrlBookmark subclass is compared against.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers are returned by the outer Barcode.Url property. Their own Url property
			/// is the link text itself.
			/// </summary>
			protected UrlBookmark (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for UrlBookmark's getTitle callback, independent of ContactInfo's field with
			/// the same name.
			/// </summary>
			static Delegate cb_getTitle;
#pragma warning disable 0169
			static Delegate GetGetTitleHandler ()
			{
				if (cb_getTitle == null)
					cb_getTitle = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTitle);
				return cb_getTitle;
			}

			/// <summary>
			/// Reverse path for getTitle() on a bookmark, a plain string conversion.
			/// </summary>
			static IntPtr n_GetTitle (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.UrlBookmark __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.UrlBookmark> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Title;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for UrlBookmark's getUrl callback. It is a string callback, unlike the outer
			/// class's getUrl, which returns a peer.
			/// </summary>
			static Delegate cb_getUrl;
#pragma warning disable 0169
			static Delegate GetGetUrlHandler ()
			{
				if (cb_getUrl == null)
					cb_getUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetUrl);
				return cb_getUrl;
			}

			/// <summary>
			/// Converts the override's Url string into a Java string reference.
			/// </summary>
			static IntPtr n_GetUrl (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.UrlBookmark __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.UrlBookmark> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Url;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.UrlBookmark']/method[@name='getTitle' and count(parameter)=0]"
			public virtual unsafe string? Title {
				// Binds Title to Java getTitle on Barcode$UrlBookmark.
				[Register ("getTitle", "()Ljava/lang/String;", "GetGetTitleHandler")]
				get {
					const string __id = "getTitle.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the title text and deletes the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.UrlBookmark']/method[@name='getUrl' and count(parameter)=0]"
			public virtual unsafe string? Url {
				// Binds Url to Java getUrl returning String. The outer class binds a getUrl with
				// an object signature instead.
				[Register ("getUrl", "()Ljava/lang/String;", "GetGetUrlHandler")]
				get {
					const string __id = "getUrl.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Returns the link text unvalidated, or null.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <summary>
			/// Table naming Barcode$UrlBookmark, shared by Title and Url.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$UrlBookmark", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.UrlBookmark));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.WiFi']"
		[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/common/Barcode$WiFi", DoNotGenerateAcw=true)]
		public partial class WiFi : global::Java.Lang.Object {
			/// <summary>
			/// JNI class handle for Barcode$WiFi.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Gives the base class WiFi's member table.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Threshold class used when the runtime handles a WiFi subclass.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type that a WiFi subclass is compared against.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// These peers are returned by the outer Barcode.Wifi property: one int and two string
			/// getters.
			/// </summary>
			protected WiFi (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Cache for the getEncryptionType callback; its delegate returns int.
			/// </summary>
			static Delegate cb_getEncryptionType;
#pragma warning disable 0169
			static Delegate GetGetEncryptionTypeHandler ()
			{
				if (cb_getEncryptionType == null)
					cb_getEncryptionType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetEncryptionType);
				return cb_getEncryptionType;
			}

			/// <summary>
			/// Reverse path for getEncryptionType(), passing the int through unchanged.
			/// </summary>
			static int n_GetEncryptionType (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				int __ret = __this.EncryptionType;
				return __ret;
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getPassword callback delegate.
			/// </summary>
			static Delegate cb_getPassword;
#pragma warning disable 0169
			static Delegate GetGetPasswordHandler ()
			{
				if (cb_getPassword == null)
					cb_getPassword = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPassword);
				return cb_getPassword;
			}

			/// <summary>
			/// Converts the override's Password into a Java string reference; null becomes a null
			/// reference.
			/// </summary>
			static IntPtr n_GetPassword (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Password;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cache for the getSsid callback delegate.
			/// </summary>
			static Delegate cb_getSsid;
#pragma warning disable 0169
			static Delegate GetGetSsidHandler ()
			{
				if (cb_getSsid == null)
					cb_getSsid = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSsid);
				return cb_getSsid;
			}

			/// <summary>
			/// Reverse path for getSsid(), a plain string conversion.
			/// </summary>
			static IntPtr n_GetSsid (IntPtr jnienv, IntPtr native__this)
			{
				global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				string? __ret = __this.Ssid;
				return JNIEnv.NewString (__ret);
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.WiFi']/method[@name='getEncryptionType' and count(parameter)=0]"
			public virtual unsafe int EncryptionType {
				// Binds EncryptionType to Java getEncryptionType with signature ()I.
				[Register ("getEncryptionType", "()I", "GetGetEncryptionTypeHandler")]
				get {
					const string __id = "getEncryptionType.()I";
					// Returns the Java int code as is; no mapping to an enum happens here.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.WiFi']/method[@name='getPassword' and count(parameter)=0]"
			public virtual unsafe string? Password {
				// Binds Password to Java getPassword, a String getter.
				[Register ("getPassword", "()Ljava/lang/String;", "GetGetPasswordHandler")]
				get {
					const string __id = "getPassword.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// The password ends up as an ordinary managed string in memory, like any
						// other text field here.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode.WiFi']/method[@name='getSsid' and count(parameter)=0]"
			public virtual unsafe string? Ssid {
				// Binds Ssid to Java getSsid, a String getter.
				[Register ("getSsid", "()Ljava/lang/String;", "GetGetSsidHandler")]
				get {
					const string __id = "getSsid.()Ljava/lang/String;";
					try {
						JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// Copies the network-name text and releases the local reference.
						return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

			/// <summary>
			/// Table naming Barcode$WiFi, shared by all three properties.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode$WiFi", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi));
		}

		/// <summary>
		/// Cache for the outer getBoundingBox callback delegate.
		/// </summary>
		static Delegate cb_getBoundingBox;
#pragma warning disable 0169
		/// <summary>
		/// Connector named in BoundingBox's Register attribute; the delegate is built once and then
		/// reused.
		/// </summary>
		static Delegate GetGetBoundingBoxHandler ()
		{
			if (cb_getBoundingBox == null)
				cb_getBoundingBox = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetBoundingBox);
			return cb_getBoundingBox;
		}

		/// <summary>
		/// Reverse path for getBoundingBox(): the override's Rect peer is returned as a fresh local
		/// reference to its Java Rect.
		/// </summary>
		static IntPtr n_GetBoundingBox (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Android.Graphics.Rect? __ret = __this.BoundingBox;
			// A null Rect becomes a zero handle, which Java sees as null.
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getCalendarEvent callback delegate.
		/// </summary>
		static Delegate cb_getCalendarEvent;
#pragma warning disable 0169
		static Delegate GetGetCalendarEventHandler ()
		{
			if (cb_getCalendarEvent == null)
				cb_getCalendarEvent = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCalendarEvent);
			return cb_getCalendarEvent;
		}

		/// <summary>
		/// Reverse path for getCalendarEvent(). It calls the virtual Get method, so an override's
		/// event object is what Java receives.
		/// </summary>
		static IntPtr n_GetCalendarEvent (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent __ret = __this.GetCalendarEvent ();
			// Creates a new local reference for the caller to the Java object behind the event
			// peer.
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getContactInfo callback delegate.
		/// </summary>
		static Delegate cb_getContactInfo;
#pragma warning disable 0169
		static Delegate GetGetContactInfoHandler ()
		{
			if (cb_getContactInfo == null)
				cb_getContactInfo = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetContactInfo);
			return cb_getContactInfo;
		}

		/// <summary>
		/// Reverse path for getContactInfo(), returning the peer's Java object as a local
		/// reference.
		/// </summary>
		static IntPtr n_GetContactInfo (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo __ret = __this.GetContactInfo ();
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getCornerPoints callback delegate.
		/// </summary>
		static Delegate cb_getCornerPoints;
#pragma warning disable 0169
		static Delegate GetGetCornerPointsHandler ()
		{
			if (cb_getCornerPoints == null)
				cb_getCornerPoints = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCornerPoints);
			return cb_getCornerPoints;
		}

		/// <summary>
		/// Reverse path for getCornerPoints(): the managed Point array is rebuilt as a Java
		/// Point[].
		/// </summary>
		static IntPtr n_GetCornerPoints (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var __ret = __this.GetCornerPoints ();
			// NewArray<Point> creates a new Java array and stores each element's Java reference in
			// it. A null array gives a null reference.
			return JNIEnv.NewArray<global::Android.Graphics.Point> (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getDisplayValue callback delegate.
		/// </summary>
		static Delegate cb_getDisplayValue;
#pragma warning disable 0169
		static Delegate GetGetDisplayValueHandler ()
		{
			if (cb_getDisplayValue == null)
				cb_getDisplayValue = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDisplayValue);
			return cb_getDisplayValue;
		}

		/// <summary>
		/// Converts the override's DisplayValue into a Java string reference.
		/// </summary>
		static IntPtr n_GetDisplayValue (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? __ret = __this.DisplayValue;
			return JNIEnv.NewString (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getDriverLicense callback delegate.
		/// </summary>
		static Delegate cb_getDriverLicense;
#pragma warning disable 0169
		static Delegate GetGetDriverLicenseHandler ()
		{
			if (cb_getDriverLicense == null)
				cb_getDriverLicense = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDriverLicense);
			return cb_getDriverLicense;
		}

		/// <summary>
		/// Reverse path for getDriverLicense(), returning the license peer as a local reference.
		/// </summary>
		static IntPtr n_GetDriverLicense (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense __ret = __this.GetDriverLicense ();
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getEmail callback delegate.
		/// </summary>
		static Delegate cb_getEmail;
#pragma warning disable 0169
		static Delegate GetGetEmailHandler ()
		{
			if (cb_getEmail == null)
				cb_getEmail = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetEmail);
			return cb_getEmail;
		}

		/// <summary>
		/// Reverse path for getEmail(), returning the Email peer's Java object.
		/// </summary>
		static IntPtr n_GetEmail (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email __ret = __this.GetEmail ();
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getFormat callback; its delegate returns int.
		/// </summary>
		static Delegate cb_getFormat;
#pragma warning disable 0169
		static Delegate GetGetFormatHandler ()
		{
			if (cb_getFormat == null)
				cb_getFormat = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetFormat);
			return cb_getFormat;
		}

		/// <summary>
		/// Reverse path for getFormat(), passing the int through unchanged.
		/// </summary>
		static int n_GetFormat (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			int __ret = __this.Format;
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getGeoPoint callback delegate.
		/// </summary>
		static Delegate cb_getGeoPoint;
#pragma warning disable 0169
		static Delegate GetGetGeoPointHandler ()
		{
			if (cb_getGeoPoint == null)
				cb_getGeoPoint = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetGeoPoint);
			return cb_getGeoPoint;
		}

		/// <summary>
		/// Reverse path for getGeoPoint(), returning the GeoPoint peer as a local reference.
		/// </summary>
		static IntPtr n_GetGeoPoint (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.GeoPoint __ret = __this.GetGeoPoint ();
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getPhone callback delegate.
		/// </summary>
		static Delegate cb_getPhone;
#pragma warning disable 0169
		static Delegate GetGetPhoneHandler ()
		{
			if (cb_getPhone == null)
				cb_getPhone = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPhone);
			return cb_getPhone;
		}

		/// <summary>
		/// Reverse path for getPhone(), returning the Phone peer's Java object.
		/// </summary>
		static IntPtr n_GetPhone (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone __ret = __this.GetPhone ();
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getRawBytes callback delegate.
		/// </summary>
		static Delegate cb_getRawBytes;
#pragma warning disable 0169
		static Delegate GetGetRawBytesHandler ()
		{
			if (cb_getRawBytes == null)
				cb_getRawBytes = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRawBytes);
			return cb_getRawBytes;
		}

		/// <summary>
		/// Reverse path for getRawBytes(): the managed byte array is copied into a new Java byte[].
		/// </summary>
		static IntPtr n_GetRawBytes (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var __ret = __this.GetRawBytes ();
			// With a byte[] argument, NewArray copies every byte. A null array yields a null
			// reference.
			return JNIEnv.NewArray (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the outer getRawValue callback, separate from CalendarDateTime's field with
		/// the same name.
		/// </summary>
		static Delegate cb_getRawValue;
#pragma warning disable 0169
		static Delegate GetGetRawValueHandler ()
		{
			if (cb_getRawValue == null)
				cb_getRawValue = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetRawValue);
			return cb_getRawValue;
		}

		/// <summary>
		/// Converts the override's RawValue into a Java string reference.
		/// </summary>
		static IntPtr n_GetRawValue (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? __ret = __this.RawValue;
			return JNIEnv.NewString (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getSms callback delegate.
		/// </summary>
		static Delegate cb_getSms;
#pragma warning disable 0169
		static Delegate GetGetSmsHandler ()
		{
			if (cb_getSms == null)
				cb_getSms = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSms);
			return cb_getSms;
		}

		/// <summary>
		/// Reverse path for getSms(), returning the Sms peer as a local reference.
		/// </summary>
		static IntPtr n_GetSms (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Sms __ret = __this.GetSms ();
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the outer getUrl callback, which carries an object handle rather than text.
		/// </summary>
		static Delegate cb_getUrl;
#pragma warning disable 0169
		static Delegate GetGetUrlHandler ()
		{
			if (cb_getUrl == null)
				cb_getUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetUrl);
			return cb_getUrl;
		}

		/// <summary>
		/// Reverse path for getUrl() on the barcode: it reads the Url property, which holds a
		/// UrlBookmark peer, and passes its Java object back.
		/// </summary>
		static IntPtr n_GetUrl (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.UrlBookmark __ret = __this.Url;
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getValueType callback delegate.
		/// </summary>
		static Delegate cb_getValueType;
#pragma warning disable 0169
		static Delegate GetGetValueTypeHandler ()
		{
			if (cb_getValueType == null)
				cb_getValueType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetValueType);
			return cb_getValueType;
		}

		/// <summary>
		/// Reverse path for getValueType(), passing the int through unchanged.
		/// </summary>
		static int n_GetValueType (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			int __ret = __this.ValueType;
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Cache for the getWifi callback delegate.
		/// </summary>
		static Delegate cb_getWifi;
#pragma warning disable 0169
		static Delegate GetGetWifiHandler ()
		{
			if (cb_getWifi == null)
				cb_getWifi = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetWifi);
			return cb_getWifi;
		}

		/// <summary>
		/// Reverse path for getWifi(). It reads the Wifi property, whose Java name is getWifi while
		/// the peer type is WiFi.
		/// </summary>
		static IntPtr n_GetWifi (IntPtr jnienv, IntPtr native__this)
		{
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode __this = global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi __ret = __this.Wifi;
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getBoundingBox' and count(parameter)=0]"
		public virtual unsafe global::Android.Graphics.Rect? BoundingBox {
			// Binds BoundingBox to Java getBoundingBox, which returns an android.graphics.Rect.
			[Register ("getBoundingBox", "()Landroid/graphics/Rect;", "GetGetBoundingBoxHandler")]
			get {
				// The key names the Android Rect class in its signature, so the lookup targets
				// exactly that overload.
				const string __id = "getBoundingBox.()Landroid/graphics/Rect;";
				// Wraps the returned reference in a Rect peer, reusing a registered peer if one
				// exists. A null Java result gives null.
				return global::Java.Lang.Object.GetObject<global::Android.Graphics.Rect> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getCalendarEvent' and count(parameter)=0]"
		[Register ("getCalendarEvent", "()Lcom/google/mlkit/vision/barcode/common/Barcode$CalendarEvent;", "GetGetCalendarEventHandler")]
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent GetCalendarEvent ()
		{
			// Key for getCalendarEvent, whose return type is the nested Barcode$CalendarEvent
			// class.
			const string __id = "getCalendarEvent.()Lcom/google/mlkit/vision/barcode/common/Barcode$CalendarEvent;";
			// Wraps the Java event in a CalendarEvent peer and releases the call's local
			// reference; a null handle gives null.
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.CalendarEvent> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getContactInfo' and count(parameter)=0]"
		[Register ("getContactInfo", "()Lcom/google/mlkit/vision/barcode/common/Barcode$ContactInfo;", "GetGetContactInfoHandler")]
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo GetContactInfo ()
		{
			// Key for getContactInfo, resolved once and then cached in the outer table.
			const string __id = "getContactInfo.()Lcom/google/mlkit/vision/barcode/common/Barcode$ContactInfo;";
			// Wraps the Java contact in a ContactInfo peer and releases the local reference.
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.ContactInfo> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getCornerPoints' and count(parameter)=0]"
		[Register ("getCornerPoints", "()[Landroid/graphics/Point;", "GetGetCornerPointsHandler")]
		public virtual unsafe global::Android.Graphics.Point[]? GetCornerPoints ()
		{
			// The signature ends in an array of android/graphics/Point, marked by the bracket
			// before the L.
			const string __id = "getCornerPoints.()[Landroid/graphics/Point;";
			// GetArray builds a new managed Point[] with one peer per Java element, releasing the
			// array's local reference. A null Java array yields null.
			return (global::Android.Graphics.Point[]?) JNIEnv.GetArray (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Android.Graphics.Point));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getDisplayValue' and count(parameter)=0]"
		public virtual unsafe string? DisplayValue {
			[Register ("getDisplayValue", "()Ljava/lang/String;", "GetGetDisplayValueHandler")]
			get {
				// Key for getDisplayValue, a String getter.
				const string __id = "getDisplayValue.()Ljava/lang/String;";
				try {
					JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// Copies the display text and deletes the local reference.
					return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getDriverLicense' and count(parameter)=0]"
		[Register ("getDriverLicense", "()Lcom/google/mlkit/vision/barcode/common/Barcode$DriverLicense;", "GetGetDriverLicenseHandler")]
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense GetDriverLicense ()
		{
			// Key for getDriverLicense, returning the nested DriverLicense class.
			const string __id = "getDriverLicense.()Lcom/google/mlkit/vision/barcode/common/Barcode$DriverLicense;";
			// Wraps the Java license in a DriverLicense peer, or gives null for a null handle.
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.DriverLicense> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getEmail' and count(parameter)=0]"
		[Register ("getEmail", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Email;", "GetGetEmailHandler")]
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email GetEmail ()
		{
			// Key for getEmail, returning the nested Email class.
			const string __id = "getEmail.()Lcom/google/mlkit/vision/barcode/common/Barcode$Email;";
			// Wraps the Java email in an Email peer and releases the local reference.
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Email> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getFormat' and count(parameter)=0]"
		public virtual unsafe int Format {
			[Register ("getFormat", "()I", "GetGetFormatHandler")]
			get {
				const string __id = "getFormat.()I";
				// Returns the Java int as is. Any meaning of the code lives on the Java side.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getGeoPoint' and count(parameter)=0]"
		[Register ("getGeoPoint", "()Lcom/google/mlkit/vision/barcode/common/Barcode$GeoPoint;", "GetGetGeoPointHandler")]
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.GeoPoint GetGeoPoint ()
		{
			// Key for getGeoPoint, returning the nested GeoPoint class.
			const string __id = "getGeoPoint.()Lcom/google/mlkit/vision/barcode/common/Barcode$GeoPoint;";
			// Wraps the Java point in a GeoPoint peer and releases the local reference.
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.GeoPoint> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getPhone' and count(parameter)=0]"
		[Register ("getPhone", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Phone;", "GetGetPhoneHandler")]
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone GetPhone ()
		{
			// Key for getPhone, returning the nested Phone class.
			const string __id = "getPhone.()Lcom/google/mlkit/vision/barcode/common/Barcode$Phone;";
			// Wraps the Java phone in a Phone peer, or yields null for a null handle.
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Phone> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getRawBytes' and count(parameter)=0]"
		[Register ("getRawBytes", "()[B", "GetGetRawBytesHandler")]
		public virtual unsafe byte[]? GetRawBytes ()
		{
			// Key getRawBytes.()[B, where [B is the JNI form of byte[].
			const string __id = "getRawBytes.()[B";
			// GetArray copies the Java bytes into a new managed byte[] and releases the reference.
			// Editing the result leaves the Java data unchanged, and null stays null.
			return (byte[]?) JNIEnv.GetArray (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getRawValue' and count(parameter)=0]"
		public virtual unsafe string? RawValue {
			[Register ("getRawValue", "()Ljava/lang/String;", "GetGetRawValueHandler")]
			get {
				// Key for the outer getRawValue, a String getter on Barcode itself.
				const string __id = "getRawValue.()Ljava/lang/String;";
				try {
					JniObjectReference __r = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// Copies the raw text and deletes the local reference; null stays null.
					return JNIEnv.GetString (__r.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getSms' and count(parameter)=0]"
		[Register ("getSms", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Sms;", "GetGetSmsHandler")]
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Sms GetSms ()
		{
			// Key for getSms, returning the nested Sms class.
			const string __id = "getSms.()Lcom/google/mlkit/vision/barcode/common/Barcode$Sms;";
			// Wraps the Java SMS object in an Sms peer and releases the local reference.
			return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.Sms> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getUrl' and count(parameter)=0]"
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.UrlBookmark Url {
			[Register ("getUrl", "()Lcom/google/mlkit/vision/barcode/common/Barcode$UrlBookmark;", "GetGetUrlHandler")]
			get {
				// Key for getUrl on the outer class. Its object signature sets it apart from
				// UrlBookmark's String-returning getUrl.
				const string __id = "getUrl.()Lcom/google/mlkit/vision/barcode/common/Barcode$UrlBookmark;";
				// Wraps the Java bookmark in a UrlBookmark peer. The link text itself is read from
				// that peer's Url.
				return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.UrlBookmark> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getValueType' and count(parameter)=0]"
		public virtual unsafe int ValueType {
			[Register ("getValueType", "()I", "GetGetValueTypeHandler")]
			get {
				// Key getValueType.()I, for the int value-type code.
				const string __id = "getValueType.()I";
				// Returns the Java int directly. Code that chooses which Get method to call acts
				// on this value.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common']/class[@name='Barcode']/method[@name='getWifi' and count(parameter)=0]"
		public virtual unsafe global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi Wifi {
			[Register ("getWifi", "()Lcom/google/mlkit/vision/barcode/common/Barcode$WiFi;", "GetGetWifiHandler")]
			get {
				// Key for getWifi, returning the nested Barcode$WiFi class.
				const string __id = "getWifi.()Lcom/google/mlkit/vision/barcode/common/Barcode$WiFi;";
				// Wraps the Java Wi-Fi object in a WiFi peer and releases the local reference.
				return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.WiFi> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Table naming the outer Java Barcode class. It backs class_ref, the thresholds and every
		/// outer getter, while each nested class uses its own table instead.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/common/Barcode", typeof (global::Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode));
	}
}
