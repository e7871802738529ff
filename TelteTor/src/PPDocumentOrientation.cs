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
	/// Wraps the native class of this name, which pairs an orientation type with a confidence
	/// number. Both values go in through the two-argument initializer and come back out through
	/// read-only getters.
	/// </summary>
	[Register ("PPDocumentOrientation", true)]
	public unsafe class PPDocumentOrientation : NSObject {
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selConfidence = "confidence";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selInitWithType_Confidence_ = "initWithType:confidence:";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selType = "type";

		/// <summary>
		/// The handles are cached once per type, and the initializer and both getters reuse them on
		/// every send.
		/// </summary>
		static readonly IntPtr selConfidenceHandle = Selector.GetHandle ("confidence");

		static readonly IntPtr selInitWithType_Confidence_Handle = Selector.GetHandle ("initWithType:confidence:");

		static readonly IntPtr selTypeHandle = Selector.GetHandle ("type");

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr =
			Class.GetHandle ("PPDocumentOrientation");

		/// <summary>
		/// Allocation in the public constructors uses this native class.
		/// </summary>
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public PPDocumentOrientation () : base (NSObjectFlag.Empty)
		{
			// This flag is false for a managed subclass, which routes every send below to the
			// native superclass through SuperHandle.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected PPDocumentOrientation (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal PPDocumentOrientation (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[Export ("initWithType:confidence:")]
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public PPDocumentOrientation (PPDocumentOrientationEnum type, double confidence) : base (NSObjectFlag.Empty)
		{
			// The enum is widened to a 64-bit integer because that is the argument type this
			// messaging helper passes. Confidence is passed as a double unchanged, and the managed
			// side does no range check on it.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				// InitializeHandle keeps the handle that the initializer returns, which may differ
				// from the allocated one, and names this selector if the initializer fails.
				InitializeHandle (Messaging.IntPtr_objc_msgSend_Int64_Double (this.Handle, selInitWithType_Confidence_Handle, (long) type, confidence), "initWithType:confidence:");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper_Int64_Double (this.SuperHandle, selInitWithType_Confidence_Handle, (long) type, confidence), "initWithType:confidence:");
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual double Confidence {
			[Export ("confidence")]
			get {
				if (IsDirectBinding) {
					// The messaging helper has to match the native return type, so this double
					// getter uses the Double variant rather than the pointer one.
					return Messaging.Double_objc_msgSend (this.Handle, selConfidenceHandle);
				} else {
					return Messaging.Double_objc_msgSendSuper (this.SuperHandle, selConfidenceHandle);
				}
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual PPDocumentOrientationEnum Type {
			[Export ("type")]
			get {
				if (IsDirectBinding) {
					// The 64-bit result is cast straight to the enum. C# does not validate enum
					// casts, so a native number with no named member comes through unchanged
					// instead of throwing.
					return (PPDocumentOrientationEnum) Messaging.Int64_objc_msgSend (this.Handle, selTypeHandle);
				} else {
					return (PPDocumentOrientationEnum) Messaging.Int64_objc_msgSendSuper (this.SuperHandle, selTypeHandle);
				}
			}
		}

	}
}
