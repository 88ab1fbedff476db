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
			case "ThickTorus": Torus thick = g.AddComponent<Torus>(); thick.Radius = 0.15f; break;
		}
		return filter;
	}

	[Theory]
	[InlineData("Cube", 2, 3, 52, 132)]
	[InlineData("Plane", 2, 3, 12, 36)]
	[InlineData("Sphere", 4, 8, 26, 144)]
	[InlineData("Cylinder", 2, 8, 42, 144)]
	[InlineData("Torus", 10, 6, 60, 360)]
	public void Update_AfterAChange_BuildsTheMesh(string kind, int a, int b, int vertices, int indices)
	{
		MeshFilter filter = Make(kind, a, b);
		Assert.Empty(filter.sharedMesh.vertices);
		Host.Frame();
		Mesh mesh = filter.sharedMesh;
		Assert.Equal(new[] { vertices, vertices, indices, vertices }, new[] { mesh.vertices.Length, mesh.uv.Length, mesh.triangles.Length, mesh.normals.Length });
	}

	[Theory]
	[InlineData("Cube", 1, 1)]
	[InlineData("Cube", 0, 2)]
	[InlineData("Plane", 0, 2)]
	[InlineData("Sphere", 1, 8)]
	[InlineData("Cylinder", 2, 2)]
	[InlineData("Torus", 30, 12)]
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
	public void Generate_DefaultTorus_Makes30By12Vertices()
	{
		MeshFilter filter = Make("Torus", 30, 12);
		filter.GetComponent<Torus>().Generate();
		Assert.Equal(360, filter.sharedMesh.vertices.Length);
		Assert.Equal(360 * 6, filter.sharedMesh.triangles.Length);
	}
}
