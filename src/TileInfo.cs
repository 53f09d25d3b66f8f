using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A board square under /Board, named by its coordinate (A1 to H8): the piece on it, its move
/// highlight and its neighbours.
/// </summary>
public class TileInfo : MonoBehaviour
{
    public PieceInfo PieceOccupied;
    // The highlight object while the square is a legal target, null when none.
    public GameObject LegalDisplay;
    public TileInfo MiddleRight;
    public List<TileInfo> AdjacentTiles = new List<TileInfo>();

    void Start()
    {
        // Neighbours are found from the tile's own name; squares off the board are not found.
        for (int file = -1; file <= 1; file++)
        {
            for (int rank = -1; rank <= 1; rank++)
            {
                TileInfo tile = Find(file, rank);
                if (tile != null && (file != 0 || rank != 0)) AdjacentTiles.Add(tile);
            }
        }
        MiddleRight = Find(1, 0);
    }

    TileInfo Find(int file, int rank)
    {
        GameObject tile = GameObject.Find($"/Board/{(char)(name[0] + file)}{(char)(name[1] + rank)}");
        return tile == null ? null : tile.GetComponent<TileInfo>();
    }
}
