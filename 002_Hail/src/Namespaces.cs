// Namespaces the code imports that hold none of its types here (the game's own and its plug-ins');
// declaring them lets those imports stand.
namespace AssetPackage { }
namespace BELNEZA.Framework.Util { }
namespace BELNEZA.Keystone.Components.UI { }
namespace BELNEZA.Services.Analytics { }
namespace BELNEZA.UI.Button { }
namespace BELNEZA.Utils { }
namespace FixedPoint { }
namespace Keystone { }
namespace NaughtyAttributes { }
