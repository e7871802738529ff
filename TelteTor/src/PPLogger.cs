//
// AUTO-GENERATED FILE, DO NOT MODIFY!
//
// This file was automatically generated and should not be edited.
//
#pragma warning disable CS0108

using System;
using System.ComponentModel;
using Foundation;
using ObjCRuntime;
using Messaging = ApiDefinition.Messaging;

namespace TelteTor {
	/// <summary>
	/// Wraps the native logger class. There is no public constructor, so managed code reaches an
	/// instance through the static DefaultLogger or through the runtime's handle constructor, and
	/// then reads or replaces its configuration and calls Start or Stop.
	/// </summary>
	[Register ("PPLogger", true)]
	public unsafe class PPLogger : NSObject {
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selConfiguration = "configuration";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selDefaultLogger = "defaultLogger";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selIsStarted = "isStarted";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selSetConfiguration_ = "setConfiguration:";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selStart = "start";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selStop = "stop";

		/// <summary>
		/// All six selector handles are cached once per type and reused by the instance and class
		/// sends below.
		/// </summary>
		static readonly IntPtr selConfigurationHandle = Selector.GetHandle ("configuration");

		static readonly IntPtr selDefaultLoggerHandle = Selector.GetHandle ("defaultLogger");

		static readonly IntPtr selIsStartedHandle = Selector.GetHandle ("isStarted");

		static readonly IntPtr selSetConfiguration_Handle = Selector.GetHandle ("setConfiguration:");

		static readonly IntPtr selStartHandle = Selector.GetHandle ("start");

		static readonly IntPtr selStopHandle = Selector.GetHandle ("stop");

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr =
			Class.GetHandle ("PPLogger");

		/// <summary>
		/// This class handle is also the receiver of the DefaultLogger class message.
		/// </summary>
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected PPLogger (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal PPLogger (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[Export ("start")]
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual void Start ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selStartHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selStartHandle);
			}
		}

		[Export ("stop")]
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual void Stop ()
		{
			if (IsDirectBinding) {
				Messaging.void_objc_msgSend (this.Handle, selStopHandle);
			} else {
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selStopHandle);
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual PPLoggerConfiguration Configuration {
			[Export ("configuration")]
			get {
				if (IsDirectBinding) {
					// GetNSObject returns the live managed wrapper for the handle if there is one,
					// or creates one otherwise. A nil configuration comes back as null.
					return Runtime.GetNSObject<TelteTor.PPLoggerConfiguration> (Messaging.IntPtr_objc_msgSend (this.Handle, selConfigurationHandle));
				} else {
					return Runtime.GetNSObject<TelteTor.PPLoggerConfiguration> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selConfigurationHandle));
				}
			}
			[Export ("setConfiguration:")]
			set {
				// Null is rejected before any native send, so from managed code a configuration
				// can be replaced but not cleared.
				if (value == null)
					throw new ArgumentNullException ("value");
				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetConfiguration_Handle, value.Handle);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetConfiguration_Handle, value.Handle);
				}
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public static PPLogger DefaultLogger {
			[Export ("defaultLogger", ArgumentSemantic.Retain)]
			get {
				// This is a class message sent to class_ptr instead of an instance, so it has no
				// IsDirectBinding branch. Each read resolves the native object through
				// GetNSObject.
				return Runtime.GetNSObject<TelteTor.PPLogger> (Messaging.IntPtr_objc_msgSend (class_ptr, selDefaultLoggerHandle));
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual bool IsStarted {
			[Export ("isStarted")]
			get {
				if (IsDirectBinding) {
					// The Boolean variant of the messaging helper matches the native return type,
					// so the result arrives as a C# bool.
					return Messaging.bool_objc_msgSend (this.Handle, selIsStartedHandle);
				} else {
					return Messaging.bool_objc_msgSendSuper (this.SuperHandle, selIsStartedHandle);
				}
			}
		}

	}
}
