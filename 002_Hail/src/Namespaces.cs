// Namespaces the code imports that hold none of its types here (the game's own and its plug-ins');
// declaring them lets those imports stand.
namespace AssetPackage { }
namespace BELNEZA.Framework.Util { }
namespace BELNEZA.Keystone.Components.UI { }
namespace BELNEZA.UI.Button { }
namespace BELNEZA.Utils { }
namespace NaughtyAttributes { }
