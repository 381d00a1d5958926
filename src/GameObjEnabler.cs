/*
 * Exec activates each non-null GameObject in objectsToEnable and skips empty slots.
 */
using UnityEngine;

public class GameObjEnabler : MonoBehaviour {
	public GameObject[] objectsToEnable;
	
	public void Exec() {
		foreach(GameObject obj in objectsToEnable) {
			if(obj!=null) {
				obj.SetActive(true);
				obj.gameObject.SetActive(true);
			}
		}
	}

}
