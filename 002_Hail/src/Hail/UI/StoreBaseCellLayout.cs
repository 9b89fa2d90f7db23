/*
 * A layout prefab root that passes one DecoratorConfig to each of its serialized decorators;
 * StoreBaseCellController calls SetDecorators on it after loading or reusing the layout.
 */
namespace Hail.UI
{
    using System.Collections.Generic;
    using BELNEZA.Keystone.UI;

    public class StoreBaseCellLayout : UIMonoBehaviour, IDecoratable
    {
        [UnityEngine.SerializeField] private List<StoreDecorator> _Decorators;

        public void SetDecorators(DecoratorConfig config)
        {
            for (int i = 0; i < Decorators.Count; i++)
            {
                Decorators[i].ConfigView(config);
            }
        }

        public List<StoreDecorator> Decorators
        {
            get { return _Decorators; }
        }
        
	}
}
