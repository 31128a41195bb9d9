/*
 * Builds the flat ground strip at y 0, 3 units deep in z, over the parts of the underground
 * segment not covered by level 0 rooms, or over all of it when fillWholeSpace is set. Its material
 * is loaded per season.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroundTopPlanes : GroundSpacesBase
{
	private void Awake()
	{	
		InitializeParameters();
		_meshRenderer.material = Resources.Load("Materials/Ground/" + House._season) as Material;
	}

	protected override void CalculateVertexes(List<Room> houseDesc, bool fillWholeSpace)
	{		
		List<HouseBuilder.RoomSegment> freeRoomSegments = new List<HouseBuilder.RoomSegment>();

		if (!fillWholeSpace)
		{
			List<HouseBuilder.RoomSegment> mergedRoomSegments = HouseBuilder.EnumerateMergedRoomSegmentsOnFloor(houseDesc, 0);
			freeRoomSegments = HouseBuilder.SubtractSegmentLists(_undergroundSegment, mergedRoomSegments, true);
		}
		else
		{	
			freeRoomSegments.Add(_undergroundSegment[0]);
		}

		for (int freeSegmentsCounter = 0; freeSegmentsCounter < freeRoomSegments.Count; freeSegmentsCounter++)
		{		
			float x = freeRoomSegments[freeSegmentsCounter].x1;
			float z = 0f;
			
			//0
			_rectangular.Add(new Vector3(x, 0f, z));
			// UVs are the world x and z, so the texture repeats once per unit; corners go (x1,0),
			// (x1,3), (x2,3), (x2,0).
			_uvs.Add(new Vector2(x, z));

			//1
			z = 3f;
			_rectangular.Add(new Vector3(x, 0f, z));
			_uvs.Add(new Vector2(x, z));
		
			//2
			x = freeRoomSegments[freeSegmentsCounter].x2;
			_rectangular.Add(new Vector3(x, 0f, z));
			_uvs.Add(new Vector2(x, z));
			//3
			z = 0f;
			_rectangular.Add(new Vector3(x, 0f, z));
			_uvs.Add(new Vector2(x, z));
		}
	}
}
