/*
 * BarcodeScanning exposes static entry points that return an IBarcodeScanner wrapping a Java
 * scanner object. Client calls the parameterless getClient, while GetClient passes a
 * BarcodeScannerOptions, typically from Builder.Build. Both invoke static Java methods through the
 * peer table and hand the returned local reference to GetObject, which finds an existing managed
 * peer or creates a wrapper for the interface.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Xamarin.Google.MLKit.Vision.BarCode {
	
	
	// Metadata.xml XPath class reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/class[@name='BarcodeScanning']"
	[global::Android.Runtime.Register ("com/google/mlkit/vision/barcode/BarcodeScanning", DoNotGenerateAcw=true)]
	public class BarcodeScanning : global::Java.Lang.Object
	{
		/// <summary>
		/// Peer table for the BarcodeScanning class; static calls below resolve their method ids
		/// through it by name and descriptor.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/mlkit/vision/barcode/BarcodeScanning", typeof (BarcodeScanning));
	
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
		/// No public constructor is shown; the class is used through its static members.
		/// </summary>
		protected BarcodeScanning (IntPtr a, global::Android.Runtime.JniHandleOwnership b) : base (a, b) {}

		public static unsafe global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner? Client {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/class[@name='BarcodeScanning']/method[@name='getClient' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getClient", "()Lcom/google/mlkit/vision/barcode/BarcodeScanner;", "")]
			get {
				const string __id = "getClient.()Lcom/google/mlkit/vision/barcode/BarcodeScanner;";
				// A static call has no receiver, so only the id and null arguments are passed;
				// each access calls Java again and wraps a new result.
				return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (_members.StaticMethods.InvokeObjectMethod (__id, null).Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/class[@name='BarcodeScanning']/method[@name='getClient' and count(parameter)=1 and parameter[1][@type='com.google.mlkit.vision.barcode.BarcodeScannerOptions']]"
		[global::Android.Runtime.Register ("getClient", "(Lcom/google/mlkit/vision/barcode/BarcodeScannerOptions;)Lcom/google/mlkit/vision/barcode/BarcodeScanner;", "")]
		public static unsafe global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner? GetClient (global::Xamarin.Google.MLKit.Vision.BarCode.BarcodeScannerOptions? a)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null options argument is sent to Java as a null reference rather than raising
				// an error on the managed side.
				__args [0] = new JniArgumentValue (a == null ? IntPtr.Zero : a.Handle);
				// The descriptor selects the one-argument getClient overload; the parameterless
				// one is reached through Client.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getClient.(Lcom/google/mlkit/vision/barcode/BarcodeScannerOptions;)Lcom/google/mlkit/vision/barcode/BarcodeScanner;", __args);
				return global::Java.Lang.Object.GetObject<global::Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScanner> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the options wrapper alive until the static call returns, so its Java
				// handle stays valid throughout.
				GC.KeepAlive (a);
			}
		}
		
	}
}
