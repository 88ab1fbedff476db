/*
 * Checks procedural mesh components that fill their GameObject's MeshFilter mesh. Make attaches
 * one primitive to an empty shared mesh and sets two segment counts. Each test then either steps a
 * frame, so the component's per-frame update decides whether to rebuild, or calls Generate
 * directly. The assertions cover vertex, UV, index and normal counts, meshes left empty and
 * unreplaced, per-face UV extents, and seams that must not wrap across the texture.
 */
using System.Linq;
using PrimitiveEngine;
using UnityEngine;
using Xunit;

public class WelderixPrimitiveTests
{
	public WelderixPrimitiveTests() { Host.Reset(); }

	// A GameObject with a MeshFilter holding an empty Mesh and the primitive, whose two main
	// counts are then set.
	static MeshFilter Make(string kind, int a, int b)
	{
		GameObject g = new GameObject(kind);
		MeshFilter filter = g.AddComponent<MeshFilter>();
		filter.sharedMesh = new Mesh();
		switch (kind)
		{
			case "Cube": Cube cube = g.AddComponent<Cube>(); cube.WidthSegments = a; cube.HeightSegments = b; break;
			case "Plane": Plane plane = g.AddComponent<Plane>(); plane.WidthSegments = a; plane.LengthSegments = b; break;
			case "Sphere": Sphere sphere = g.AddComponent<Sphere>(); sphere.LatitudeSegments = a; sphere.LongitudeSegments = b; break;
			case "Cylinder": Cylinder cylinder = g.AddComponent<Cylinder>(); cylinder.HeightSegments = a; cylinder.RingSegments = b; break;
			case "Torus": Torus torus = g.AddComponent<Torus>(); torus.NumSegments = a; torus.NumRings = b; break;
			// ThickTorus ignores a and b and only sets Radius, which the refusal theory expects to
			// leave the mesh empty.
			case "ThickTorus": Torus thick = g.AddComponent<Torus>(); thick.Radius = 0.15f; break;
		}
		return filter;
	}

	/// <summary>
	/// Cube trace: each face is a grid with two triangles per cell. The face sizes 12, 6 and 8,
	/// each appearing twice, fit grids of 3×4, 3×2 and 4×2, which gives 52 vertices and
	/// 3×2×(12+4+6) = 132 indices. Plane: 3×4 = 12 vertices and 2×3 cells make 36 indices.
	/// </summary>
	[Theory]
	[InlineData("Cube", 2, 3, 52, 132)]
	[InlineData("Plane", 2, 3, 12, 36)]
	[InlineData("Sphere", 4, 8, 29, 144)]
	[InlineData("Cylinder", 2, 8, 45, 144)]
	[InlineData("Torus", 10, 6, 77, 360)]
	public void Update_AfterAChange_BuildsTheMesh(string kind, int a, int b, int vertices, int indices)
	{
		MeshFilter filter = Make(kind, a, b);
		Assert.Empty(filter.sharedMesh.vertices);
		Host.Frame();
		Mesh mesh = filter.sharedMesh;
		// Sphere 4×8: 2 poles + 3 rings of 9 = 29 vertices, and 16 fan plus 32 strip triangles
		// make 144 indices. Cylinder 2×8: a 3×9 side plus 2 caps of 1+8 = 45 vertices. Torus 10×6:
		// 11×7 = 77 vertices and 10×6×6 = 360 indices.
		Assert.Equal(new[] { vertices, vertices, indices, vertices }, new[] { mesh.vertices.Length, mesh.uv.Length, mesh.triangles.Length, mesh.normals.Length });
	}

	[Theory]
	[InlineData("Cube", 1, 1)]
	[InlineData("Cube", 0, 2)]
	[InlineData("Plane", 0, 2)]
	[InlineData("Sphere", 1, 8)]
	[InlineData("Cylinder", 2, 2)]
	[InlineData("Torus", 2, 12)]
	[InlineData("ThickTorus", 0, 0)]
	public void Update_WithUnchangedOrRefusedCounts_LeavesTheMeshAlone(string kind, int a, int b)
	{
		MeshFilter filter = Make(kind, a, b);
		Mesh before = filter.sharedMesh;
		Host.Frame();
		Assert.Same(before, filter.sharedMesh);
		Assert.Empty(before.vertices);
	}

