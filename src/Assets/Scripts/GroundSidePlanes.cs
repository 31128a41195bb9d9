/*
 * Builds the vertical ground faces under the house for two underground floors, using the second
 * material of the scene object named terrain. For each floor it takes either the whole underground
 * segment or what is left after subtracting that floor's merged room segments. It then adds one
 * quad per free span to the inherited vertex and UV lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroundSidePlanes : GroundSpacesBase
{
	private const float _textureSizeX = 6f;
	private const float _textureSizeY = 10f;

	private void Awake()
	{
		InitializeParameters();
		_meshRenderer.material = GameObject.Find("terrain").GetComponent<MeshRenderer>().materials[1];
	}

	protected override void CalculateVertexes(List<Room> houseDesc, bool fillWholeSpace)
	{
		// Floors 1 and 2 are looked up as levels -1 and -2.
		for (int floorCounter = 1; floorCounter <= 2; floorCounter++)
		{
			List<HouseBuilder.RoomSegment> freeRoomSegments = new List<HouseBuilder.RoomSegment>();
			
			if (!fillWholeSpace)
			{
				List<HouseBuilder.RoomSegment> mergedRoomSegments = HouseBuilder.EnumerateMergedRoomSegmentsOnFloor(houseDesc, -floorCounter);
				freeRoomSegments = HouseBuilder.SubtractSegmentLists(_undergroundSegment, mergedRoomSegments, true);
			}
			else
			{
				freeRoomSegments.Add(_undergroundSegment[0]);
			}
			
			for (int freeSegmentsCounter = 0; freeSegmentsCounter < freeRoomSegments.Count; freeSegmentsCounter++)
			{		
				float x = freeRoomSegments[freeSegmentsCounter].x1;
				// Bottom of the floor: floor 2 spans y from -2 to -1 room heights.
				float y =  - floorCounter * HouseBuilder._roomHeight;
				
				//0
				_rectangular.Add(new Vector3(x, y, 0f));
				// U runs from the start of the underground segment in 6-unit tiles and V from
				// world height in 10-unit tiles; corners go bottom-left, top-left, top-right,
				// bottom-right.
				_uvs.Add(new Vector2((x-_undergroundSegment[0].x1)/_textureSizeX, y/_textureSizeY));
				
				//1
				y = y+HouseBuilder._roomHeight;
				_rectangular.Add(new Vector3(x, y, 0f));
				_uvs.Add(new Vector2((x-_undergroundSegment[0].x1)/_textureSizeX, y/_textureSizeY));
				
				//2
				x = freeRoomSegments[freeSegmentsCounter].x2;
				_rectangular.Add(new Vector3(x, y, 0f));
				_uvs.Add(new Vector2((x-_undergroundSegment[0].x1)/_textureSizeX, y/_textureSizeY));
				//3
				y = y-HouseBuilder._roomHeight;
				_rectangular.Add(new Vector3(x, y, 0f));
				_uvs.Add(new Vector2((x-_undergroundSegment[0].x1)/_textureSizeX, y/_textureSizeY));
			}
		}
	}
}
