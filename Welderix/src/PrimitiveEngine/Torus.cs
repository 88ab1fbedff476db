using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine {
	/// <summary>
	/// Runs in the editor so the mesh is rebuilt when the radii or counts change.
	/// </summary>
	[ExecuteInEditMode]
	public sealed class Torus : MonoBehaviour {
		public float TubeRadius = 0.1f;
		public float Radius = 0.9f;
		public int NumSegments = 30;
		public int NumRings = 12;
		
		// Starts at 0, which no accepted count equals, so the first Update builds the torus
		// even with the default values.
		private int curSegCount = 0;
		private int curRingCount = 12;
		private float curTubeRadius = 0.1f;
		private float curRadius = 0.9f;
		
		public void Generate() {
			int segments = NumSegments;
			float segmentStep = 2.0f * Mathf.PI / segments;
			int rings = NumRings;
			float ringStep = 2.0f * Mathf.PI / rings;
			
			
			// Edits the shared mesh in place; a MeshFilter with a mesh must already exist.
			Mesh torusMesh = GetComponent<MeshFilter>().sharedMesh;
			
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();
			
			List< List<int> > segmentList = new List< List<int> >();
			List<int> ringList = null;
			
			int index = 0;
			
		  	for (int ii = 0; ii < segments+1; ++ii) {
				ringList = new List<int>();
		  		for (int jj = 0; jj < rings+1; ++jj) {
					Vector3 vertice = Vector3.zero;
					// Radius is the distance from the centre to the middle of the tube, and the
					// ring angle moves around the tube cross-section.
					vertice.x = (Radius + TubeRadius * Mathf.Cos(jj * ringStep)) * Mathf.Cos(ii * segmentStep);
					vertice.y = TubeRadius * Mathf.Sin(jj * ringStep);
					vertice.z = (Radius + TubeRadius * Mathf.Cos(jj * ringStep)) * Mathf.Sin(ii * segmentStep);
					
					ringList.Add(index++);
					vertices.Add(vertice);
					
					Vector2 uv = new Vector2((float)ii/segments, (float)jj/rings);
					uvs.Add(uv);
				}
				segmentList.Add(ringList);
			}
			
			// The last segment and ring repeat the first ones at U or V = 1, so the surface closes on
			// seam vertices: (segments+1) × (rings+1) in total, for example 31 × 13 = 403.
			for (int ii = 0; ii < segmentList.Count-1; ++ii) {
				int i = (ii+1)%segmentList.Count;
				
				List<int> front = segmentList[ii];
				List<int> back = segmentList[i];
					
				for (int jj = 0; jj < front.Count-1; ++jj) {
					int j = (jj+1)%front.Count;
					
					int a = front[jj];
					int b = front[j];
					int c = back[j];
					int d = back[jj];
				
					triangles.Add(c);
					triangles.Add(a);
					triangles.Add(b);
					
					triangles.Add(a);
					triangles.Add(c);
					triangles.Add(d);
				}
			}

			// Cleared first, or a smaller vertex array is refused while the old triangles still point past it.
			torusMesh.Clear();
			torusMesh.vertices = vertices.ToArray();
			torusMesh.uv = uvs.ToArray();
			torusMesh.triangles = triangles.ToArray();
			torusMesh.RecalculateNormals();
		}
		
		// Update is called once per frame
		void Update () {
			// A rebuild needs at least 3 segments and 3 rings and Radius > 2 × TubeRadius, for
			// example 0.9 > 0.2 with the defaults.
			if ((curSegCount != NumSegments || curRingCount != NumRings || curRadius != Radius || curTubeRadius != TubeRadius) 
				&& (NumSegments > 2 && NumRings > 2 && Radius > 0f && TubeRadius > 0f)
					&& Radius > 2f * TubeRadius) {
				Generate();
				curSegCount = NumSegments;
				curRingCount = NumRings;
				curRadius = Radius;
				curTubeRadius = TubeRadius;
			}
		}
	}
}
