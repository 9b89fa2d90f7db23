/*
 * Bundles the product view and its availability, which are passed to every store decorator.
 */
using BELNEZA.Client.Model;

namespace Hail.UI
{
    public class DecoratorConfig
    {
        public StoreProductView ProductView;

        public StoreProductAvailability Available;
    }
}
