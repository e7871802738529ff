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
	/// Wraps the existing native class of the same name. The true argument marks the type as a
	/// wrapper, so no new native class is registered for it. A result holds two native arrays,
	/// classes and orientations, which are passed to the two-array initializer and read back
	/// through getters.
	/// </summary>
	[Register ("PPDocumentClassificationResult", true)]
	public unsafe class PPDocumentClassificationResult : NSObject {
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selClasses = "classes";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selInitWithClasses_Orientations_ = "initWithClasses:Orientations:";

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		const string selOrientations = "orientations";

		/// <summary>
		/// Each selector handle is looked up once, when the type is initialized, and every message
		/// send below reuses it, so the calls pay for no string lookup.
		/// </summary>
		static readonly IntPtr selClassesHandle = Selector.GetHandle ("classes");

		static readonly IntPtr selInitWithClasses_Orientations_Handle = Selector.GetHandle ("initWithClasses:Orientations:");

		static readonly IntPtr selOrientationsHandle = Selector.GetHandle ("orientations");

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		static readonly IntPtr class_ptr =
			Class.GetHandle ("PPDocumentClassificationResult");

		/// <summary>
		/// Returning the looked-up native class lets the base NSObject allocate an instance of that
		/// class when a constructor runs.
		/// </summary>
		public override IntPtr ClassHandle { get { return class_ptr; } }

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public PPDocumentClassificationResult () : base (NSObjectFlag.Empty)
		{
			// This is true only when the runtime type is this binding class itself. For a managed
			// subclass defined in another assembly it is false, so the sends below go through
			// SuperHandle to the native superclass implementation, and an override is not
			// dispatched back into managed code in a loop.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				// The base constructor has already allocated the native object without
				// initializing it. The init message completes it, and InitializeHandle stores the
				// handle it returns, passing the selector name so that a failure can name it.
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected PPDocumentClassificationResult (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal PPDocumentClassificationResult (IntPtr handle) : base (handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}

		[Export ("initWithClasses:Orientations:")]
		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public PPDocumentClassificationResult (PPDocumentClass[] classes, PPDocumentOrientation[] orientations) : base (NSObjectFlag.Empty)
		{
			// Both arrays are checked before any native call. An empty array passes the check and
			// becomes an empty NSArray.
			if (classes == null)
				throw new ArgumentNullException ("classes");
			if (orientations == null)
				throw new ArgumentNullException ("orientations");

			// The native initializer takes object pointers, so both managed arrays are first
			// converted into native NSArrays.
			var nsa_classes = NSArray.FromNSObjects (classes);
			var nsa_orientations = NSArray.FromNSObjects (orientations);

			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
			if (IsDirectBinding) {
				InitializeHandle (Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr (this.Handle, selInitWithClasses_Orientations_Handle, nsa_classes.Handle, nsa_orientations.Handle), "initWithClasses:Orientations:");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper_IntPtr_IntPtr (this.SuperHandle, selInitWithClasses_Orientations_Handle, nsa_classes.Handle, nsa_orientations.Handle), "initWithClasses:Orientations:");
			}
			// The temporary arrays are disposed only after the send, because their handles must
			// stay valid during it. Disposing drops this wrapper's reference at once instead of
			// waiting for the garbage collector.
			nsa_classes.Dispose ();
			nsa_orientations.Dispose ();
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual PPDocumentClass[] Classes {
			[Export ("classes")]
			get {
				if (IsDirectBinding) {
					// Each read builds a new managed array from the native one, so two reads
					// return distinct arrays. A nil native result comes back as null.
					return NSArray.ArrayFromHandle<TelteTor.PPDocumentClass> (Messaging.IntPtr_objc_msgSend (this.Handle, selClassesHandle));
				} else {
					return NSArray.ArrayFromHandle<TelteTor.PPDocumentClass> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selClassesHandle));
				}
			}
		}

		[ObjCRuntime.BindingImpl (ObjCRuntime.BindingImplOptions.GeneratedCode | ObjCRuntime.BindingImplOptions.Optimizable)]
		public virtual PPDocumentOrientation[] Orientations {
			[Export ("orientations")]
			get {
				if (IsDirectBinding) {
					return NSArray.ArrayFromHandle<TelteTor.PPDocumentOrientation> (Messaging.IntPtr_objc_msgSend (this.Handle, selOrientationsHandle));
				} else {
					return NSArray.ArrayFromHandle<TelteTor.PPDocumentOrientation> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selOrientationsHandle));
				}
			}
		}

	}
}
