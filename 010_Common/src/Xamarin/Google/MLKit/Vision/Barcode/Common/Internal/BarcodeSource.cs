/*
 * Declares the managed view of the Java BarcodeSource interface: read-only accessors for a
 * detected barcode's corner geometry, raw and display text, raw bytes, integer format and value
 * type, and typed payload objects such as contact, email, Wi-Fi or calendar data. Each member's
 * Register attribute ties it to a Java getter by name and JNI signature, and names a handler
 * method in IBarcodeSourceInvoker that lets Java call a managed implementation. The
 * interface-level Register names IBarcodeSourceInvoker as the wrapper used when a Java object
 * implementing the interface reaches managed code without a managed peer of its own.
 */
using System;
using Android.Runtime;

namespace Xamarin.Google.MLKit.Vision.Barcode.Common.Internal {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']"
	[Register ("com/google/mlkit/vision/barcode/common/internal/BarcodeSource", "", "Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker")]
	public interface IBarcodeSource : IJavaObject {
		/// <summary>
		/// Maps to getBoundingBox, whose JNI signature returns an android.graphics.Rect; the
		/// invoker hands back a managed wrapper around that Java object.
		/// </summary>
		global::Android.Graphics.Rect BoundingBox {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getBoundingBox' and count(parameter)=0]"
			[Register ("getBoundingBox", "()Landroid/graphics/Rect;", "GetGetBoundingBoxHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// The signature's Barcode$CalendarEvent is the JNI form of a nested class, written
		/// Barcode.CalendarEvent on the managed side.
		/// </summary>
		Barcode.CalendarEvent CalendarEvent {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getCalendarEvent' and count(parameter)=0]"
			[Register ("getCalendarEvent", "()Lcom/google/mlkit/vision/barcode/common/Barcode$CalendarEvent;", "GetGetCalendarEventHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// The invoker applies no null check to this getter's result, so a null from Java passes
		/// through despite the non-nullable type.
		/// </summary>
		Barcode.ContactInfo ContactInfo {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getContactInfo' and count(parameter)=0]"
			[Register ("getContactInfo", "()Lcom/google/mlkit/vision/barcode/common/Barcode$ContactInfo;", "GetGetContactInfoHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getCornerPoints' and count(parameter)=0]"
		[Register ("getCornerPoints", "()[Landroid/graphics/Point;", "GetGetCornerPointsHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")]
		global::Android.Graphics.Point[] GetCornerPoints ();

		/// <summary>
		/// Java String result that the invoker converts to a managed string; RawValue is the
		/// separate getRawValue getter.
		/// </summary>
		string DisplayValue {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getDisplayValue' and count(parameter)=0]"
			[Register ("getDisplayValue", "()Ljava/lang/String;", "GetGetDisplayValueHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// Bound to getDriverLicense; the nested Java class Barcode$DriverLicense maps to
		/// Barcode.DriverLicense.
		/// </summary>
		Barcode.DriverLicense DriverLicense {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getDriverLicense' and count(parameter)=0]"
			[Register ("getDriverLicense", "()Lcom/google/mlkit/vision/barcode/common/Barcode$DriverLicense;", "GetGetDriverLicenseHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// Bound to getEmail with a Barcode$Email result, wrapped like the other payload getters.
		/// </summary>
		Barcode.Email Email {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getEmail' and count(parameter)=0]"
			[Register ("getEmail", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Email;", "GetGetEmailHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		int Format {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getFormat' and count(parameter)=0]"
			[Register ("getFormat", "()I", "GetGetFormatHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// Bound to getGeoPoint, returning the nested Barcode$GeoPoint type.
		/// </summary>
		Barcode.GeoPoint GeoPoint {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getGeoPoint' and count(parameter)=0]"
			[Register ("getGeoPoint", "()Lcom/google/mlkit/vision/barcode/common/Barcode$GeoPoint;", "GetGetGeoPointHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// Bound to getPhone, returning the nested Barcode$Phone type.
		/// </summary>
		Barcode.Phone Phone {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getPhone' and count(parameter)=0]"
			[Register ("getPhone", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Phone;", "GetGetPhoneHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getRawBytes' and count(parameter)=0]"
		[Register ("getRawBytes", "()[B", "GetGetRawBytesHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")]
		byte[] GetRawBytes ();

		/// <summary>
		/// Text from getRawValue; the byte form comes from GetRawBytes, which returns a managed
		/// byte array instead of a string.
		/// </summary>
		string RawValue {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getRawValue' and count(parameter)=0]"
			[Register ("getRawValue", "()Ljava/lang/String;", "GetGetRawValueHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// Bound to getSms, returning the nested Barcode$Sms type.
		/// </summary>
		Barcode.Sms Sms {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getSms' and count(parameter)=0]"
			[Register ("getSms", "()Lcom/google/mlkit/vision/barcode/common/Barcode$Sms;", "GetGetSmsHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// Named Url but typed Barcode.UrlBookmark, because getUrl's JNI signature returns
		/// Barcode$UrlBookmark.
		/// </summary>
		Barcode.UrlBookmark Url {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getUrl' and count(parameter)=0]"
			[Register ("getUrl", "()Lcom/google/mlkit/vision/barcode/common/Barcode$UrlBookmark;", "GetGetUrlHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		int ValueType {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getValueType' and count(parameter)=0]"
			[Register ("getValueType", "()I", "GetGetValueTypeHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

		/// <summary>
		/// Bound to getWifi; note the managed type keeps the Java spelling WiFi while the property
		/// is Wifi.
		/// </summary>
		Barcode.WiFi Wifi {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode.common.internal']/interface[@name='BarcodeSource']/method[@name='getWifi' and count(parameter)=0]"
			[Register ("getWifi", "()Lcom/google/mlkit/vision/barcode/common/Barcode$WiFi;", "GetGetWifiHandler:Xamarin.Google.MLKit.Vision.Barcode.Common.Internal.IBarcodeSourceInvoker, Xamarin.Google.MLKit.BarcodeScanning.Common")] get;
		}

	}
}
