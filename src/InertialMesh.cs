/*
 * Makes a mesh lag behind its transform, with a separate weight for each vertex. Start copies the
 * mesh, stores its local vertices and computes influences. Each FixedUpdate converts the vertices
 * to world space, eases the stored world positions toward them, then converts back to local space
 * and writes the mesh. Influences come from the red vertex color or, without colors, from height,
 * so lower vertices lag more. A jump of over 2 units resets the lag, and a changed softness
 * recomputes the influences.
 */
using UnityEngine;

public class InertialMesh : MonoBehaviour
{
	private Vector3[] interpolatedVertices;

	private Vector3[] worldVertices;

	private Vector3[] originalVertices;

	private Vector3[] newVertices;

	private float[] influences;

	public bool useVertexColors;

	public float inertia = 0.6f;

	public float softness = 1f;

	private float oldSoftness;

	/// <summary>
	/// Vertices whose influence is below this follow the transform rigidly, and every per-vertex
	/// pass skips them.
	/// </summary>
	private float EPSILON = 0.05f;

	private Color[] newColors;

	private Mesh myMesh;

	private bool meshIsSkinned;

	private Vector3 oldPosition;

	private void ComputeWorldVertices()
	{
		for (int i = 0; i < this.originalVertices.Length; i++)
		{
			if (this.influences[i] < this.EPSILON)
			{
				continue;
			}
			this.worldVertices[i] = base.transform.TransformPoint(this.originalVertices[i]);
		}
	}

	private void InterpolateVertices()
	{
		float followSpeed = 1f;
		if (this.inertia > 0f)
		{
			// This is the fraction of the gap closed per step at full influence; for example,
			// deltaTime 0.02 and inertia 0.6 give about 0.033. An inertia of 0 or less keeps 1,
			// which means no lag.
			followSpeed = 1f / this.inertia * Time.deltaTime;
		}
		for (int i = 0; i < this.interpolatedVertices.Length; i++)
		{
			if (!this.useVertexColors)
			{
				if (this.newColors == null)
				{
					this.newColors = new Color[this.interpolatedVertices.Length];
					for (int j = 0; j < this.interpolatedVertices.Length; j++)
					{
						this.newColors[j] = Color.black;
					}
				}
				// Without vertex colors, each influence is exposed in the green channel of the
				// mesh colors written below.
				this.newColors[i].g = this.influences[i];
			}
			if (this.influences[i] < this.EPSILON)
			{
				continue;
			}
			// Influence 0 gives factor 1, so the vertex snaps to its target; influence 1 gives
			// followSpeed, the slowest follow.
			float lerpFactor = Mathf.Lerp(1f, followSpeed, this.influences[i]);
			this.interpolatedVertices[i] = Vector3.Lerp(this.interpolatedVertices[i], this.worldVertices[i], lerpFactor);
		}
		if (!this.useVertexColors)
		{
			if (!this.meshIsSkinned)
			{
				base.GetComponent<MeshFilter>().mesh.colors = this.newColors;
			}
			else
			{
				base.GetComponent<SkinnedMeshRenderer>().sharedMesh.colors = this.newColors;
			}
		}
	}

	private void SetBackVertices()
	{
		for (int i = 0; i < this.interpolatedVertices.Length; i++)
		{
			if (this.influences[i] < this.EPSILON)
			{
				this.newVertices[i] = this.originalVertices[i];
			}
			else
			{
				this.newVertices[i] = base.transform.InverseTransformPoint(this.interpolatedVertices[i]);
			}
		}
		if (!this.meshIsSkinned)
		{
			base.GetComponent<MeshFilter>().mesh.vertices = this.newVertices;
		}
		else
		{
			base.GetComponent<SkinnedMeshRenderer>().sharedMesh.vertices = this.newVertices;
		}
	}

	private void ResetVertices()
	{
		for (int i = 0; i < this.myMesh.vertices.Length; i++)
		{
			this.interpolatedVertices[i] = base.transform.TransformPoint(this.originalVertices[i]);
			this.worldVertices[i] = this.interpolatedVertices[i];
		}
	}

	private void ComputeInfluences()
	{
		float minY = 10000f;
		float maxY = -minY;
		float rangeY = 1f;
		if (!this.useVertexColors)
		{
			for (int i = 0; i < this.myMesh.vertices.Length; i++)
			{
				minY = Mathf.Min(minY, this.worldVertices[i].y);
				maxY = Mathf.Max(maxY, this.worldVertices[i].y);
			}
			rangeY = maxY - minY;
		}
		for (int j = 0; j < this.myMesh.vertices.Length; j++)
		{
			if (this.useVertexColors)
			{
				this.influences[j] = this.myMesh.colors[j].r;
				this.influences[j] = Mathf.Pow(this.influences[j], this.softness);
			}
			else
			{
				// The top vertex gives 0 and the bottom gives 1; with a height range of 2, a
				// mid-height vertex gives 0.5, which raised to 0.35 at softness 1 becomes about
				// 0.78.
				this.influences[j] = (maxY - this.worldVertices[j].y) / rangeY;
				this.influences[j] = Mathf.Pow(this.influences[j], 0.35f * this.softness);
			}
		}
	}

	private void Start()
	{
		this.oldSoftness = this.softness;
		MeshFilter meshFilter = base.GetComponent<MeshFilter>();
		if (meshFilter != null)
		{
			this.myMesh = meshFilter.mesh;
		}
		if (this.myMesh == null)
		{
			SkinnedMeshRenderer skinnedRenderer = base.GetComponent<SkinnedMeshRenderer>();
			// The skinned mesh is copied and assigned back so that vertex writes change only this
			// renderer's own mesh.
			this.myMesh = Object.Instantiate<Mesh>(skinnedRenderer.sharedMesh);
			skinnedRenderer.sharedMesh = this.myMesh;
			this.meshIsSkinned = true;
		}
		int length = this.myMesh.vertices.Length;
		this.worldVertices = new Vector3[length];
		this.originalVertices = new Vector3[length];
		this.newVertices = new Vector3[length];
		this.interpolatedVertices = new Vector3[length];
		this.influences = new float[length];
		for (int i = 0; i < length; i++)
		{
			this.originalVertices[i] = this.myMesh.vertices[i];
		}
		// ResetVertices must run before ComputeInfluences, which reads worldVertices to find the
		// height range.
		this.ResetVertices();
		this.ComputeInfluences();
		this.oldPosition = base.transform.position;
	}

	private void FixedUpdate()
	{
		// Moving over 2 units in one fixed step snaps every vertex onto its target instead of
		// stretching it toward the new spot.
		if (Vector3.Distance(base.transform.position, this.oldPosition) > 2f)
		{
			this.ResetVertices();
		}
		this.oldPosition = base.transform.position;
		if (this.oldSoftness != this.softness)
		{
			if (this.softness < 0.05f)
			{
				this.softness = 0.05f;
			}
			this.oldSoftness = this.softness;
			this.ComputeInfluences();
		}
		this.ComputeWorldVertices();
		this.InterpolateVertices();
		this.SetBackVertices();
	}
}
