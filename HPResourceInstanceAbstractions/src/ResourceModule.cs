/*
 * Keeps one process-wide map from ResourceModuleId to an IResourceInstance. Subclasses pass their
 * id to the base constructor and may set RelativePath and AssetsFolder. The generic Register
 * creates both types, initializes the instance from the subclass's assembly and path, then stores
 * it. An existing entry is kept unless overwrite is true. Lookups return null when the map is
 * empty but throw when only other ids are registered.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace HPResourceInstance.Abstractions
{
    public class ResourceModule
    {
        private readonly ResourceModuleId _moduleId; 
        protected string RelativePath { get; set; }
        protected string AssetsFolder { get; set; }

        /// <summary>
        /// Static, so every subclass and caller shares this one map, with at most one instance per
        /// module id.
        /// </summary>
        private static readonly Dictionary<ResourceModuleId, IResourceInstance> ResourceModulesDictionary;

        protected ResourceModule(ResourceModuleId moduleId)
        {
            _moduleId = moduleId;
            RelativePath = "";
            AssetsFolder = null;
        }

        static ResourceModule()
        {
            ResourceModulesDictionary = new Dictionary<ResourceModuleId, IResourceInstance>();
        }
        public static void Register<TM, TI>(object caller, bool overwrite = false)
            where TM : ResourceModule
            where TI : IResourceInstance
        {
            // TM needs a public parameterless constructor; that constructor is where the subclass
            // supplies its id, RelativePath and AssetsFolder.
            var moduleInstnace = Activator.CreateInstance(typeof(TM)) as ResourceModule;
            if (moduleInstnace == null) return;

            //allow it to overrite the previous registered ResourceInstance with the same moduleId
            if (ResourceModulesDictionary.ContainsKey(moduleInstnace._moduleId) && !overwrite)
                return;
            var asm = typeof(TM).GetTypeInfo().Assembly;
            var instance = Activator.CreateInstance(typeof(TI)) as IResourceInstance;
            if (instance == null) return;
            // Initialize runs before AssetsFolder is assigned, so the instance does not have the
            // folder yet while it initializes.
            instance.Initialize(asm, moduleInstnace.RelativePath, caller);
            instance.AssetsFolder = moduleInstnace.AssetsFolder;
            ResourceModulesDictionary[moduleInstnace._moduleId] = instance;
        }

        /// <summary>
        /// Stores a ready-made instance as it is, without calling Initialize; a null instance is
        /// ignored.
        /// </summary>
        public static void Register(ResourceModuleId moduleId, IResourceInstance resourceInstance, bool overwrite = false)
        {
            if (resourceInstance == null) return;
            //allow it to overrite the previous registered ResourceInstance under the same moduleId
            if (ResourceModulesDictionary.ContainsKey(moduleId) && !overwrite)
                return;

            ResourceModulesDictionary[moduleId] = resourceInstance;
        }

        public static IResourceInstance GetRegisteredInstance(ResourceModuleId moduleId)
        {
            if (ResourceModulesDictionary != null && ResourceModulesDictionary.Count > 0)
            {
                if (ResourceModulesDictionary.ContainsKey(moduleId))
                    return ResourceModulesDictionary[moduleId];
                
                // Example: with only module A registered, asking for B throws here, whereas with
                // an empty map the same call returns null.
                throw new InvalidOperationException(moduleId.ToString() + " not found in registered resources");
            }
            return null;
        }

		public static void Unregister(ResourceModuleId moduleId)
		{
			if (ResourceModulesDictionary != null && ResourceModulesDictionary.Count > 0 && ResourceModulesDictionary.ContainsKey(moduleId))
				ResourceModulesDictionary.Remove(moduleId);
		}

		public static void UnregisterAll()
		{
			if (ResourceModulesDictionary != null && ResourceModulesDictionary.Count > 0)
				ResourceModulesDictionary.Clear();
		}
    }
}
