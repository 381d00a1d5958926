/* Included so we always reinitialize SwrveComponent's listeners after changing scenes.
 *
 * If you are not using Application.LoadLevel() calls or don't care about preserving it's listeners, you don't need it.
 */
using UnityEngine;
using Swrve;
using Swrve.Messaging;

public class SwrveGameObject : MonoBehaviour {
    private SwrveComponent swrveComponent;

    void Start () {
		// FindObjectOfType returns null when no SwrveComponent is in the scene, so the next line
		// would throw; one must be loaded before this Start runs.
		swrveComponent = (SwrveComponent)FindObjectOfType (typeof(SwrveComponent));
		// Assigning fresh listeners replaces any set earlier, so each scene start leaves exactly
		// one of each.
		swrveComponent.SDK.GlobalMessageListener = new SwrveMessageListener();
		swrveComponent.SDK.PushNotificationListener = new SwrvePushNotificationListener();
    }
}
