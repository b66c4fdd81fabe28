/*
 * For a tile set named by commonName, holds sixteen TileCornerPiece slots named by their position
 * in a group of tiles. Each slot gives a tile object and whether that tile is flipped on either
 * axis or rotated.
 */
using UnityEngine;

public class TileCorners : MonoBehaviour
{
    public string commonName;

    public TileCornerPiece single;
    public TileCornerPiece topLeft;
    public TileCornerPiece topCenter;
    public TileCornerPiece topRight;
    public TileCornerPiece topSingle;
    public TileCornerPiece leftCenter;
    public TileCornerPiece center;
    public TileCornerPiece rightCenter;
    public TileCornerPiece singleCenterV;
    public TileCornerPiece leftSingle;
    public TileCornerPiece bottomLeft;
    public TileCornerPiece bottomCenter;
    public TileCornerPiece bottomRight;
    public TileCornerPiece bottomSingle;
    public TileCornerPiece rightSingle;
    public TileCornerPiece singleCenterH;

    /// <summary>
    /// Calls UpdateSelf with updateNeighbors set to true.
    /// </summary>
    public void UpdateLayout()
    {
        UpdateSelf(true);
    }

    public void UpdateSelf(bool updateNeighbors = false)
    {
    }

    /// <summary>
    /// Serializable, so each piece's tile and flags can be set as nested fields in the Inspector.
    /// </summary>
    [System.Serializable]
    public class TileCornerPiece
    {
        public GameObject tile;
        public bool flipX;
        public bool flipY;
        public bool rotate;
    }
}
