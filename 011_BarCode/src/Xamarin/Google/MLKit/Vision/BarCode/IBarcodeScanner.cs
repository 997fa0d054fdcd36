/*
 * Exposes a Java barcode scanner interface to .NET: each member's Register attribute ties it to a
 * Java method name and JNI signature, and calls are routed through the invoker type named on the
 * interface. The scanner also takes on detector, lifecycle-observer and closeable behaviour from
 * the interfaces it extends.
 */
using Android.Runtime;

namespace Xamarin.Google.MLKit.Vision.BarCode
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.mlkit.vision.barcode']/interface[@name='BarcodeScanner']"
	[Register ("com/google/mlkit/vision/barcode/BarcodeScanner", "", "Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScannerInvoker")]
	public interface IBarcodeScanner : global::Xamarin.Google.MLKit.Vision.Interfaces.IDetector, global::AndroidX.Lifecycle.ILifecycleObserver, global::Java.IO.ICloseable
	{
		/// <summary>
		/// Returns a Play services Task rather than a result, so the outcome arrives
		/// asynchronously; new hides an inherited Process member.
		/// </summary>
		[global::Android.Runtime.Register ("process", "(Lcom/google/mlkit/vision/common/InputImage;)Lcom/google/android/gms/tasks/Task;", "GetProcess_Lcom_google_mlkit_vision_common_InputImage_Handler:Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScannerInvoker, Xamarin.GooglePlayServices.MLKit.BarcodeScanning")]
		new global::Android.Gms.Tasks.Task Process (global::Xamarin.Google.MLKit.Vision.Common.InputImage p0);
		
		/// <summary>
		/// Shares the Java name process with the other overload; only the signature string, taking
		/// an MlImage, separates them.
		/// </summary>
		[global::Android.Runtime.Register ("process", "(Lcom/google/android/odml/image/MlImage;)Lcom/google/android/gms/tasks/Task;", "GetProcess_Lcom_google_android_odml_image_MlImage_Handler:Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScannerInvoker, Xamarin.GooglePlayServices.MLKit.BarcodeScanning")]
		new global::Android.Gms.Tasks.Task Process (global::Xamarin.Google.Android.Odml.Image.MlImage p0);
		
		/// <summary>
		/// The ()V signature maps to Java's void close taking no arguments; new hides the inherited
		/// Close.
		/// </summary>
		[global::Android.Runtime.Register ("close", "()V", "GetCloseHandler:Xamarin.Google.MLKit.Vision.BarCode.IBarcodeScannerInvoker, Xamarin.GooglePlayServices.MLKit.BarcodeScanning")]
		new void Close ();
	}
}
