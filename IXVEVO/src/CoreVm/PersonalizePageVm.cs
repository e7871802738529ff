/*
 * View model for a page where the user rearranges and toggles function tiles. LoadTiles fetches
 * the tile list for the current region, wraps each visible, titled tile in a FunctionTileVm in
 * TilesList, and sets the other tiles aside in _hiddenTiles, keyed by their position in the
 * fetched list. SaveTiles rebuilds plain tiles from TilesList in its current order and hands the
 * old list, the new list and the hidden tiles to UpdatePersonalizeTiles. SaveTiles copies the list
 * kept by the last LoadTiles, so LoadTiles must run first.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionViewModels.CommonUi;
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels;
using IXVEVO.Jarvis.Definitions;
using Newtonsoft.Json;
using IXVEVO.Jarvis.Http;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.CoreVm
{
	public class PersonalizePageVm : BindableBase, IPersonalizePageVm
	{

		private readonly IApplicationCapabilitiesVm _appCaps;
		private readonly ILogHelper _logger;
		private readonly IResourceInstance _resourceInstance;

		private readonly ISystemInfo _sysInfo;
		private HP_Platform _os;

		/// <summary>
		/// The list fetched by the last LoadTiles; SaveTiles uses it as the template for the new
		/// list and passes it on as the original.
		/// </summary>
		SortedTiles _oldSortedTiles;

		ObservableCollection<FunctionTileVm> _tiles;
		public ObservableCollection<FunctionTileVm> TilesList
		{
			get { return _tiles; }
			set { SetProperty(ref _tiles, value); }
		}
		/// <summary>
		/// Keys are indexes into the fetched list, not a count of hidden tiles.
		/// </summary>
		private Dictionary<int, FunctionTile> _hiddenTiles = new Dictionary<int, FunctionTile>();

		public async Task LoadTiles()
		{

			_logger.LogEnter();

			TilesList = new ObservableCollection<FunctionTileVm>();

			// The current region is passed, so the returned list can differ by region.
			_oldSortedTiles = await _appCaps.GetListToPersonalize(_sysInfo.GetCurrentRegion());

			// On a null or empty result, TilesList stays empty and _hiddenTiles keeps whatever the
			// previous load put there.
			if (_oldSortedTiles != null && _oldSortedTiles.Tiles != null && _oldSortedTiles.Tiles.Count > 0)
			{

				if (TilesList.Count > 0)
				{
					TilesList.Clear();
				}
				if (_hiddenTiles.Count > 0)
				{
					_hiddenTiles.Clear();
				}

				// Incremented for every tile, so it is the tile's index: for tiles A (shown), B
				// (hidden), C (shown), _hiddenTiles ends as {1: B}.
				int hiddenCount = 0;
				foreach (FunctionTile tile in _oldSortedTiles.Tiles)
				{
					if (!tile.IsToggleHidden)
					{
						// An untitled tile with a resource id gets a localized title and fixed
						// grey colours; this changes the tile object held in _oldSortedTiles.
						if (string.IsNullOrEmpty(tile.Title) && !string.IsNullOrEmpty(tile.ResourceId))
						{
							tile.Title = _resourceInstance.GetString(tile.ResourceId);
							tile.TileColor = "#EEEEEE";
							tile.TextColor = "#4E4E4E";
						}

						// On macOS a tile is shown even when its title is still empty.
						if (!string.IsNullOrEmpty(tile.Title) || _os == HP_Platform.MacOS)
						{
							FunctionTileVm fnTile = new FunctionTileVm(tile, _logger);
							fnTile.IsFeatureChangedByUser = tile.IsFeatureChangedByUser;
							fnTile.IsFeatureEnabledByUser = tile.IsFeatureEnabledByUser;

							TilesList.Add(fnTile);
						}
						else
						{
							_logger.LogError("tile has not title");

							_hiddenTiles.Add(hiddenCount, tile);
						}
					}
					else
					{
						_hiddenTiles.Add(hiddenCount, tile);
					}

					hiddenCount++;
				}
			}

			_logger.LogExit();
		}

		public async Task SaveTiles()
		{
			_logger.LogEnter();

			// Tiles is cleared so it holds only the tiles rebuilt below, in TilesList order.
			SortedTiles newSortedTiles = new SortedTiles(_oldSortedTiles);
			newSortedTiles.Tiles.Clear();

			foreach (FunctionTileVm tileVm in TilesList)
			{
				FunctionTile tile = new FunctionTile(
				tileVm.SortId, tileVm.IsFeatureEnabledByDefault, tileVm.ResourceId, tileVm.IsService, tileVm.HidePerRegion, tileVm.HideInPersonalize,
				tileVm.Title, tileVm.Description, tileVm.TileColor, tileVm.TileGlyph, tileVm.TileImage, tileVm.TextColor);

				// The user choice flags are copied separately because the FunctionTile constructor
				// call does not take them.
				tile.IsFeatureChangedByUser = tileVm.IsFeatureChangedByUser;
				tile.IsFeatureEnabledByUser = tileVm.IsFeatureEnabledByUser;

				newSortedTiles.Tiles.Add(tile);
			}

			// The hidden tiles are passed alongside, since newSortedTiles holds only the tiles
			// from TilesList.
			await _appCaps.UpdatePersonalizeTiles(_oldSortedTiles, newSortedTiles, _hiddenTiles, true);

			_logger.LogExit();
		}

		/// <summary>
		/// logger defaults to null but is rejected when null, so callers must always supply it.
		/// </summary>
		public PersonalizePageVm(IApplicationCapabilitiesVm appCaps, ISystemInfo systemInfo, ILogHelper logger = null)
			: base(PageId.Personalize, PageId.None)
		{
			if (logger == null) { throw new ArgumentNullException(nameof(logger)); }
			if (appCaps == null) { throw new ArgumentNullException(nameof(appCaps)); }
			if (systemInfo == null) { throw new ArgumentNullException(nameof(systemInfo)); }

			_logger = logger;

			_resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(ResourceModuleId.G1svc);

			_appCaps = appCaps;
			_sysInfo = systemInfo;

			if (systemInfo != null)
			{
				_os = systemInfo.GetPlatform();
			}

		}
	}
}
