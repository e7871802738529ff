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
	/// Wraps the native class of this name. It holds one native array of suggested filenames, which
	/// is passed to the one-array initializer and read back as a managed array.
	/// </summary>
	[Register ("PPFilenameSuggestionResult", true)]
	public unsafe class PPFilenameSuggestionResult : NSObject {
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selInitWithSuggestedFilenames_ = "initWithSuggestedFilenames:";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selSuggestedFilenames = "suggestedFilenames";

		/// <summary>
		/// Handles are cached once per type for the initializer and the getter.
		/// </summary>
		static readonly IntPtr selInitWithSuggestedFilenames_Handle = Selector.GetHandle ("initWithSuggestedFilenames:");

		static readonly IntPtr selSuggestedFilenamesHandle = Selector.GetHandle ("suggestedFilenames");

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr =
			Class.GetHandle ("PPFilenameSuggestionResult");

		/// <summary>
		/// The native class returned here is what the base NSObject allocates when a public
		/// constructor runs.
		/// </summary>
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public PPFilenameSuggestionResult () : base (NSObjectFlag.Empty)
		{
			// This is true for this class itself. It is false for a managed subclass, whose sends
			// then go to the native superclass through SuperHandle so they are not re-dispatched
			// into a managed override.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected PPFilenameSuggestionResult (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal PPFilenameSuggestionResult (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[Export ("initWithSuggestedFilenames:")]
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public PPFilenameSuggestionResult (PPSuggestedFilename[] suggestedFilenames) : base (NSObjectFlag.Empty)
		{
			// The check runs before any conversion or native call. An empty array is allowed and
			// becomes an empty NSArray.
			if (suggestedFilenames == null)
				throw new ArgumentNullException ("suggestedFilenames");

			// The native initializer takes an NSArray pointer, so the managed array is converted
			// first.
			var nsa_suggestedFilenames = NSArray.FromNSObjects (suggestedFilenames);

			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, selInitWithSuggestedFilenames_Handle, nsa_suggestedFilenames.Handle), "initWithSuggestedFilenames:");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper_IntPtr (this.SuperHandle, selInitWithSuggestedFilenames_Handle, nsa_suggestedFilenames.Handle), "initWithSuggestedFilenames:");
			}
			// Disposal waits until after InitializeHandle, because the native call needs the array
			// handle to be valid. It then releases this wrapper's reference without waiting for
			// the garbage collector.
			nsa_suggestedFilenames.Dispose ();
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual PPSuggestedFilename[] SuggestedFilenames {
			[Export ("suggestedFilenames")]
			get {
				if (IsDirectBinding) {
					// Every read creates a fresh managed array from the native array, and a nil
					// result becomes null.
					return NSArray.ArrayFromHandle<TelteTor.PPSuggestedFilename> (Messaging.IntPtr_objc_msgSend (this.Handle, selSuggestedFilenamesHandle));
				} else {
					return NSArray.ArrayFromHandle<TelteTor.PPSuggestedFilename> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selSuggestedFilenamesHandle));
				}
			}
		}

	}
}
