/*
 * Exposes PropertyData rows through the shared BaseGameData table type.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class PropertyWrapper : BaseGameData<PropertyData, string> {
        public void Foo(){}
    }
}
