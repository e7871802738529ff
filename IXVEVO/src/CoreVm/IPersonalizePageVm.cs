/*
 * Async loading and saving of the tiles on a personalisation page.
 */
using System.Threading.Tasks;

namespace IXVEVO.CoreVm
{
  public interface IPersonalizePageVm
  {
    Task LoadTiles();

    Task SaveTiles();
  }
}
