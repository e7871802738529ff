/*
 * Turns file paths or files into FileSystemDoc items and adds them to the instance's results.
 */
using System;
using System.IO;
using System.Collections.Generic;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.ServiceRouting;

namespace IXVEVO.Jarvis.DocProvider.FileSystem
{
	public class FileSystemDocSourceServiceInstance : DocSourceServiceInstance
	{
		internal FileSystemDocSourceServiceInstance(Service service, IDocSetManager docSetManager) : base (service, docSetManager)
		{
		}

		protected FileSystemDocSourceServiceInstance (Service service) : base(service)
		{
		}
			
		#region overrides

		public override async void Launch
		(
			Dictionary<string, object> serviceLaunchOptions = null,
			TransitionType? transitionType = null,
            object parentView = null,
            IServicePresentationDelegate servicePresentationDelegate = null
		)
		{
			// The base launch runs first, so ResultDocSet is set up before docs are added.
			base.Launch(serviceLaunchOptions, transitionType, parentView, servicePresentationDelegate);

			// The key is skipped unless its value is an IReadOnlyList<string>, even if other path
			// collections are present.
			if (serviceLaunchOptions != null && serviceLaunchOptions.TryGetValue(Constants.Files, out var value) && value is IReadOnlyList<string> files)
			{
				// Paths load one at a time, in list order. Because Launch is async void, it
				// returns at the first await, and later docs arrive after the caller continues.
				foreach (var f in files)
				{
					ResultDocSet.AddDoc(await FileSystemDoc.CreateFromPath(f));
				}
			}
		}

		#endregion

		#region public methods

		public void AddDoc(HPFile file = null)
		{
			// Wraps the file as a new doc and passes it to the doc-taking AddDoc overload.
			AddDoc(FileSystemDoc.Create(file));
		}

		#endregion
	}
}
