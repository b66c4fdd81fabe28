/*
 * Keeps a grid of map cells, the same size as the map and centred on the world origin, and answers
 * spatial questions with it: whether a position is blocked, how big an open area is, where the
 * nearest open spot is, and A* paths between points. Awake builds and resets the grid and
 * subscribes to tile and map-reset events. Start schedules BuildNavMap three seconds later; it
 * samples colliders on the blocking layers for every cell and caches Cover objects. Tile events
 * re-sample one cell a frame later. OffsetVector converts between world and grid coordinates. The
 * grid, the search sets and the returned lists are reused, so each call overwrites the results of
 * the previous one.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class MapInformation : MonoBehaviour
{
  public MapInfo mapInfo = new MapInfo();
  public bool showBlockers;
  /// <summary>
  /// Indexed [x, y] in grid coordinates from 0 to width-1 and 0 to height-1; grid (0,0) is world
  /// (-width/2, -height/2) through OffsetVector.
  /// </summary>
  MapNode[,] navmap;
  /// <summary>
  /// A collider on any of these layers makes a position occupied in PositionOccupied.
  /// </summary>
  string[] blockingLayers = new string[] { "Props", "Tiles", "Holes", "Enemies" };
  List<Cover> mapCover = new List<Cover>();
  /// <summary>
  /// Unit steps for neighbour lookup, and the pool from which ClosestOpenLocation picks its first
  /// spiral direction.
  /// </summary>
  Vector2[] cardinalDirections = new Vector2[] { Vector2.up, Vector2.right, -Vector2.up, -Vector2.right };
  /// <summary>
  /// Buffer shared by every WalkableNeighbors call; the returned list is cleared by the next call.
  /// </summary>
  List<MapNode> nodeCollection = new List<MapNode>();
  List<Vector3> path = new List<Vector3>();
  /// <summary>
  /// Set only after the first BuildNavMap; until then OpenAreaSize reports maxCount for any
  /// location.
  /// </summary>
  bool navmapReady = false;
  List<Vector3> controlZones;
  HashSet<MapNode> closedSet = new HashSet<MapNode>();
  HashSet<MapNode> openSet = new HashSet<MapNode>();

  void Awake()
  {
    // ResetNavMap sees the empty array and creates a MapNode in each cell.
    navmap = new MapNode[mapInfo.width, mapInfo.height];
    ResetNavMap();
    controlZones = new List<Vector3>();

    // load some predefined color settings
    if (mapInfo.colorLUT != null)
      Camera.main.GetComponent<UnityStandardAssets.ImageEffects.BlendedLUT>().Convert(mapInfo.colorLUT, string.Empty, mapInfo.colorBlend);

    EventManager.shared.StartListening(this, Notifications.TileCreatedEvent, TileCreatedEvent);
    EventManager.shared.StartListening(this, Notifications.TileDestroyedEvent, TileDestroyedEvent);
    EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
  }

  void Start()
  {
    // Until this runs, blocking has not been sampled from colliders and navmapReady is false.
    Invoke("BuildNavMap", 3f);
  }

  void Update()
  {
    if (showBlockers)
      ShowNavmap();
  }

  void BuildNavMap()
  {
    // pre-mark blockers to be safe
    EventManager.shared.TriggerEvent(Notifications.StartBuildingNavMapEvent, new Hashtable { { "mapInformation", this } });

    MapNode node;
    var position = Vector3.zero;
    for (int x = 0; x < mapInfo.width; x++)
      for (int y = 0; y < mapInfo.height; y++)
      {
        node = navmap[x, y];
        position.x = x;
        position.y = y;
        // Converts grid to world: with width 20, grid x 0 becomes world x -10. x and y are
        // rewritten on every pass, so reusing position is harmless.
        position = OffsetVector(position, false);
        node.blocking = PositionOccupied(position, true);
      }

    // post-mark blockers to be confident
    EventManager.shared.TriggerEvent(Notifications.DoneBuildingNavMapEvent, new Hashtable { { "mapInformation", this } });

    navmapReady = true;
    // IsUnderCover has nothing to check until this first runs.
    mapCover = DataManager.shared.ObjectsOfType<Cover>();
  }

  /// <summary>
  /// Tests every collider on every blocking layer without stopping early. Only during a navmap
  /// build are objects whose ObjectFlags set navmapIgnores skipped.
  /// </summary>
  public bool PositionOccupied(Vector3 position, bool buildingNavmap = false)
  {
    bool hasBlocker = false;
    ObjectFlags flags = null;
    foreach (var blocker in blockingLayers)
    {
      var layer = LayerMask.NameToLayer(blocker);
      var colliders = Tools.CollidersAtPosition(position, layer);
      for (int i = 0; i < colliders.Length; i++)
      {
        if (buildingNavmap)
        {
          flags = colliders[i].gameObject.GetComponent<ObjectFlags>();
          if (flags != null && flags.navmapIgnores)
            continue;
        }
        hasBlocker = true;
      }
    }
    return hasBlocker;
  }

  public void MapResetEvent(Hashtable data)
  {
    BuildNavMap();
  }

  public void TileCreatedEvent(Hashtable data)
  {
    var tile = (Tile)data["tile"];
    StartCoroutine(MarkBlocker(tile.transform.position));

    // if it's just made and is a zone, add it to the list
    if (tile.GetType() == typeof(Tile_Zone))
      controlZones.Add(tile.transform.position);

    if (tile.keepClear)
    {
      // keepClear is only ever set here; TileDestroyedEvent re-samples blocking but leaves
      // keepClear unchanged.
      var position = OffsetVector(tile.transform.position, true);
      navmap[(int)position.x, (int)position.y].keepClear = true;
    }
  }

  public void TileDestroyedEvent(Hashtable data)
  {
    var tile = (Tile)data["tile"];
    StartCoroutine(MarkBlocker(tile.transform.position));
  }

  IEnumerator MarkBlocker(Vector3 position)
  {
    yield return null; // give a cycle to get rid of tile
    // This call leaves buildingNavmap false, so objects flagged navmapIgnores do count as blockers
    // on these later updates.
    var nodeLocation = OffsetVector(position, true);
    if (WithinBounds((int)nodeLocation.x, (int)nodeLocation.y))
      navmap[(int)nodeLocation.x, (int)nodeLocation.y].blocking = PositionOccupied(position);
  }

  public bool IsUnderCover(Vector3 position, float distance = 0.5f)
  {
    // Linear scan of the cached cover list; a position counts only if it is strictly closer than
    // distance.
    for (int i = 0; i < mapCover.Count; i++)
      if (Vector3.Distance(position, mapCover[i].transform.position) < distance)
        return true;

    return false;
  }

  /// <summary>
  /// Walks a square spiral outward from startPosition and returns the first cell that is neither
  /// blocked in the grid nor occupied by a collider. It returns startPosition if nothing within
  /// maxRange qualifies. Without includeStart, the start itself is never tested.
  /// </summary>
  public Vector3 ClosestOpenLocation(Vector3 startPosition, bool includeStart = false, bool forceCardinal = false, int maxRange = -1)
  {
    if (includeStart && !NodeBlocked(startPosition) && !PositionOccupied(startPosition))
      return startPosition;

    var checkNode = startPosition;
    var direction = cardinalDirections[Random.Range(0, cardinalDirections.Length)];
    int dx = (int)direction.x;
    int dy = (int)direction.y;
    // Default range is half the larger side; a 20 by 10 map gives max(10, 5) = 10.
    maxRange = maxRange < 0 ? Mathf.Max(mapInfo.width / 2, mapInfo.height / 2) : maxRange;
    // Every cell of the (2r+1) by (2r+1) square except the centre; r = 2 gives 24 steps.
    var count = (2 * maxRange + 1) * (2 * maxRange + 1) - 1;
    int x = 1;
    int j = 0;
    for (int i = 0; i < count; i++)
    {
      checkNode.x += dx;
      checkNode.y += dy;
      j++;
      // After each leg the direction turns 90 degrees counter-clockwise, (dx,dy) to (-dy,dx). The
      // leg length grows when the new direction is parallel to the starting one. Starting up, the
      // legs run up 1, left 1, down 2, right 2, up 3, and so on.
      if (j == x)
      {
        j = 0;
        int temp = dx;
        dx = -dy;
        dy = temp;
        if ((dy == 0) == (direction.y == 0))
          x++;
      }

      // With forceCardinal, only cells on the start's row or column are tested, but the spiral
      // still steps through every cell.
      if (forceCardinal && checkNode.x != startPosition.x && checkNode.y != startPosition.y)
        continue;

      if (!NodeBlocked(checkNode) && !PositionOccupied(checkNode))
        return checkNode;
    }
    return startPosition;
  }

  public Vector3 GetRandomNonBlocker(bool avoidKeepClears = false)
  {
    var position = Vector3.zero;
    var foundLocation = false;

    // Samples continuous positions and keeps looping until one passes; NodeBlocked rounds each
    // sample to its cell.
    while (!foundLocation)
    {
      position.x = Random.Range(-mapInfo.width / 2f, mapInfo.width / 2f);
      position.y = Random.Range(-mapInfo.height / 2f, mapInfo.height / 2f);

      // check to see if the node is clear
      if (NodeBlocked(position) || (avoidKeepClears && KeepClear(position)) || PositionOccupied(position))
        continue;

      // node is pretty clear
      foundLocation = true;
    }

    return position;
  }

  /// <summary>
  /// Counts unit steps along direction until a step lands on a blocked or out-of-grid cell,
  /// counting that step too. A blocker three cells ahead gives 3.
  /// </summary>
  public int ClearPathLength(Vector3 startLocation, Vector3 direction)
  {
    int length = 0;
    var encounteredBlocker = false;
    var checkLocation = startLocation;

    direction.Normalize();
    while (!encounteredBlocker)
    {
      length++;
      checkLocation += direction;
      if (NodeBlocked(checkLocation))
        encounteredBlocker = true;
    }

    return length;
  }

  public Vector3 GetRandomControlZone()
  {
    // Needs at least one zone; when the list is empty, index 0 is out of range.
    return controlZones[Random.Range(0, controlZones.Count)];
  }

  #region navmap

  /// <summary>
  /// Clears only the per-search fields (parent, g, h, f, marked). blocking and keepClear are kept,
  /// which lets GetPath call this before every search.
  /// </summary>
  void ResetNavMap()
  {
    if (navmap == null)
      return;

    MapNode node;
    for (int x = 0; x < mapInfo.width; x++)
    {
      for (int y = 0; y < mapInfo.height; y++)
      {
        node = navmap[x, y];

        if (node == null)
          node = new MapNode();

        node.x = x;
        node.y = y;
        node.parent = null;
        node.g = 0;
        node.h = 0;
        node.f = 0;
        node.marked = false;
        navmap[x, y] = node;
      }
    }
  }

  public Vector3 OffsetVector(Vector3 vector, bool toBottomLeft)
  {
    int adjust = toBottomLeft ? 1 : -1;
    // toBottomLeft adds half the size (world to grid), otherwise subtracts it, then rounds. With
    // width 20, world x -3.4 becomes 6.6 and rounds to 7. The half-size uses integer division, so
    // a width of 21 shifts by 10.
    return new Vector3(Mathf.Round(vector.x + adjust * mapInfo.width / 2), Mathf.Round(vector.y + adjust * mapInfo.height / 2), vector.z);
  }

  public bool NodeBlocked(Vector3 location)
  {
    int x = (int)OffsetVector(location, true).x;
    int y = (int)OffsetVector(location, true).y;

    // Out-of-grid positions count as blocked, which is what lets ClearPathLength stop at the map
    // edge.
    if (!WithinBounds(x, y))
      return true;

    MapNode node = navmap[x, y];
    return node.blocking;
  }

  public bool KeepClear(Vector3 location)
  {
    int x = (int)OffsetVector(location, true).x;
    int y = (int)OffsetVector(location, true).y;

    if (!WithinBounds(x, y))
      return true;

    MapNode node = navmap[x, y];
    return node.keepClear;
  }

  public bool BlocksMarkers(Vector3 location)
  {
    // Fetches the TriggerWall list on each call and matches anything within 0.25 units.
    var blockers = DataManager.shared.ObjectsOfType<TriggerWall>();
    for (int i = 0; i < blockers.Count; i++)
      if (Vector3.Distance(location, blockers[i].transform.position) < 0.25f)
        return true;

    return false;
  }

  void ResetMarked()
  {
    for (int x = 0; x < mapInfo.width; x++)
      for (int y = 0; y < mapInfo.height; y++)
        navmap[x, y].marked = false;
  }

  /// <summary>
  /// Counts the unblocked cells connected to location, up to maxCount. Before the navmap is ready,
  /// or outside the grid, it returns maxCount.
  /// </summary>
  public int OpenAreaSize(Vector3 location, int maxCount)
  {
    // guard
    if (!navmapReady || !WithinBounds((int)OffsetVector(location, true).x, (int)OffsetVector(location, true).y))
      return maxCount;

    // get to work
    ResetMarked();
    MapNode startNode = navmap[(int)OffsetVector(location, true).x, (int)OffsetVector(location, true).y];
    return OpenAreaSize(startNode, 0, maxCount);
  }

  /// <summary>
  /// Recursive depth-first flood fill over four neighbours, threading the running count through
  /// each call. Once the count reaches maxCount every call returns at once; with maxCount 3, the
  /// third cell ends the search. Recursion depth grows with the area, up to maxCount.
  /// </summary>
  public int OpenAreaSize(MapNode currentNode, int currentCount, int maxCount)
  {
    if (currentCount >= maxCount)
      return maxCount;

    // guards
    if (currentNode.blocking || currentNode.marked)
      return currentCount;

    currentNode.marked = true;
    currentCount++;

    // check in the 4 neighboring nodes
    if (WithinBounds(currentNode.x, currentNode.y + 1) && !navmap[currentNode.x, currentNode.y + 1].marked)
      currentCount = OpenAreaSize(navmap[currentNode.x, currentNode.y + 1], currentCount, maxCount);
    if (WithinBounds(currentNode.x + 1, currentNode.y) && !navmap[currentNode.x + 1, currentNode.y].marked)
      currentCount = OpenAreaSize(navmap[currentNode.x + 1, currentNode.y], currentCount, maxCount);
    if (WithinBounds(currentNode.x, currentNode.y - 1) && !navmap[currentNode.x, currentNode.y - 1].marked)
      currentCount = OpenAreaSize(navmap[currentNode.x, currentNode.y - 1], currentCount, maxCount);
    if (WithinBounds(currentNode.x - 1, currentNode.y) && !navmap[currentNode.x - 1, currentNode.y].marked)
      currentCount = OpenAreaSize(navmap[currentNode.x - 1, currentNode.y], currentCount, maxCount);

    return currentCount;
  }

  public bool InsideMap(Vector3 location)
  {
    // Inclusive bounds in world units using integer half-sizes, so a width of 20 accepts x from
    // -10 to 10.
    return location.x >= -mapInfo.width / 2 && location.x <= mapInfo.width / 2 && location.y >= -mapInfo.height / 2 && location.y <= mapInfo.height / 2;
  }

  public bool WithinBounds(int x, int y)
  {
    return x >= 0 && x < mapInfo.width && y >= 0 && y < mapInfo.height;
  }

  public List<MapNode> WalkableNeighbors(MapNode node, float randomness = 0f)
  {
    nodeCollection.Clear();

    MapNode checkNode;
    int x, y;
    for (int i = 0; i < cardinalDirections.Length; i++)
    {
      x = node.x + (int)cardinalDirections[i].x;
      y = node.y + (int)cardinalDirections[i].y;

      if (!WithinBounds(x, y))
        continue;

      checkNode = navmap[x, y];
      // Each open neighbour is dropped with probability randomness, which makes paths from GetPath
      // vary between calls.
      if (checkNode.blocking || (randomness > 0f && Random.value < randomness))
        continue;

      nodeCollection.Add(checkNode);
    }
    return nodeCollection;
  }

  /// <summary>
  /// A* search with unit step cost and a Manhattan-distance heuristic. It returns the path in world
  /// coordinates, start cell excluded and end cell included. The list is empty when either end is
  /// outside the grid, when the goal can't be reached, or when start and end share a cell.
  /// </summary>
  public List<Vector3> GetPath(Vector3 start, Vector3 end, float pathRandomness = 0f, bool showPath = false)
  {
    // setup
    ResetNavMap();
    path.Clear();

    int Xs = (int)OffsetVector(start, true).x;
    int Ys = (int)OffsetVector(start, true).y;
    int Xf = (int)OffsetVector(end, true).x;
    int Yf = (int)OffsetVector(end, true).y;

    if (navmap == null || !WithinBounds(Xs, Ys) || !WithinBounds(Xf, Yf))
      return path;

    MapNode startNode = navmap[Xs, Ys];
    MapNode endNode = navmap[Xf, Yf];
    MapNode currentNode = startNode;
    currentNode.g = 0;
    currentNode.h = Mathf.Abs(endNode.x - currentNode.x) + Mathf.Abs(endNode.y - currentNode.y);
    currentNode.f = currentNode.g + currentNode.h;

    closedSet.Clear();
    openSet.Clear();
    openSet.Add(currentNode);

    List<MapNode> neighbors;
    MapNode neighbor;
    while (openSet.Count > 0)
    {
      currentNode = null;
      // Linear scan for the lowest f; ties keep the first node met in the HashSet's iteration
      // order.
      foreach (MapNode checkNode in openSet)
      {
        if (currentNode == null)
          currentNode = checkNode;
        if (checkNode.f < currentNode.f)
          currentNode = checkNode;
      }

      closedSet.Add(currentNode);
      openSet.Remove(currentNode);
      if (currentNode == endNode)
        break;

      // The shared neighbour list is fully consumed before the next call clears it.
      neighbors = WalkableNeighbors(currentNode, pathRandomness);
      for (int i = 0; i < neighbors.Count; i++)
      {
        neighbor = neighbors[i];
        if (closedSet.Contains(neighbor))
          continue;

        int tentative_gScore = currentNode.g + 1;
        if (!openSet.Contains(neighbor))
        {
          neighbor.g = tentative_gScore;
          neighbor.h = Mathf.Abs(endNode.x - neighbor.x) + Mathf.Abs(endNode.y - neighbor.y);
          neighbor.f = neighbor.g + neighbor.h;
          neighbor.parent = currentNode;
          openSet.Add(neighbor);
        }
        else if (tentative_gScore < neighbor.g)
        {
          neighbor.g = tentative_gScore;
          neighbor.f = neighbor.g + neighbor.h;
          neighbor.parent = currentNode;
        }
      }
    }

    // If the open set ran out, currentNode is the last node closed rather than the goal.
    if (currentNode != endNode)
      return path;

    while (currentNode != startNode)
    {
      var position = new Vector3(currentNode.x, currentNode.y, 0f);
      position = OffsetVector(position, false);
      // Following parent links walks from end to start, so inserting at the front yields
      // start-to-end order.
      path.Insert(0, position);

      currentNode = currentNode.parent;
    }

    // show path
    if (showPath)
      StartCoroutine("ShowPath", path);

    return path;
  }

  /// <summary>
  /// Draws a red cross half a unit wide at world coordinates, visible for half a second in the
  /// Scene view.
  /// </summary>
  void DrawBoxAtCoordinates(int x, int y)
  {
    var origin = new Vector3(x, y);
    Debug.DrawLine(origin + new Vector3(-.25f, -.25f), origin + new Vector3(.25f, .25f), Color.red, .5f, false);
    Debug.DrawLine(origin + new Vector3(-.25f, .25f), origin + new Vector3(.25f, -.25f), Color.red, .5f, false);
  }

  IEnumerator ShowPath(List<Vector3> path)
  {
    WaitForSeconds showPathWait = new WaitForSeconds(.05f);
    // Reveals the path one cell every 0.05 seconds.
    for (int i = 0; i < path.Count(); i++)
    {
      DrawBoxAtCoordinates((int)path[i].x, (int)path[i].y);
      yield return showPathWait;
    }
  }

  /// <summary>
  /// Called every frame while showBlockers is set; subtracting half the size turns grid indices
  /// back into world positions.
  /// </summary>
  void ShowNavmap()
  {
    MapNode node;
    for (int x = 0; x < mapInfo.width; x++)
    {
      for (int y = 0; y < mapInfo.height; y++)
      {
        node = navmap[x, y];
        if (node != null && node.blocking)
          DrawBoxAtCoordinates(node.x - mapInfo.width / 2, node.y - mapInfo.height / 2);
      }
    }
  }

  #endregion navmap

  public Dictionary<string, object> ToDictionary() { return ToDictionary(mapInfo); }

  public static Dictionary<string, object> ToDictionary(MapInfo mapInfo) { return mapInfo.ToDictionary(); }

  public static MapInfo FromDictionary(Dictionary<string, object> dictionary) { return MapInfo.FromDictionary(dictionary); }
}
