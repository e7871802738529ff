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
	/// Wraps the native operation class of this name. Its completion is a native block property
	/// with copy semantics, exposed as a managed delegate, and each get or set translates it
	/// through trampoline types.
	/// </summary>
	[Register ("PPFilenameSuggestionTask", true)]
	public unsafe class PPFilenameSuggestionTask : NSOperation {
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selSetTaskCompletion_ = "setTaskCompletion:";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selTaskCompletion = "taskCompletion";

		/// <summary>
		/// These two handles cover the setter and the getter of the completion property.
		/// </summary>
		static readonly IntPtr selSetTaskCompletion_Handle = Selector.GetHandle ("setTaskCompletion:");

		static readonly IntPtr selTaskCompletionHandle = Selector.GetHandle ("taskCompletion");

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr =
			Class.GetHandle ("PPFilenameSuggestionTask");

		public override IntPtr ClassHandle { get { return class_ptr; } }

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public PPFilenameSuggestionTask () : base (NSObjectFlag.Empty)
		{
			// A managed subclass makes this false, so its sends go through SuperHandle to the
			// native superclass implementation.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected PPFilenameSuggestionTask (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal PPFilenameSuggestionTask (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual PPFilenameSuggestionTaskCompletion TaskCompletion {
			[Export ("taskCompletion", ArgumentSemantic.Copy)] [return: DelegateProxy (typeof (ObjCRuntime.Trampolines.SDPPFilenameSuggestionTaskCompletion))]
			get {
				IntPtr ret;
				if (IsDirectBinding) {
					// Both branches yield a raw native block pointer, which is turned into a
					// delegate only after the branch.
					ret = Messaging.IntPtr_objc_msgSend (this.Handle, selTaskCompletionHandle);
				} else {
					ret = Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selTaskCompletionHandle);
				}
				// Create wraps the native block pointer in a managed delegate of the completion
				// type.
				return ObjCRuntime.Trampolines.NIDPPFilenameSuggestionTaskCompletion.Create (ret);
			}
			[Export ("setTaskCompletion:", ArgumentSemantic.Copy)] [param: BlockProxy (typeof (ObjCRuntime.Trampolines.NIDPPFilenameSuggestionTaskCompletion))]
			set {
				BlockLiteral* block_ptr_value;
				// The block is built on the stack and is valid only during this setter. The native
				// setter's copy semantics let the native side keep its own copy.
				BlockLiteral block_value = new BlockLiteral ();
				block_ptr_value = &block_value;
				// The trampoline Handler is what native code calls, and it forwards each
				// invocation to the managed delegate stored in the block.
				block_value.SetupBlockUnsafe (ObjCRuntime.Trampolines.SDPPFilenameSuggestionTaskCompletion.Handler, value);

				if (IsDirectBinding) {
					Messaging.void_objc_msgSend_IntPtr (this.Handle, selSetTaskCompletion_Handle, (IntPtr) block_ptr_value);
				} else {
					Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSetTaskCompletion_Handle, (IntPtr) block_ptr_value);
				}
				// Cleanup comes after the send so that the native copy is made first. It then
				// releases the stack block's hold on the delegate.
				block_ptr_value->CleanupBlock ();
			}
		}

	}
}
