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
	/// Wraps the native operation class of this name. Its one bound member is a completion block
	/// that is stored natively with copy semantics, and each access converts between a managed
	/// delegate and a native block.
	/// </summary>
	[Register ("PPDocumentClassificationTask", true)]
	public unsafe class PPDocumentClassificationTask : NSOperation {
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selSetTaskCompletion_ = "setTaskCompletion:";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selTaskCompletion = "taskCompletion";

		/// <summary>
		/// These cached handles serve the completion getter and setter below, one for each
		/// direction.
		/// </summary>
		static readonly IntPtr selSetTaskCompletion_Handle = Selector.GetHandle ("setTaskCompletion:");

		static readonly IntPtr selTaskCompletionHandle = Selector.GetHandle ("taskCompletion");

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr =
			Class.GetHandle ("PPDocumentClassificationTask");

		public override IntPtr ClassHandle { get { return class_ptr; } }

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public PPDocumentClassificationTask () : base (NSObjectFlag.Empty)
		{
			// This decides once per instance whether sends go straight to Handle or, for a managed
			// subclass, through SuperHandle to the native superclass.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected PPDocumentClassificationTask (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal PPDocumentClassificationTask (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual PPDocumentClassificationTaskCompletion TaskCompletion {
			[Export ("taskCompletion", ArgumentSemantic.Copy)] [return: DelegateProxy (typeof (ObjCRuntime.Trampolines.SDPPDocumentClassificationTaskCompletion))]
			get {
				// The native getter returns a raw block pointer. Create wraps it in a managed
				// delegate of the completion type, so the caller receives something it can invoke.
				IntPtr ret;
				if (IsDirectBinding) {
					ret = Messaging.IntPtr_objc_msgSend (this.Handle, selTaskCompletionHandle);
				} else {
					ret = Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selTaskCompletionHandle);
				}
				return ObjCRuntime.Trampolines.NIDPPDocumentClassificationTaskCompletion.Create (ret);
			}
			[Export ("setTaskCompletion:", ArgumentSemantic.Copy)] [param: BlockProxy (typeof (ObjCRuntime.Trampolines.NIDPPDocumentClassificationTaskCompletion))]
			set {
				BlockLiteral* block_ptr_value;
				// The block literal lives on this method's stack and is valid only until the
				// setter returns. The copy semantics of the native setter let the native side keep
				// its own copy taken during the send.
				BlockLiteral block_value = new BlockLiteral ();
				block_ptr_value = &block_value;
				// Binds the managed delegate to the static trampoline Handler, which is the
				// function native code actually calls when it invokes the block.
				block_value.SetupBlockUnsafe (ObjCRuntime.Trampolines.SDPPDocumentClassificationTaskCompletion.Handler, value);

				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetTaskCompletion_Handle, (IntPtr) block_ptr_value);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetTaskCompletion_Handle, (IntPtr) block_ptr_value);
				}
				// This must run after the send, once the native side has taken its copy. It
				// releases the stack block's hold on the delegate.
				block_ptr_value->CleanupBlock ();
			}
		}

	}
}
