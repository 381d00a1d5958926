/*
 * Spawns the explosion prefab offset by +2 in y and −2 in z, and destroys the copy after 2
 * seconds.
 */
using UnityEngine;

public class SpawnExplosion : MonoBehaviour {

    public GameObject explosion;

    public void InstantiateExplosion() {

        var explosionPos = new Vector3(transform.position.x, transform.position.y + 2, transform.position.z - 2);
        var go = Instantiate(explosion, explosionPos, Quaternion.identity) as GameObject;
        Destroy(go, 2f);
        
    }
	
}
