using UnityEngine;

[ExecuteInEditMode]
public class CopyTransform : MonoBehaviour
{
    public Transform source;

    // Use this for initialization
    void Start ()
    {
	
    }
	
    // Update is called once per frame
    void Update ()
    {
        // ExecuteInEditMode makes this follow the source in the editor too, not only in play mode.
        if (source != null)
        {
            transform.position = source.position;
            transform.rotation = source.rotation;
        }
    }
}
