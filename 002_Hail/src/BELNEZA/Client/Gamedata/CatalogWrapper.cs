/*
 * Holds catalog entries keyed by id. FindByProductId scans linearly and returns the first entry
 * with that product id, or null.
 */
namespace BELNEZA.Client.Gamedata
{
  public class CatalogWrapper : BaseGameData<CatalogData, string>
  {
    public CatalogWrapper()
    {
    }

    public CatalogData FindByProductId(string productId)
    {
      for (int i = 0; i < Items.Count; i++)
      {
        if (Items[i].ProductId == productId)
        {
          return Items[i];
        }
      }

      return null;
    }
  }
}
