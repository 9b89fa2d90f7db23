/*
 * A ResponseWrapper<T> subclass that adds no members of its own.
 */
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client
{
  public class OZResponseWrapper<T> : ResponseWrapper<T>
  {
    public OZResponseWrapper()
    {

    }
  }
}
