/*
 * Finds routes through the house's room graph, where rooms link left and right on a floor and
 * reach other floors through lists of top and bottom neighbours. FindPathByRooms runs a
 * breadth-first search and records each room's parent in Room._checkedOnParent. FindPathByPoints
 * turns that room sequence into x waypoints local to each room, placing ladder points with a
 * horizontal offset and remembering the last ladder in the static _prevLadderPoint. The remaining
 * methods walk a floor's left/right chain to list its rooms and to pick distant or nearby
 * destinations on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathFinding {

	/// <summary>
	/// Queue entry holding a room index and the room it was reached from; -2 marks the start room.
	/// </summary>
	public struct PathRoom	{
		public int num;
		public int parent;
	}
	
	/// <summary>
	/// Screen x (room _x plus stair x) of the last ladder used; 1000 at the start and after each
	/// horizontal step.
	/// </summary>
	private static float _prevLadderPoint;

	//breadth-first search
	public static List<int> FindPathByRooms( List<Room> houseDesc, int startRoom, int endRoom ) {
		// Resets the visited marker: -1 means unvisited, otherwise the marker holds the parent
		// room, with -2 for the start. The marker is set when a room is dequeued, not when it is
		// enqueued.
		for( int i=0; i<houseDesc.Count; i++ ) {
			houseDesc[i]._checkedOnParent = -1;
		}

		Queue<PathRoom> queue = new Queue<PathRoom>();
		PathRoom qItem = new PathRoom();
		PathRoom endRoomItem = new PathRoom();

		qItem.num = startRoom;
		qItem.parent = -2;
		endRoomItem.num = endRoom;

		queue.Enqueue(qItem); //start with the start room
		while ( queue.Count != 0 ) {
			PathRoom item = queue.Dequeue();
			houseDesc[item.num]._checkedOnParent = item.parent;

			// Follows parents back to the start and then reverses; e.g. parents 5→3→0 give [0, 3,
			// 5].
			if ( item.num == endRoomItem.num ) {
				List<int> revPath = new List<int>();
				int index = item.num;
				revPath.Add(index);
				while( index != qItem.num ) {
					index = houseDesc[index]._checkedOnParent;
					revPath.Add(index);
				}

				revPath.Reverse();
				return revPath;
			}

			//enqueue all unchecked neighbours of the room
			PathRoom tmpItem = new PathRoom();
			tmpItem.num = -1;
			tmpItem.parent = item.num;
			//level horizontal
			tmpItem.num = houseDesc[ item.num ]._leftNeighbour;
			if ( tmpItem.num != -1 ) {
				if ( houseDesc[tmpItem.num]._checkedOnParent == -1 ) {
					queue.Enqueue( tmpItem );
				}
			}

			tmpItem.num = houseDesc[ item.num ]._rightNeighbour;
			if ( tmpItem.num != -1 ) {
				if ( houseDesc[tmpItem.num]._checkedOnParent == -1 ) {
					queue.Enqueue( tmpItem );
				}
			}

			//level vertical
			for ( int i=0; i<houseDesc[item.num]._topNeighbours.Length; i++ ) {
				tmpItem.num = houseDesc[ item.num ]._topNeighbours[i];
				if ( tmpItem.num != -1 ) {
					if ( houseDesc[tmpItem.num]._checkedOnParent == -1 ) {
						queue.Enqueue( tmpItem );
					}
				}
			}

			for ( int i=0; i<houseDesc[item.num]._bottomNeighbours.Length; i++ ) {
				tmpItem.num = houseDesc[ item.num ]._bottomNeighbours[i];
				if ( tmpItem.num != -1 ) {
					if ( houseDesc[tmpItem.num]._checkedOnParent == -1 ) {
						queue.Enqueue( tmpItem );
					}
				}
			}
		}
		// Null means the end room cannot be reached.
		return null;
	}

	public static List<HouseBuilder.RoomPoint> FindPathByPoints( int startRoom, float startX, int endRoom, float endX, List<Room> houseDesc, float offsetX ) {
		// The waypoints are the start point, then for each step either a ladder pair or the wall
		// being crossed, then the end point, each with x local to its room.
		List<int> roomPath = FindPathByRooms( houseDesc, startRoom, endRoom );
		List<HouseBuilder.RoomPoint> path = new List<HouseBuilder.RoomPoint>();
		HouseBuilder.RoomPoint roomPoint = new HouseBuilder.RoomPoint();
		_prevLadderPoint = 1000.0f;
		
		//set start room
		roomPoint.x = startX;
		roomPoint.room = startRoom;
		path.Add( roomPoint );
		
		//create path
		for ( int i=0; i<roomPath.Count-1; i++ ) {
			// Going up: among the top connections to the next room, picks the ConnectPoint nearest
			// the last waypoint's x. ConnectPoint is called with the same index j used for the
			// neighbour list.
			if ( houseDesc[ roomPath[i] ]._floor < houseDesc[ roomPath[i+1] ]._floor ) {
				float nearestStairPos = 0.0f;
				float distance = 1000.0f;
				for ( int j=0; j<houseDesc[ roomPath[i] ]._topNeighbours.Length; j++ ) {
					if ( houseDesc[ roomPath[i] ]._topNeighbours[j] == roomPath[i+1] ) {
						float stairPos = houseDesc[ roomPath[i] ].ConnectPoint(j);
						float tmpDistance = Mathf.Abs( path[path.Count-1].x - stairPos );
						if ( tmpDistance < distance ) {
							distance = tmpDistance;
							nearestStairPos = stairPos;
						}
					}
				}
				roomPoint.x = nearestStairPos;
				roomPoint.room = roomPath[i];

				//check if we need to go a bit to the left or right to climb the ladder
				float prevLadderScreenX = houseDesc[path[path.Count-1].room]._x+path[path.Count-1].x;
				float ladderScreenX = houseDesc[roomPoint.room]._x+roomPoint.x+offsetX;
				if ( _prevLadderPoint == houseDesc[roomPoint.room]._x+roomPoint.x ) {
					roomPoint.x = path[path.Count-1].x;
				} else {
					if ( prevLadderScreenX < ladderScreenX ) {
						roomPoint.x += offsetX;
					} else if ( prevLadderScreenX > ladderScreenX ) {
						roomPoint.x -= offsetX;
					}
				}

				// Stores the unshifted ladder position, so a following vertical step through the
				// same shaft keeps x rather than shifting again.
				_prevLadderPoint = houseDesc[roomPoint.room]._x + nearestStairPos;
				path.Add(roomPoint);

				// Converts the ladder x into the next room's local x through screen position, so
				// both waypoints of the pair line up vertically.
				float screenX = houseDesc[roomPoint.room]._x+roomPoint.x;
				roomPoint.room = roomPath[i+1];
				roomPoint.x = screenX - houseDesc[roomPoint.room]._x;
				path.Add(roomPoint);
			}

			// Going down mirrors the upward case, using bottom neighbours.
			if ( houseDesc[ roomPath[i] ]._floor > houseDesc[ roomPath[i+1] ]._floor ) {
				float nearestStairPos = 0.0f;
				float distance = 1000.0f;
				for ( int j=0; j<houseDesc[ roomPath[i] ]._bottomNeighbours.Length; j++ ) {
					if ( houseDesc[ roomPath[i] ]._bottomNeighbours[j] == roomPath[i+1] ) {
						float stairPos = houseDesc[ roomPath[i] ].ConnectPoint(j);
						float tmpDistance = Mathf.Abs( path[path.Count-1].x - stairPos );
						if ( tmpDistance < distance ) {
							distance = tmpDistance;
							nearestStairPos = stairPos;
						}
					}
				}
				roomPoint.x = nearestStairPos;
				roomPoint.room = roomPath[i];
				
				//check if we need to go a bit to the left or right to climb the ladder
				float prevLadderScreenX = houseDesc[path[path.Count-1].room]._x+path[path.Count-1].x;
				float ladderScreenX = houseDesc[roomPoint.room]._x+roomPoint.x+offsetX;
				if ( _prevLadderPoint == houseDesc[roomPoint.room]._x+roomPoint.x ) {
					roomPoint.x = path[path.Count-1].x;
				} else {
					if ( prevLadderScreenX < ladderScreenX ) {
						roomPoint.x += offsetX;
					} else if ( prevLadderScreenX > ladderScreenX ) {
						roomPoint.x -= offsetX;
					}
				}
				_prevLadderPoint = houseDesc[roomPoint.room]._x + nearestStairPos;
				path.Add(roomPoint);
				
				float screenX = houseDesc[roomPoint.room]._x+roomPoint.x;
				roomPoint.room = roomPath[i+1];
				roomPoint.x = screenX - houseDesc[roomPoint.room]._x;
				path.Add(roomPoint);
			}

			// A horizontal step adds a waypoint at the shared wall, with local x equal to the
			// width going right or 0 going left, and clears the ladder memory.
			if ( houseDesc[ roomPath[i] ]._rightNeighbour == roomPath[i+1] ) {
				roomPoint.x = houseDesc[ roomPath[i] ].Width();
				roomPoint.room = roomPath[i];
				path.Add(roomPoint);
				_prevLadderPoint = 1000.0f;
			}

			if ( houseDesc[ roomPath[i] ]._leftNeighbour == roomPath[i+1] ) {
				roomPoint.x = 0.0f;
				roomPoint.room = roomPath[i];
				path.Add(roomPoint);
				_prevLadderPoint = 1000.0f;
			}
		}
		
		//set end room
		roomPoint.room = endRoom;
		roomPoint.x = endX;
		path.Add(roomPoint);
		
		return path;
	}

	//find a path through the floor by rooms
	public static List<HouseBuilder.RoomPoint> FindFloorPath( List<Room> houseDesc, int currentRoom ) {
		List<HouseBuilder.RoomPoint> floorPath = new List<HouseBuilder.RoomPoint>();
		
		//find leftmost room on this floor
		int room = currentRoom;
		// Follows _leftNeighbour to the leftmost room, then _rightNeighbour to the chain's end; x
		// is 0 for every point.
		while ( houseDesc[room]._leftNeighbour != -1 ) {
			room = houseDesc[room]._leftNeighbour;
		}
		
		floorPath.Add( new HouseBuilder.RoomPoint(room, 0.0f) );
		while ( houseDesc[room]._rightNeighbour != -1 ) {
			room = houseDesc[room]._rightNeighbour;
			floorPath.Add( new HouseBuilder.RoomPoint(room, 0.0f) );
		}
		
		return floorPath;
	}

	//find a floor path through the walls
	public static List<int> FindFloorPathThroughWalls( List<Room> houseDesc, int currentRoom ) {
		List<int> floorPath = new List<int>();
		
		//find leftmost room on this floor
		int room = currentRoom;
		// Steps come from HouseBuilder.GetRoomOnTheLeft/Right applied to House._houseDesc, not
		// from the houseDesc argument.
		while ( HouseBuilder.GetRoomOnTheLeft(House._houseDesc,room) != -1 ) {
			room = HouseBuilder.GetRoomOnTheLeft(House._houseDesc,room);
		}
		floorPath.Add( room );

		while ( HouseBuilder.GetRoomOnTheRight(House._houseDesc,room) != -1 ) {
			room = HouseBuilder.GetRoomOnTheRight(House._houseDesc,room);
			floorPath.Add( room );
		}

		return floorPath;
	}

	//enumerate paths though each floor
	public static List< List<int> > EnumerateFloorPaths( List<Room> houseDesc, int floor ) {
		// A floor's rooms can form several separate chains. Each pass takes the remaining room
		// with the smallest _x, follows right neighbours and removes every room it visits, so each
		// chain is listed left to right.
		List<int> rooms = HouseBuilder.EnumerateFloorRooms( houseDesc, floor );
		List< List<int> > floorPaths = new List< List<int> >();
		
		while( rooms.Count > 0 ) {
			int room = rooms[0];
			for ( int i=1; i<rooms.Count; i++ ) {
				if ( houseDesc[rooms[i]]._x < houseDesc[room]._x ) {
					room = rooms[i];
				}
			}
			List<int> path = new List<int>();
			path.Add( room );
			rooms.Remove ( room );
			while ( houseDesc[room]._rightNeighbour != -1 ) {
				room = houseDesc[room]._rightNeighbour;
				path.Add( room );
				rooms.Remove ( room );
			}
			floorPaths.Add( path );
		}

		return floorPaths;
	}

//merged floor paths
	public static List<HouseBuilder.RoomPoint> FindMergedFloorPath( List<Room> houseDesc, int floor ) {
		// Chains are concatenated in the order found, with x 0 for every point, so the end of one
		// chain sits next to the start of the following one.
		List< List<int> > floorPaths = EnumerateFloorPaths( houseDesc, floor );
		List<HouseBuilder.RoomPoint> fullFloorPath = new List<HouseBuilder.RoomPoint>();
		for ( int i=0; i<floorPaths.Count; i++ ) {
			List<int> floorPath = floorPaths[i];
			for ( int j=0; j<floorPath.Count; j++ ) {
				fullFloorPath.Add( new HouseBuilder.RoomPoint(floorPath[j], 0.0f) );
			}
		}

		return fullFloorPath;
	}

	//find index of a waypoint by waypoint using floor path
	public static int FindPathIndexByRoom( HouseBuilder.RoomPoint searchRoomPoint, List<HouseBuilder.RoomPoint> path ) {
		// Only the room field is compared; returns the first match, or -1.
		int searchRoom = searchRoomPoint.room;
		for ( int i=0; i<path.Count; i++ ) {
			if ( path[i].room == searchRoom ) {
				return i;
			}
		}
		return -1;
	}

	//find position on my floor
	public static HouseBuilder.RoomPoint FindDistantRoomOnFloor( List<Room> houseDesc, int room, float offset ) {
		HouseBuilder.RoomPoint dest;
		dest = new HouseBuilder.RoomPoint();
		dest.room = -1;

		// Counts the rooms to the left of the current room (its index) and to its right, then
		// targets the end with more rooms, offset inward from that end's outer edge; a tie picks a
		// side at random. E.g. index 1 of 5 gives left 1 and right 3, so the rightmost room.
		// dest.x is screen x (room _x plus offset), and room stays -1 if the room is not found in
		// its floor path.
		List<HouseBuilder.RoomPoint> floorPath = FindFloorPath(houseDesc, room);
		int index = FindPathIndexByRoom( new HouseBuilder.RoomPoint(room,0.0f), floorPath );

		if ( index != -1 ) {
			//find the most distance room on the floor
			int left = index;
			int right = floorPath.Count - (index+1);

			if ( left > right ) {
				dest.room = floorPath[0].room;
				dest.x = houseDesc[dest.room]._x + offset;
			} else if ( left < right ) {
				dest.room = floorPath[floorPath.Count-1].room;
				dest.x = houseDesc[dest.room]._x + houseDesc[dest.room].Width() - offset;
			} else if ( left == right ) {
				if ( UnityEngine.Random.value >= 0.5 ) {
					dest.room = floorPath[0].room;
					dest.x = houseDesc[dest.room]._x + offset;
				} else {
					dest.room = floorPath[floorPath.Count-1].room;
					dest.x = houseDesc[dest.room]._x + houseDesc[dest.room].Width() - offset;
				}
			}
		}

		return dest;
	}
	
	//find random reachable poit in certain radius
	public static HouseBuilder.RoomPoint FindRoomPointInRadius( List<Room> houseDesc, HouseBuilder.RoomPoint startPoint, float radius, float offset, int direction = 0 ) {
		// recentPoint is the returned value; it stays at room -1 unless a candidate passes the
		// door checks at the end.
		HouseBuilder.RoomPoint recentPoint = new HouseBuilder.RoomPoint(-1, 0.0f);
		HouseBuilder.RoomPoint endPoint = recentPoint;

		List<HouseBuilder.RoomPoint> floorPath = FindFloorPath(houseDesc, startPoint.room);
		int startIndex = FindPathIndexByRoom( new HouseBuilder.RoomPoint(startPoint.room,0.0f), floorPath );
		int endIndex = startIndex;
		int initialDirection = direction;

		//choose random direction to walk if it's not forced by the level
		if ( direction == 0 ) {
			if ( (houseDesc[startPoint.room]._leftNeighbour == -1) && (houseDesc[startPoint.room]._rightNeighbour != -1) ) {
				direction = 1;
			} else if ( (houseDesc[startPoint.room]._leftNeighbour != -1) && (houseDesc[startPoint.room]._rightNeighbour == -1) ) {
				direction = -1;
			} else if (UnityEngine.Random.value < 0.5f) {
				direction = 1;
			} else {
				direction = -1;
			}
		}

		// The target is a screen x: the start room's _x plus the local x, plus or minus the
		// radius.
		float endScreenX;
		if ( direction == 1 ) {
			endScreenX = houseDesc[startPoint.room]._x + startPoint.x + radius;
		} else {
			endScreenX = houseDesc[startPoint.room]._x + startPoint.x - radius;
		}

		if ( floorPath.Count > 1 ) {
			HouseBuilder.RoomPoint currentPoint = startPoint;
			// While the target lies past the current room's far edge, steps one room along the
			// chain and sets the local x, clamped to offset inside the far wall. E.g. from screen
			// 2 rightward with radius 5 the target is 7; with rooms spanning 0-4 and 4-10 the loop
			// stops in the second room with x 3.
			while ( (direction == 1 && houseDesc[currentPoint.room]._x + houseDesc[currentPoint.room].Width() <= endScreenX) ||
			       (direction == -1 && houseDesc[currentPoint.room]._x >= endScreenX) )
			{
				if ( direction == 1 ) {
					if ( endIndex != floorPath.Count-1 ) {
						endIndex ++;
						currentPoint = floorPath[endIndex];
						endPoint.room = currentPoint.room;
						float endX = endScreenX - houseDesc[currentPoint.room]._x;
						if ( endX > houseDesc[endPoint.room].Width() - offset ) {
							endX = houseDesc[endPoint.room].Width() - offset;
						}
						endPoint.x = endX;
					} else {
						// At the chain's end, if the direction was chosen here and the start room
						// has a left neighbour, the search restarts leftward once;
						// initialDirection is set so it cannot flip back. Otherwise the candidate
						// is cleared and the loop ends.
						if ( (initialDirection == 0) && (houseDesc[startPoint.room]._leftNeighbour != -1) ) {
							direction = initialDirection = -1;
							endIndex = startIndex;
							endScreenX = houseDesc[startPoint.room]._x + startPoint.x - radius;
							currentPoint = startPoint;
						} else {
							endPoint = new HouseBuilder.RoomPoint(-1, 0.0f);
							break;
						}
					}
				} else {
					if ( endIndex != 0 ) {
						endIndex --;
						currentPoint = floorPath[endIndex];
						endPoint.room = currentPoint.room;
						float endX = endScreenX - houseDesc[currentPoint.room]._x;
						if ( endX < offset ) {
							endX = offset;
						}
						endPoint.x = endX;
					} else {
						if ( (initialDirection == 0) && (houseDesc[startPoint.room]._rightNeighbour != -1) ) {
							direction = initialDirection = 1;
							endIndex = startIndex;
							endScreenX = houseDesc[startPoint.room]._x + startPoint.x + radius;
							currentPoint = startPoint;
						} else {
							endPoint = new HouseBuilder.RoomPoint(-1, 0.0f);
							break;
						}
					}
				}
			}
		}

		// If no candidate was found, the target is kept in the start room when it fits inside the
		// wall minus offset, or when the start room is not the chain's end in that direction;
		// below, an x beyond the room's width is discarded.
		if ( endPoint.room == -1 ) {
			if ( (direction == 1 && (houseDesc[startPoint.room]._x + houseDesc[startPoint.room].Width() - offset >= endScreenX || (floorPath.Count > 1 && startPoint.room != floorPath[floorPath.Count-1].room ))) ||
			     (direction == -1 &&  (houseDesc[startPoint.room]._x + offset <= endScreenX || (floorPath.Count > 1 && startPoint.room != floorPath[0].room ))) ) {
				endPoint.room = startPoint.room;
				endPoint.x = endScreenX - houseDesc[startPoint.room]._x;
			}
		}

		//check if destination point coordinate overlaps with a neighbour room
		if ( endPoint.room != -1 ) {
			// A point within offset of the left wall is dropped if this room's door is closed, and
			// one within offset of the right wall is dropped if the right neighbour's door is
			// closed; this code treats each room's _doorOpened as the door on its left wall.
			if ( endPoint.x <= House._houseDesc[endPoint.room].Width() ) {
				//if destination point is at the left door but the door is closed discard it
				if ( !houseDesc[endPoint.room]._doorOpened && endPoint.x < offset ) {
					endPoint = new HouseBuilder.RoomPoint(-1, 0.0f);
					//if point is at the right room's door but the door is closed
				} else if ( houseDesc[endPoint.room]._rightNeighbour != -1 && !houseDesc[houseDesc[endPoint.room]._rightNeighbour]._doorOpened && House._houseDesc[endPoint.room].Width() - endPoint.x < offset ) {
					endPoint = new HouseBuilder.RoomPoint(-1, 0.0f);
				} else {
					recentPoint = endPoint;
				}
			}
		}

		return recentPoint;
	}
}
