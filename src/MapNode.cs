/*
 * Plain data for one grid cell: coordinates, blocking and keep-clear flags, a parent link, three
 * integer scores and a mark flag.
 */
using UnityEngine;

public class MapNode
{
    public int x;
    public int y;
    public bool blocking;
    public bool keepClear;
    public MapNode parent;

    public int g;
    public int h;
    public int f;

    public bool marked;
}