	[Fact]
	public void Generate_DefaultTorus_Makes31By13Vertices()
	{
		// The counts 30 and 12 stand for the default torus; Generate is called directly, so a
		// rebuild is forced. The result is 31×13 vertices and 30×12×6 indices.
		MeshFilter filter = Make("Torus", 30, 12);
		filter.GetComponent<Torus>().Generate();
		Assert.Equal(31 * 13, filter.sharedMesh.vertices.Length);
		Assert.Equal(360 * 6, filter.sharedMesh.triangles.Length);
	}

	[Fact]
	public void Update_DefaultTorusOnAnEmptyMesh_BuildsIt()
	{
		// Even with default counts, the empty mesh is built on the first frame.
		MeshFilter filter = Make("Torus", 30, 12);
		Host.Frame();
		Assert.Equal(31 * 13, filter.sharedMesh.vertices.Length);
	}

	[Fact]
	public void Update_AfterACountIsLowered_RebuildsTheSmallerMesh()
	{
		// Trace after lowering: a Cube of 1 and 3 has faces of 8, 4 and 8 vertices, twice each,
		// for 40. A Cylinder of 3 and 4 has a 4×5 side plus 2×5 cap vertices, for 30. A Torus of 3
		// and 12 has 4×13 = 52.
		MeshFilter cube = Make("Cube", 3, 3), cylinder = Make("Cylinder", 3, 12), torus = Make("Torus", 20, 12);
		Host.Frame();
		cube.GetComponent<Cube>().WidthSegments = 1;
		cylinder.GetComponent<Cylinder>().RingSegments = 4;
		torus.GetComponent<Torus>().NumSegments = 3;
		Host.Frame();
		Mesh[] meshes = { cube.sharedMesh, cylinder.sharedMesh, torus.sharedMesh };
		Assert.Equal(new[] { 40, 30, 52 }, meshes.Select(m => m.vertices.Length));
		Assert.Equal(new[] { 40, 30, 52 }, meshes.Select(m => m.uv.Length));
	}

	// Each face of a cube with three different counts spans the texture once, 0 to 1 both ways.
	[Fact]
	public void Generate_CubeWithUnequalCounts_SpansEachFaceUVsZeroToOne()
	{
		MeshFilter filter = Make("Cube", 2, 3);
		filter.GetComponent<Cube>().Generate();
		Vector2[] uv = filter.sharedMesh.uv;
		int start = 0;
		foreach (int size in new[] { 6, 8, 12, 8, 12, 6 })
		{
			// The range both slices the face and advances start to the next face.
			Vector2[] face = uv[start..(start += size)];
			Assert.Equal((1f, 1f), (face.Max(p => p.x), face.Max(p => p.y)));
		}
	}

	// A ring closing with no seam would run its last strip's U or V from near 1 back to 0. The fans
	// round the first and last vertex (a sphere's poles, a cylinder's cap centres) are left out.
	[Theory]
	[InlineData("Torus", 8, 6)]
	[InlineData("Cylinder", 4, 8)]
	[InlineData("Sphere", 4, 8)]
	public void Update_ClosedRing_HasNoTriangleRunningBackAcrossTheTexture(string kind, int a, int b)
	{
		MeshFilter filter = Make(kind, a, b);
		Host.Frame();
		Mesh mesh = filter.sharedMesh;
		for (int i = 0; i < mesh.triangles.Length; i += 3)
		{
			int[] t = mesh.triangles[i..(i + 3)];
			Vector2[] p = t.Select(v => mesh.uv[v]).ToArray();
			// Triangles that touch the first or last vertex are skipped. Every other triangle must
			// span under 0.6 in U and V; a strip that wrapped across a seam would span nearly 1.
			if (!t.Contains(0) && !t.Contains(mesh.vertices.Length - 1))
				Assert.True(p.Max(q => q.x) - p.Min(q => q.x) < 0.6f && p.Max(q => q.y) - p.Min(q => q.y) < 0.6f);
		}
	}
}
