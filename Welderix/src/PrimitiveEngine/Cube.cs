/*
 * Builds a subdivided cube mesh spanning -1 to 1 on each axis and writes it into the mesh already
 * assigned to the MeshFilter. Update also runs in the editor. It compares the three public segment
 * counts with the cur copies and calls Generate only when one has changed and all are positive,
 * then records the new counts. Generate lays out the six faces one after another. Each face is its
 * own vertex grid with its own quads, so faces share no vertices and RecalculateNormals keeps
 * every edge sharp.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine {
	[ExecuteInEditMode]
	public sealed class Cube : MonoBehaviour {
		/// <summary>
		/// Segment counts per axis; each face is divided by the counts of the two axes it spans.
		/// </summary>
		public int WidthSegments = 1;
		public int HeightSegments = 1;
		public int DepthSegments = 1;
		
		/// <summary>
		/// Counts used by the last rebuild. They start equal to the public defaults, so with every
		/// count left at 1 Update does not call Generate.
		/// </summary>
		private int curWidth = 1;
		private int curHeight = 1;
		private int curDepth = 1;
		
		public void Generate() {
			// Edits the mesh asset on the MeshFilter in place, so every object sharing that mesh
			// sees the result; a MeshFilter with an assigned mesh is needed.
			Mesh cubeMesh = GetComponent<MeshFilter>().sharedMesh;
			
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();
			
			// The cube spans 2 units per axis, so with 4 width segments widthStep is 0.5 and x
			// takes -1, -0.5, 0, 0.5 and 1.
			float widthStep = 2.0f/WidthSegments;
			float heightStep = 2.0f/HeightSegments;
			float depthStep = 2.0f/DepthSegments;
			
			// Holds one list of vertex indices for each grid row of the face being built. index
			// keeps counting across all six faces, so these are absolute positions in vertices.
			List< List<int> > ringList = new List< List<int> >();
			List<int> ringVector = null;
			int index = 0;
			
			// XZ top
		  	for (int xx = 0; xx < WidthSegments+1; ++xx) {
				ringVector = new List<int>();
				for (int zz = 0; zz < DepthSegments+1; ++zz) {
					Vector3 vertice = Vector3.zero;
					vertice.x = -1.0f + xx * widthStep;
					vertice.y = 1.0f;
					vertice.z = -1.0f + zz * depthStep;
					
					ringVector.Add(index++);
					vertices.Add(vertice);
					
					Vector2 uv = new Vector2((float)xx/(float)WidthSegments, (float)zz/(float)DepthSegments);
					uvs.Add(uv);
				}
				ringList.Add(ringVector);
			}
			
			
			// Each pair of neighbouring rows forms a strip of quads, with a and b on the first row
			// and d and c on the next, giving two triangles per quad. With one segment per axis
			// every face has one quad, so the cube has 24 vertices and 36 triangle indices.
			for (int xx = 0; xx < ringList.Count-1; ++xx) {
				List<int> front = ringList[xx];
				List<int> back = ringList[xx+1];
					
				// The winding c, a, b makes this face point up: for one segment a = (-1,1,-1), b =
				// (-1,1,1) and c = (1,1,1), and cross(a-c, b-c) = (0,4,0).
				for (int zz = 0; zz < front.Count-1; ++zz) {					
					int a = front[zz];
					int b = front[zz+1];
					int c = back[zz+1];
					int d = back[zz];
					
					// 2 triangles per quad, 3 indices per triangle
					triangles.Add(c);
					triangles.Add(a);
					triangles.Add(b);
					
					triangles.Add(a);
					triangles.Add(c);
					triangles.Add(d);
				}
			}
			
			// Emptied between faces so the quad loop pairs only rows of the current face; the
			// indices already added to triangles stay.
			ringList.Clear();
			
			// YZ right
			for (int xx = 0; xx < HeightSegments+1; ++xx) {
				ringVector = new List<int>();
		  		for (int zz = 0; zz < DepthSegments+1; ++zz) {
					Vector3 vertice = Vector3.zero;
					vertice.x = 1.0f;
					vertice.y = -1.0f + xx * heightStep;
					vertice.z = -1.0f + zz * depthStep;
					
					ringVector.Add(index++);
					vertices.Add(vertice);	
					
					// Each face divides by the counts of the two axes it spans, so its UVs run from
					// 0 to 1 both ways.
					Vector2 uv = new Vector2((float)xx/(float)HeightSegments, (float)zz/(float)DepthSegments);
					uvs.Add(uv);	
				}
				ringList.Add(ringVector);
			}
			for (int xx = 0; xx < ringList.Count-1; ++xx) {
				List<int> front = ringList[xx];
				List<int> back = ringList[xx+1];
					
				for (int zz = 0; zz < front.Count-1; ++zz) {					
					int a = front[zz];
					int b = front[zz+1];
					int c = back[zz+1];
					int d = back[zz];		
					
					// This face, the XY back face and the bottom use the reversed order c, b, a
					// then a, d, c, mirroring the winding of their opposite faces. For one segment
					// here a = (1,-1,-1), b = (1,-1,1) and c = (1,1,1) give a +X normal.
					triangles.Add(c);
					triangles.Add(b);
					triangles.Add(a);
					
					triangles.Add(a);
					triangles.Add(d);
					triangles.Add(c);
				}
			}
			
			ringList.Clear();
			
			// XY front
			for (int xx = 0; xx < HeightSegments+1; ++xx) {
				ringVector = new List<int>();
		  		for (int zz = 0; zz < WidthSegments+1; ++zz) {
					Vector3 vertice = Vector3.zero;
					vertice.x = -1.0f + zz * widthStep;
					vertice.y = -1.0f + xx * heightStep;
					vertice.z = 1.0f;
					
					ringVector.Add(index++);
					vertices.Add(vertice);		
					
					Vector2 uv = new Vector2((float)xx/(float)HeightSegments, (float)zz/(float)WidthSegments);
					uvs.Add(uv);	
				}
				ringList.Add(ringVector);
			}
			for (int xx = 0; xx < ringList.Count-1; ++xx) {
				List<int> front = ringList[xx];
				List<int> back = ringList[xx+1];
					
				for (int zz = 0; zz < front.Count-1; ++zz) {					
					int a = front[zz];
					int b = front[zz+1];
					int c = back[zz+1];
					int d = back[zz];		
					
					triangles.Add(c);
					triangles.Add(a);
					triangles.Add(b);
					
					triangles.Add(a);
					triangles.Add(c);
					triangles.Add(d);
				}
			}
			
			ringList.Clear();
			
			// YZ back
			for (int xx = 0; xx < HeightSegments+1; ++xx) {
				ringVector = new List<int>();
		  		for (int zz = 0; zz < DepthSegments+1; ++zz) {
					Vector3 vertice = Vector3.zero;
					// Same grid as the right face but at x = -1; the c, a, b order below turns its
					// normal to -X.
					vertice.x = -1.0f;
					vertice.y = -1.0f + xx * heightStep;
					vertice.z = -1.0f + zz * depthStep;
					
					ringVector.Add(index++);
					vertices.Add(vertice);		
					
					Vector2 uv = new Vector2((float)xx/(float)HeightSegments, (float)zz/(float)DepthSegments);
					uvs.Add(uv);	
				}
				ringList.Add(ringVector);
			}
			for (int xx = 0; xx < ringList.Count-1; ++xx) {
				List<int> front = ringList[xx];
				List<int> back = ringList[xx+1];
					
				for (int zz = 0; zz < front.Count-1; ++zz) {					
					int a = front[zz];
					int b = front[zz+1];
					int c = back[zz+1];
					int d = back[zz];		
					
					triangles.Add(c);
					triangles.Add(a);
					triangles.Add(b);
					
					triangles.Add(a);
					triangles.Add(c);
					triangles.Add(d);
				}
			}
			
			ringList.Clear();
			
			// XY back
			for (int xx = 0; xx < HeightSegments+1; ++xx) {
				ringVector = new List<int>();
		  		for (int zz = 0; zz < WidthSegments+1; ++zz) {
					Vector3 vertice = Vector3.zero;
					vertice.x = -1.0f + zz * widthStep;
					vertice.y = -1.0f + xx * heightStep;
					vertice.z = -1.0f;
					
					ringVector.Add(index++);
					vertices.Add(vertice);		
					
					Vector2 uv = new Vector2((float)xx/(float)HeightSegments, (float)zz/(float)WidthSegments);
					uvs.Add(uv);	
				}
				ringList.Add(ringVector);
			}
			for (int xx = 0; xx < ringList.Count-1; ++xx) {
				List<int> front = ringList[xx];
				List<int> back = ringList[xx+1];
					
				for (int zz = 0; zz < front.Count-1; ++zz) {					
					int a = front[zz];
					int b = front[zz+1];
					int c = back[zz+1];
					int d = back[zz];		
					
					triangles.Add(c);
					triangles.Add(b);
					triangles.Add(a);
					triangles.Add(a);
					triangles.Add(d);
					triangles.Add(c);
				}
			}
			
			ringList.Clear();
				
			// XZ bottom
			for (int xx = 0; xx < WidthSegments+1; ++xx) {
				ringVector = new List<int>();
		  		for (int zz = 0; zz < DepthSegments+1; ++zz) {
					Vector3 vertice = Vector3.zero;
					vertice.x = -1.0f + xx * widthStep;
					vertice.y = -1.0f;
					vertice.z = -1.0f + zz * depthStep;
					
					ringVector.Add(index++);
					vertices.Add(vertice);		
					
					Vector2 uv = new Vector2((float)xx/(float)WidthSegments, (float)zz/(float)DepthSegments);
					uvs.Add(uv);	
				}
				ringList.Add(ringVector);
			}
			for (int xx = 0; xx < ringList.Count-1; ++xx) {
				List<int> front = ringList[xx];
				List<int> back = ringList[xx+1];
					
				for (int zz = 0; zz < front.Count-1; ++zz) {					
					int a = front[zz];
					int b = front[zz+1];
					int c = back[zz+1];
					int d = back[zz];		
					
					triangles.Add(c);
					triangles.Add(b);
					triangles.Add(a);
					
					triangles.Add(a);
					triangles.Add(d);
					triangles.Add(c);
				}
			}
			
			// Cleared first, or a smaller vertex array is refused while the old triangles still point past it.
			cubeMesh.Clear();
			// Vertices and uvs were appended in step, so each UV lines up with the vertex of the
			// same index.
			cubeMesh.vertices = vertices.ToArray();
			cubeMesh.uv = uvs.ToArray();
			cubeMesh.triangles = triangles.ToArray();
			// Normals come from the triangles, and since faces share no vertices each face keeps
			// its own flat normal.
			cubeMesh.RecalculateNormals();
		}
		
		// Update is called once per frame
		void Update () {
			// Rebuilds only on a change and only with every count positive, since a zero count
			// would divide by zero in the steps and UVs; such values are skipped until they are
			// changed again.
			if ((curWidth != WidthSegments || curHeight != HeightSegments || curDepth != DepthSegments)
				&& (WidthSegments > 0 && HeightSegments > 0 && DepthSegments > 0)) {
				Generate();
				// Recorded after Generate, so a rebuild that throws is tried again on the next
				// Update.
				curWidth = WidthSegments;
				curHeight = HeightSegments;
				curDepth = DepthSegments;
			}
		}
	}
}
