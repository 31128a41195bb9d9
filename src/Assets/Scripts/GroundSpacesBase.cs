/*
 * Builds a flat mesh out of quads whose corners a subclass supplies, with one underground segment
 * from -15 to 15 ready for that work. InitializeParameters must run first, because it adds the
 * MeshFilter and MeshRenderer and creates the lists. FillSpaces then calls the subclass's
 * CalculateVertexes to fill _rectangular and _uvs, and CreateMesh turns each run of four vertices
 * into two triangles.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public abstract class GroundSpacesBase : MonoBehaviour
{
	private MeshFilter _meshFilter;
	protected MeshRenderer _meshRenderer;

	protected List<HouseBuilder.RoomSegment> _undergroundSegment;

	protected List<Vector3> _rectangular;
	
	protected List<Vector2> _uvs;

	protected void InitializeParameters()
	{	
		_meshFilter = gameObject.AddComponent<MeshFilter>();
		_meshRenderer = gameObject.AddComponent<MeshRenderer>();
		_undergroundSegment = new List<HouseBuilder.RoomSegment>();
		HouseBuilder.RoomSegment undergroundSegment = new HouseBuilder.RoomSegment();
		undergroundSegment.x1 = - 15f;
		// Mirrors x1, so the segment is centred on zero with a width of 30.
		undergroundSegment.x2 = -undergroundSegment.x1;
		undergroundSegment.cut1 = undergroundSegment.cut2 = false;
		_undergroundSegment.Add(undergroundSegment);
		
		_rectangular = new List<Vector3>();
		_uvs = new List<Vector2>();
	}

	protected void CreateMesh(bool fillWholeSpace = false)
	{
		Mesh mesh = new Mesh();

		_meshFilter.mesh = mesh;
		mesh.vertices = _rectangular.ToArray();
		mesh.uv = _uvs.ToArray();
		
		
		// Integer division means a vertex count that is not a multiple of four leaves the last
		// partial quad with no triangles; 8 vertices give 2 quads and 12 indices.
		int[] triangles = new int[(_rectangular.Count)/4 * 6];
		for (int rectangularsCounter = 0; rectangularsCounter < _rectangular.Count/4; rectangularsCounter++)
		{
			// Quad i becomes triangles (4i, 4i+1, 4i+2) and (4i, 4i+2, 4i+3), so subclasses must
			// add each quad's corners in order around its edge.
			triangles[rectangularsCounter*6] = rectangularsCounter*4;
			triangles[rectangularsCounter*6 +1] = rectangularsCounter*4 + 1;
			triangles[rectangularsCounter*6 +2] = rectangularsCounter*4 + 2;
			triangles[rectangularsCounter*6 +3] = rectangularsCounter*4;
			triangles[rectangularsCounter*6 +4] = rectangularsCounter*4 + 2;
			triangles[rectangularsCounter*6 +5] = rectangularsCounter*4 + 3;
		}
		
		mesh.triangles = triangles;
		
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.Optimize();
	}
	
	protected abstract void CalculateVertexes(List<Room> houseDesc, bool fillWholeSpace);

	public void FillSpaces(List<Room> houseDesc, bool fillWholeSpace = false)
	{
		CalculateVertexes(houseDesc, fillWholeSpace);
		CreateMesh(false);
	}
}
