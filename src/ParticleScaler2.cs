/*
 * Hands the renderer's material the object's world position and scale and the current camera's
 * view matrix and its inverse on every render. This also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ParticleScaler2 : MonoBehaviour {

	public void OnWillRenderObject()
	{
		ParticleSystemRenderer psr = GetComponent<ParticleSystemRenderer>();
		if (psr != null)
		{
			psr.material.SetVector("_Center",this.transform.position);
			psr.material.SetVector("_Scaling",this.transform.lossyScale);
			psr.material.SetMatrix("_Camera",Camera.current.worldToCameraMatrix);
			psr.material.SetMatrix("_CameraInv",Camera.current.worldToCameraMatrix.inverse);
		}
	}

}
