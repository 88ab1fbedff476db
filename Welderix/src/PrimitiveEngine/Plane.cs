/*
 * Builds a flat grid, Width by Length, at y = 0 and centred on the object's origin, as a mesh this
 * component creates and assigns to its MeshFilter. Update calls Generate when a size or segment
 * count has changed and all four values are positive, then stores them in the cur fields.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine {
	[ExecuteInEditMode]
	public sealed class Plane : MonoBehaviour {
		public float Width = 1.0f;
		public float Length = 1.0f;
		public int WidthSegments = 1;
		public int LengthSegments = 1;
		
		/// <summary>
		/// These match the defaults, so no mesh is built until a value changes.
		/// </summary>
		private float curWidth = 1.0f;
		private float curLength = 1.0f;
		private int curWidthSeg = 1;
		private int curLengthSeg = 1;
		private Mesh planeMesh;
		
		public void Generate() {
			// Builds its own mesh once, then clears and reuses it on each rebuild, unlike Cube and
			// Cylinder, which overwrite the shared mesh.
			if (planeMesh == null)
				planeMesh = new Mesh();
			planeMesh.Clear();
			GetComponent<MeshFilter>().sharedMesh = planeMesh;
			
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();
			
			// With Width 2 and 4 segments widthStep is 0.5, so x runs -1, -0.5, 0, 0.5 and 1.
			float widthStep = Width/WidthSegments;
			float lengthStep = Length/LengthSegments;
			
			List< List<int> > ringList = new List< List<int> >();
			List<int> ringVector = null;
			int index = 0;
			
		  	for (int ii = 0; ii < WidthSegments+1; ++ii) {
				ringVector = new List<int>();
		  		for (int jj = 0; jj < LengthSegments+1; ++jj) {
					Vector3 vertice = Vector3.zero;
					vertice.x = -Width/2.0f + ii * widthStep;
					vertice.y =  0.0f;
					vertice.z = -Length/2.0f + jj * lengthStep;
					
					ringVector.Add(index++);
					vertices.Add(vertice);
					
					Vector2 uv = new Vector2((float)ii/WidthSegments, (float)jj/LengthSegments);
					uvs.Add(uv);
				}
				ringList.Add(ringVector);
			}
			

			for (int ii = 0; ii < ringList.Count-1; ++ii) {
				List<int> front = ringList[ii];
				List<int> back = ringList[ii+1];
					
				// Same row layout and c, a, b winding as the cube's top face, so the grid faces
				// +Y.
				for (int jj = 0; jj < front.Count-1; ++jj) {					
					int a = front[jj];
					int b = front[jj+1];
					int c = back[jj+1];
					int d = back[jj];
				
					triangles.Add(c);
					triangles.Add(a);
					triangles.Add(b);
					
					triangles.Add(a);
					triangles.Add(c);
					triangles.Add(d);
				}
			}
			
			// The mesh was emptied at the start of Generate, so vertices can be set before
			// triangles here.
			planeMesh.vertices = vertices.ToArray();
			planeMesh.uv = uvs.ToArray();
			planeMesh.triangles = triangles.ToArray();
			planeMesh.RecalculateNormals();
		}
		
		// Update is called once per frame
		void Update () {
			if ((curWidth != Width || curLength != Length || curWidthSeg != WidthSegments || curLengthSeg != LengthSegments)
				&& (WidthSegments > 0 && LengthSegments > 0 && Width > 0.0f && Length > 0.0f)) {
				Generate();
				curWidth = Width;
				curLength = Length;
				curWidthSeg = WidthSegments;
				curLengthSeg = LengthSegments;
			}
		}
	}
}
