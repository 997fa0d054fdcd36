/*
 * Lets a Java NavigationBarItemView object held by handle be used as the managed binding type,
 * with its overridden members resolved through one shared JNI peer-members table.
 */
using System;
using Android.Runtime;

namespace Google.Android.Material.Navigation {

	[global::Android.Runtime.Register ("com/google/android/material/navigation/NavigationBarItemView", DoNotGenerateAcw=true)]
	internal class NavigationBarItemViewInvoker : NavigationBarItemView {

		public NavigationBarItemViewInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		protected override System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected override int ItemLayoutResId {
			[global::Android.Runtime.RegisterAttribute ("getItemLayoutResId", "()I", "GetGetItemLayoutResIdHandler")]
			get {
				const string __id = "getItemLayoutResId.()I";
				// Calls the Java getItemLayoutResId through JNI on this object's handle, passing
				// no arguments, and returns its int.
				var __rm = _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, null);
				return __rm;
			}
		}
		
		/// <summary>
		/// Static, so all instances share one table keyed by the Java class name; its
		/// ManagedPeerType also backs ThresholdType.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/navigation/NavigationBarItemView", typeof (NavigationBarItemViewInvoker));
	}
}
