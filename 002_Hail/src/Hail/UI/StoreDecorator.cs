/*
 * Base for store cell parts. Subclasses must fill themselves from a product view, and drop-based
 * configuring does nothing unless overridden.
 */
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    public abstract class StoreDecorator : UIMonoBehaviour
    {
        public abstract void ConfigView(DecoratorConfig decoratorConfig);

        public virtual void ConfigView(DecoratorConfig decoratorConfig, ProductDrop drop)
        {
        }
    }
}
