// Stands in for Xamarin.Mac (Foundation): the attributes that expose managed classes and members
// to the Objective-C side. Here they are read by the storyboard loader and NSApplication.Main.
using System;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute () { }
		public RegisterAttribute (string name) { Name = name; }
		public RegisterAttribute (string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
		public string Name { get; set; }
		public bool IsWrapper { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Interface | AttributeTargets.Field)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute () { }
		public ExportAttribute (string selector) { Selector = selector; }
		public ExportAttribute (string selector, ObjCRuntime.ArgumentSemantic semantic) { Selector = selector; ArgumentSemantic = semantic; }
		public string Selector { get; set; }
		public ObjCRuntime.ArgumentSemantic ArgumentSemantic { get; set; }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public class OutletAttribute : ExportAttribute
	{
		public OutletAttribute () { }
		public OutletAttribute (string name) : base (name) { }
	}

	[AttributeUsage (AttributeTargets.Method)]
	public class ActionAttribute : ExportAttribute
	{
		public ActionAttribute () { }
		public ActionAttribute (string selector) : base (selector) { }
	}

	[AttributeUsage (AttributeTargets.Interface | AttributeTargets.Class)]
	public class ProtocolAttribute : Attribute
	{
		/// <summary>
		/// Only Name and WrapperType are kept in this stub; Xamarin.Mac's ProtocolAttribute has
		/// further properties, such as IsInformal.
		/// </summary>
		public string Name { get; set; }
		public Type WrapperType { get; set; }
	}

	[AttributeUsage (AttributeTargets.Interface | AttributeTargets.Class)]
	public class ModelAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public class FieldAttribute : Attribute
	{
		public FieldAttribute (string symbolName) { SymbolName = symbolName; }
		public FieldAttribute (string symbolName, string libraryName) { SymbolName = symbolName; LibraryName = libraryName; }
		public string SymbolName { get; }
		public string LibraryName { get; }
	}

	public class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;
		NSObjectFlag () { }
	}
}
