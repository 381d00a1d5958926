/*
 * Exec deactivates each non-null GameObject in objectsToDisable and skips empty slots.
 */
using UnityEngine;

public class GameObjDisabler : MonoBehaviour {
	public GameObject[] objectsToDisable;
	
	public void Exec() {
		foreach(GameObject obj in objectsToDisable) {
			if(obj!=null) {
				obj.SetActive(false);
				obj.gameObject.SetActive(false);
			}
		}
	}

}
