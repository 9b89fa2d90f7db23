// Namespaces that files of the simulation import (using Keystone; using FixedPoint; in the
// command files, BELNEZA.Services.Analytics in AIBot) but take nothing from; declared so those
// lines resolve.
namespace Keystone { }
namespace FixedPoint { }
namespace BELNEZA.Services.Analytics { }
