using UnityEngine;

/// <summary>
/// Registered by Setup on the boot object. The back key itself is turned into BACK_BUTTON_PRESSED
/// by MainUIController, and nothing in the code calls this component.
/// </summary>
public partial class BackButtonEventManager : MonoBehaviour
{
}
