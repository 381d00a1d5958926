/*
 * Gives the mesh a faceted look at Start: each triangle gets its own three vertices with copied
 * UVs, and all three share one face normal tilted by a random vector of length up to perturb. The
 * index buffer becomes 0, 1, 2, … so triangle t uses vertices 3t to 3t+2, and only submesh 0 is
 * handled.
 */
using UnityEngine;

public class SplitTriangles : MonoBehaviour
{
    public float perturb;

    // Use this for initialization
    void Start()
    {
        // MeshFilter.mesh returns this object's own mesh instance, so the rewrite leaves the
        // shared asset unchanged.
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        int[] indices = mesh.GetIndices(0);
        int[] newIndices = new int[indices.Length];
        for (int i = 0; i < newIndices.Length; ++i)
        {
            newIndices[i] = i;
        }
        int numTris = indices.Length / 3;
        int verts = numTris * 3;

        Vector3[] vertices = mesh.vertices;
        Vector2[] uvs = mesh.uv;

        Vector3[] newVerts = new Vector3[verts];
        Vector3[] newNormals = new Vector3[verts];
        Vector2[] newUVs = new Vector2[verts];

        // duplicate all vertices
        for (int tri = 0; tri < numTris; ++tri)
        {
            Vector3 sideAB = vertices[indices[tri * 3]];
            Vector3 sideBC = vertices[indices[tri * 3 + 1]];
            Vector3 sideCA = vertices[indices[tri * 3 + 2]];

            // Only the edge directions matter for the cross product, so both edges are normalized;
            // for vertices A, B and C this gives (B−A) × (C−B).
            sideAB = sideBC - sideAB;
            sideAB.Normalize();
            sideCA -= sideBC;
            sideCA.Normalize();

            // calculate face normal, perturb
            Vector3 normal = Vector3.Cross(sideAB, sideCA) + Random.insideUnitSphere * perturb;
            normal.Normalize();

            // assign new vertices
            for (int i = 0; i < 3; ++i)
            {
                int idx = indices[tri * 3 + i];
                newVerts[tri * 3 + i] = vertices[idx];

                if (uvs != null && uvs.Length > 0)
                {
                    newUVs[tri * 3 + i] = uvs[idx];
                }

                newNormals[tri * 3 + i] = normal;
            }
        }

        // assign back to mesh
        mesh.vertices = newVerts;
        mesh.normals = newNormals;

        if (uvs != null)
        {
            mesh.uv = newUVs;
        }

        mesh.SetIndices(newIndices, MeshTopology.Triangles, 0);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
