/*
 * Builds a capped cylinder of radius 1 from y = 1 to y = -1 into the mesh assigned to the
 * MeshFilter. Update rebuilds it when HeightSegments or RingSegments has changed and both pass the
 * guard. Generate appends, in order, a top centre, a top cap ring, the side rings, a bottom cap
 * ring and the bottom centre. Caps and side use separate vertices, so the cap edge stays sharp.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine {
	[ExecuteInEditMode]
	public sealed class Cylinder : MonoBehaviour {
		public int HeightSegments = 1;
		public int RingSegments = 12;
		
		/// <summary>
		/// These match the public defaults, so the defaults alone never trigger a build.
		/// </summary>
		private int curHeight = 1;
		private int curRing = 12;
		
		public void Generate() {
			float heightStep = 2.0f/HeightSegments;
			float ringStep = 2.0f * Mathf.PI / RingSegments;
			
			Mesh cylinderMesh = GetComponent<MeshFilter>().sharedMesh;
			
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();
			
			List< List<int> > heightList = new List< List<int> >();
			List<int> ringList = null;
			
			int index = 0;
			
			vertices.Add(new Vector3(  0.0f, 1.0f,  0.0f) );
			uvs.Add(new Vector2(0.5f,0.5f));
			// The top centre stays at vertex 0, which the top fan below uses as its hub.
			++index;
			
			ringList = new List<int>();
			// top ring
		  	for (int ii = 0; ii < RingSegments; ++ii) {
				Vector3 vertice = Vector3.zero;
				vertice.x =     Mathf.Cos(ii * ringStep);
				vertice.y =  1.0f;
				vertice.z =     Mathf.Sin(ii * ringStep);
				
				ringList.Add(index++);
				vertices.Add(vertice);
				
				Vector2 uv = new Vector2((vertice.x + 1)/2f, (vertice.z + 1)/2f);
				uvs.Add(uv);
			}
			
			// Fans from the centre to each pair of ring vertices; the modulo joins the last ring
			// vertex back to the first, so the cap needs no seam copy. With 12 ring segments the
			// cap has 13 vertices and 12 triangles.
			foreach(List<int> front in new List<List<int>>() { ringList }) {
				for (int ii = 0; ii < front.Count; ++ii) {
					int i = (ii+1)%front.Count;
					
					int a = 0;
					int b = front[ii];
					int c = front[i];
					
					triangles.Add(a);
					triangles.Add(c);
					triangles.Add(b);
				}
			}
			
			// Side rings go from y = 1 down to y = -1; with HeightSegments 2, heightStep is 1 and
			// the rings sit at 1, 0 and -1.
			for (int ii = 0; ii < HeightSegments+1; ++ii) {
				ringList = new List<int>();
				// height ring
			  	for (int jj = 0; jj < RingSegments+1; ++jj) {
					Vector3 vertice = Vector3.zero;
					vertice.x =     Mathf.Cos(jj * ringStep);
					vertice.y =  1.0f - ii * heightStep;
					vertice.z =     Mathf.Sin(jj * ringStep);
					
					ringList.Add(index++);
					vertices.Add(vertice);		
					
					// The last column repeats the first at U = 1, so the side closes on a seam
					// instead of wrapping back to U = 0.
					Vector2 uv = new Vector2((float)jj/RingSegments, (float)ii/HeightSegments);
					uvs.Add(uv);
				}
				heightList.Add(ringList);
			}
			for (int ii = 0; ii < heightList.Count-1; ++ii) {
				List<int> front = heightList[ii];
				List<int> back = heightList[ii+1];
					
				// jj stops at Count-2, so j is always jj+1 and the seam column closes the strip
				// without wrapping.
				for (int jj = 0; jj < front.Count-1; ++jj) {
					int j = ((jj+1)%front.Count);
					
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
			ringList = new List<int>();
			// bottom ring
		  	for (int ii = 0; ii < RingSegments; ++ii) {
				Vector3 vertice = Vector3.zero;
				vertice.x =     Mathf.Cos(ii * ringStep);
				vertice.y =  -1.0f;
				vertice.z =     Mathf.Sin(ii * ringStep);
				
				ringList.Add(index++);
				vertices.Add(vertice);	
				
				Vector2 uv = new Vector2((vertice.x + 1)/2f, (vertice.z + 1)/2f);
				uvs.Add(uv);	
			}
			
			
			vertices.Add(new Vector3(  0.0f, -1.0f,  0.0f) );
			uvs.Add(new Vector2(0.5f, 0.5f));
			// The bottom centre is the last vertex, so after this increment index-1 names it.
			++index;
			
			foreach(List<int> front in new List<List<int>>() { ringList }) {
				for (int ii = 0; ii < front.Count; ++ii) {
					int i = ((ii+1)%front.Count);
					
					int a = index-1;
					int b = front[ii];
					int c = front[i];
					
					// The reverse of the top fan's a, c, b order, so the bottom cap faces the
					// other way.
					triangles.Add(a);
					triangles.Add(b);
					triangles.Add(c);
				}
			}
			// Cleared first, or a smaller vertex array is refused while the old triangles still point past it.
			cylinderMesh.Clear();
			// With the defaults 12 and 1 this sets 1 + 12 + 2 × 13 + 12 + 1 = 52 vertices and 48
			// triangles.
			cylinderMesh.vertices = vertices.ToArray();
			cylinderMesh.uv = uvs.ToArray();
			cylinderMesh.triangles = triangles.ToArray();
			cylinderMesh.RecalculateNormals();
		}
		
		void Update () {
			if ((curHeight != HeightSegments || curRing != RingSegments) 
				&& HeightSegments > 0 && RingSegments > 2) {
				Generate();
				curHeight = HeightSegments;
				curRing = RingSegments;
			}
		}
	}
}
