/*
 * Registers with FXUIManager on Awake and unregisters on destroy. When the manager broadcasts an
 * event for its ID, the base handler plays the BUTTON_DOWN particle on the FXUIController on the
 * same object, whatever the event type.
 */
using UnityEngine;

namespace UI
{
    public class FXUIListener : MonoBehaviour
    {
        public string ID;

        protected FXUIController _fxController;

        void Awake()
        {
            FXUIManager.Instance.RegisterListener(this);

            _fxController = GetComponent<FXUIController>();

            if (_fxController == null)
            {
                Debug.LogError("FXUIController needs to be on the same object as the FXUIListener.");
            }
        }

        public virtual void OnFXEvent(FXEventType type)
        {
            _fxController.PlayParticle((int)FXTriggerType.BUTTON_DOWN);
        }

        void OnDestroy()
        {
            FXUIManager.Instance.UnregisterListener(this);   
        }
    }
}
