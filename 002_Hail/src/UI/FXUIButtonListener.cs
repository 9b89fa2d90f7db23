/*
 * After the base handling, plays the controller's first particle effect when a button-up event
 * arrives.
 */
using UnityEngine;

namespace UI
{
    public class FXUIButtonListener : FXUIListener {
	    public FXUIButtonListener() { }

        public override void OnFXEvent(FXEventType type)
        {
            base.OnFXEvent(type);
            if (type == FXEventType.BUTTON_UP)
            {
                // Play the first particle
                _fxController.PlayParticle(0);
            }

        }
    }
}
