/*
 * Contract for a resource source that is first initialized from an assembly and then looks up
 * strings by id and image URIs by name.
 */
using System;
using System.Reflection;

namespace HPResourceInstance.Abstractions
{
    public interface IResourceInstance
    {
        string AssetsFolder { get; set; }
        void Initialize(string module, Assembly moduleAssembly, string language = null);
        void Initialize(Assembly assembly, string relativePath, object caller);
        string GetString(string id);
        Uri GetImageUri(string imageName);
    }
}
