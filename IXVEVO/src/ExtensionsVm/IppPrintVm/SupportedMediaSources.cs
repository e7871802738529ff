/*
 * Builds a fixed catalogue of IppMediaSource entries and fills an observable collection with the
 * requested ones. CreateCollection clears the target and matches each requested identifier against
 * the catalogue. IsMediaReady judges readiness from a list of media collections. Roll sources also
 * get their roll length added to their display name. _rollBaseNames keeps each roll source's first
 * name, so later calls replace the length instead of adding another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
	public class SupportedMediaSources
	{
		IResourceInstance _resourceInstance;
		/// <summary>
		/// Keyed by the source object itself. IppMediaSource does not override Equals, so each
		/// catalogue entry gets one slot.
		/// </summary>
		readonly Dictionary<IIppMediaSource, string> _rollBaseNames = new Dictionary<IIppMediaSource, string>();

		public readonly IppMediaSource Main;
		public readonly IppMediaSource Photo;
		public readonly IppMediaSource Auto;
		public readonly IppMediaSource Top;
		public readonly IppMediaSource MainRoll;
		public readonly IppMediaSource Roll1;
		public readonly IppMediaSource Roll2;
		public readonly IppMediaSource Tray1;		
		public readonly IppMediaSource Tray2;
		public readonly IppMediaSource Tray3;
		
		public readonly List<IIppMediaSource> SupportedMediaSourceList;

		public List<string> ToStringList()
		{
			return SupportedMediaSourceList.Select(element => element.IppIdentifier).ToList();
		}

		/// <summary>
		/// Only identifiers containing "roll" go through the readiness and length checks; every
		/// other requested source is added as soon as it matches. Any exception while handling a
		/// roll source skips that source. With a null sourceList, catalogue entries that
		/// IsMediaReady accepts are added, and no length is put into roll names.
		/// </summary>
		public void CreateCollection(ObservableCollection<IIppMediaSource> ippMediaSources, List<string> sourceList, List<IMediaCollection> mediaColReady)
		{
			if (ippMediaSources != null)
			{
				ippMediaSources.Clear();
				if (sourceList != null)
				{
					foreach (var item in sourceList)
					{
						if (SupportedMediaSourceList != null)
						{
							IEnumerable<IIppMediaSource> matchingMediaSources = SupportedMediaSourceList.Where(
								delegate (IIppMediaSource ippMediaSource)
								{
									return (ippMediaSource.IppIdentifier == item);
								});
							foreach (var source in matchingMediaSources)
							{
								if (source.IppIdentifier.Contains("roll"))
								{
									try
									{
										if (IsMediaReady(mediaColReady, source))
										{
											string rollLength = string.Empty;									

											var mediaCollection = mediaColReady.Find(item1 => item1.MediaSource == source.IppIdentifier);
											if (mediaCollection != null)
											{
												// For example, an xDim of 60960 gives 60960 / 2.54 /
												// 1000 = 24, shown as " (24 in)". The number is
												// formatted with the current culture, so the decimal
												// mark may be a comma.
												double pLength = Math.Round(((mediaCollection.Media.xDim / 2.54) / 1000), 2);
												rollLength = $" ({pLength} in)";
												// This changes the shared source object; the length is
												// appended to the name first seen for the source.
												if (!_rollBaseNames.TryGetValue(source, out string baseName))
												{
													baseName = source.LocalizedName;
													_rollBaseNames[source] = baseName;
												}
												source.LocalizedName = baseName + rollLength;
												// The name has already been changed when a length of
												// zero or less skips the source here.
												if (pLength <= 0) continue;
												
												ippMediaSources.Add(source);
											}
										}

										continue;
									}
									catch (Exception)
									{
										continue;
									}
								}
								ippMediaSources.Add(source);
							}
						}
					}
				}
				else
				{
					foreach (var mediaSource in SupportedMediaSourceList)
					{												
						if (IsMediaReady(mediaColReady, mediaSource))
						{						
							ippMediaSources.Add(mediaSource);
						}						
					}
				}
			}
		}

		/// <summary>
		/// With no list, only "main" is ready. With a list, a source is ready when any entry names
		/// its identifier, and "main" is ready if the list has at least one entry, so an empty list
		/// leaves even "main" not ready.
		/// </summary>
		bool IsMediaReady(List<IMediaCollection> mediaColReady, IIppMediaSource source) 
		{
			bool ret = false;
			if (mediaColReady == null){
				if (source.IppIdentifier == "main")
				{
					ret = true;
				}
				return ret;
			}
			foreach (var item in mediaColReady)
			{
				if (item.MediaSource == source.IppIdentifier)
				{
					ret = true;
				}

				if (source.IppIdentifier == "main")
				{
					ret = true;
				}

			}
			return ret;
		}

		public SupportedMediaSources(IResourceInstance resourceInstance)
		{
			_resourceInstance = resourceInstance;			
			Main = new IppMediaSource("main", _resourceInstance.GetString("IppMediaSource_Main"));
			Photo = new IppMediaSource("photo", _resourceInstance.GetString("IppMediaSource_Photo"));
			Auto = new IppMediaSource("auto", _resourceInstance.GetString("IppMediaSource_Auto"));
			Top = new IppMediaSource("top", _resourceInstance.GetString("IppMediaSource_Top"));
			MainRoll = new IppMediaSource("main-roll", _resourceInstance.GetString("IppMediaSource_MainRoll"));
			Roll1 = new IppMediaSource("roll-1", _resourceInstance.GetString("IppMediaSource_Roll1"));
			Roll2 = new IppMediaSource("roll-2", _resourceInstance.GetString("IppMediaSource_Roll2"));
			Tray1 = new IppMediaSource("tray-1", _resourceInstance.GetString("IppMediaSource_Tray1"));
			Tray2 = new IppMediaSource("tray-2", _resourceInstance.GetString("IppMediaSource_Tray2"));
			Tray3 = new IppMediaSource("tray-3", _resourceInstance.GetString("IppMediaSource_Tray3"));

			// This order sets the order of added entries when no sourceList is given.
			SupportedMediaSourceList = new List<IIppMediaSource>
			{
				Auto,
				Main,
				Photo,
				MainRoll,
				Top,
				Roll1,
				Roll2,
				Tray1,
				Tray2,
				Tray3
			};
		}
	}
}
