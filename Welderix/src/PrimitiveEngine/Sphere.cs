/*
 * Builds a UV sphere of radius 1 around the origin into a mesh this component creates and assigns
 * to its MeshFilter. Update calls Generate when either segment count has changed, provided
 * LatitudeSegments exceeds 1 and LongitudeSegments exceeds 2. Generate appends the north pole, one
 * ring per inner latitude, then the south pole. It fans each pole to its nearest ring and joins
 * neighbouring rings with quads.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine {
	[ExecuteInEditMode]
	public sealed class Sphere : MonoBehaviour {
		public int LatitudeSegments = 6;
		public int LongitudeSegments = 12;
		
		/// <summary>
		/// These match the defaults, so the defaults alone never trigger a build.
		/// </summary>
		private int curLat = 6;
		private int curLong = 12;
		private Mesh sphereMesh;
		
		public void Generate() {
			// The latitude angle runs from 0 at the north pole to π at the south, so ring k sits
			// at y = cos(k × latitudeStep).
			float latitudeStep = Mathf.PI/LatitudeSegments;
			float longitudeStep = 2.0f * Mathf.PI / LongitudeSegments;
			
			// A mesh is created on the first rebuild, then cleared and reused on the later ones.
			if (sphereMesh == null)
				sphereMesh = new Mesh();
			sphereMesh.Clear();
			GetComponent<MeshFilter>().sharedMesh = sphereMesh;
			
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();
			
			List< List<int> > latitudeList = new List< List<int> >();
			List<int> longitudeList = null;
			
			int index = 0;
			
			vertices.Add(new Vector3(  0.0f,  1.0f, 0.0f));
			uvs.Add(new Vector2(0.0f,0.0f));
			++index;
			
			longitudeList = new List<int>();
			// top ring
		  	for (int ii = 0; ii < LongitudeSegments+1; ++ii) {
				Vector3 vertice = Vector3.zero;
				vertice.x =     Mathf.Sin(latitudeStep) * Mathf.Cos(ii * longitudeStep);
				vertice.y =  Mathf.Cos(latitudeStep);
				vertice.z =     Mathf.Sin(latitudeStep) * Mathf.Sin(ii * longitudeStep);
				
				longitudeList.Add(index++);
				vertices.Add(vertice);
				
				// U comes from a sine of a quarter of the longitude angle, not from a linear
				// fraction. The last column repeats the first at U = 1, closing the ring on a seam.
				Vector2 uv = new Vector2(Mathf.Sin(ii * longitudeStep/4), (1 - vertice.y)/2);
				uvs.Add(uv);
			}
			
			// The first ring goes into latitudeList so that the quad loop below joins it to the
			// rings built from ring 2 on.
			latitudeList.Add(longitudeList);
			
			foreach(List<int> front in new List<List<int>>() { longitudeList }) {
				// Stops at Count-1 because the ring's last vertex repeats the first, so the fan
				// needs no wrap.
				for (int ii = 0; ii < front.Count-1; ++ii) {
					int i = (ii+1)%front.Count;
					
					int a = 0;
					int b = front[ii];
					int c = front[i];
					
					triangles.Add(a);
					triangles.Add(c);
					triangles.Add(b);
				}
			}
			
			// Rings 1 to LatitudeSegments-1 give LatitudeSegments-1 rings in total. With
			// LatitudeSegments 2 this loop adds none, leaving one equator ring that both pole fans
			// share.
			for (int ii = 2; ii < LatitudeSegments; ++ii) {
				longitudeList = new List<int>();
				// latitude rings
			  	for (int jj = 0; jj < LongitudeSegments+1; ++jj) {
					Vector3 vertice = Vector3.zero;
					vertice.x =     Mathf.Sin(ii*latitudeStep) * Mathf.Cos(jj * longitudeStep);
					vertice.y =  Mathf.Cos(ii*latitudeStep);
					vertice.z =     Mathf.Sin(ii*latitudeStep) * Mathf.Sin(jj * longitudeStep);
					
					longitudeList.Add(index++);
					vertices.Add(vertice);	
					
					// With 12 longitude segments, jj = 6 gives U = sin(π/4) ≈ 0.71 rather than
					// 0.5; V runs from 0 at the north pole to 1 at the south.
					Vector2 uv = new Vector2(Mathf.Sin(jj * longitudeStep/4), (1 - vertice.y)/2);
					uvs.Add(uv);
				}
				latitudeList.Add(longitudeList);
			}
			for (int ii = 0; ii < latitudeList.Count-1; ++ii) {
				List<int> front = latitudeList[ii];
				List<int> back = latitudeList[ii+1];
					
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
			
			vertices.Add(new Vector3(  0.0f, -1.0f, 0.0f));
			uvs.Add(new Vector2(1.0f, 1.0f));
			// The south pole is the last vertex, so index-1 names it in the fan below.
			++index;
			
			foreach(List<int> front in new List<List<int>>() { latitudeList[latitudeList.Count-1] }) {
				for (int ii = 0; ii < front.Count-1; ++ii) {
					int i = ((ii+1)%front.Count);
					
					int a = index-1;
					int b = front[ii];
					int c = front[i];
					
					triangles.Add(a);
					triangles.Add(b);
					triangles.Add(c);
				}
			}
			// With the defaults 6 and 12 this sets 2 + 5 × 13 = 67 vertices and 12 + 4 × 24 + 12 =
			// 120 triangles.
			sphereMesh.vertices = vertices.ToArray();
			sphereMesh.uv = uvs.ToArray();
			sphereMesh.triangles = triangles.ToArray();
			sphereMesh.RecalculateNormals();
		}
		
		// Update is called once per frame
		void Update () {
			if ((curLat != LatitudeSegments || curLong != LongitudeSegments)
				&& LatitudeSegments > 1 && LongitudeSegments > 2) {
				Generate();
				curLat = LatitudeSegments;
				curLong = LongitudeSegments;
			}
		}
	}
}
