/*
 * A board piece keeps a two-way link with the tile it stands on, through the piece's CurrentTile
 * and that tile's PieceOccupied. Start builds the sound lookup, and when doAutoAssign is set, Init
 * finds the tile below by a downward raycast and snaps the piece onto it. MovePieceToTile clears
 * the old tile, destroys any piece on the target, relinks both sides and then tweens the piece
 * into place over one second.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
public class PieceInfo : MonoBehaviour
{
    public TileInfo CurrentTile;
    public string PieceName;
    public bool isWhite;
    public bool doAutoAssign;

    AudioSource SFX;

    public List<TileInfo> AvailibleMoves = new List<TileInfo>();

    public AudioClip moveSelf;
    public AudioClip moveCapture;
    public AudioClip moveCheck;
    public AudioClip moveCastle;
    public AudioClip movePromote;

    public int value;
    private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    void Start()
    {
        clips.Add("move", moveSelf);
        clips.Add("check", moveCheck);
        clips.Add("castle", moveCastle);
        clips.Add("capture", moveCapture);
        clips.Add("promote", movePromote);

        SFX = GetComponent<AudioSource>();

        if (doAutoAssign)
        Init();

    }

    public void Init()
    {
        if (CurrentTile == null)
        {
            GetTileForPiece();
        }

        if (CurrentTile != null)
            CurrentTile.PieceOccupied = this;
    }

    public void PlaySFX(string option)
    {
        SFX.clip = clips.GetValueOrDefault(option);
        SFX.Play();
        Debug.Log("Playing " + option + ".mp3");
    }

    public void GetTileForPiece()
    {
        // Returns early so a piece that already has a tile is not cast for or moved again.
        if (CurrentTile != null) return;

        // The ray starts 0.2 units above the piece and goes straight down with no layer mask, so
        // the first collider below is taken as the tile.
        Vector3 origin = transform.position + new Vector3(0, 0.2f, 0);
        RaycastHit hit;
        if (Physics.Raycast(origin, Vector3.down, out hit, Mathf.Infinity))
        {
            CurrentTile = hit.collider.GetComponent<TileInfo>();
            hit.collider.GetComponent<TileInfo>().PieceOccupied = this;
            transform.position = (CurrentTile).transform.position + new Vector3(0,0.075f,0); // Snap piece to middle of tiles
        }
    }

    public void MovePieceToTile(string TileName)
    {
        // Tiles are found by path under the root Board object with an upper-case name, so "e4"
        // resolves to /Board/E4.
        TileInfo tile2 = GameObject.Find("/Board/" + TileName.ToUpper()).GetComponent<TileInfo>();

        // The old tile is emptied first so that no tile still points at this piece after it
        // leaves.
        if (CurrentTile != null)
            CurrentTile.PieceOccupied = null;

        if (tile2.PieceOccupied != null)
        {
            Debug.Log(PieceName + " on " + CurrentTile?.name + " takes " + tile2.PieceOccupied.PieceName + " on " + tile2.name);
            // The captured piece's whole object is destroyed, and the target tile is then
            // overwritten with this piece.
            Destroy(tile2.PieceOccupied.gameObject);
        }

        tile2.PieceOccupied = this;

        CurrentTile = tile2;

        // The tile links are already updated above, so game logic sees the new square while DOMove
        // is still animating.
        transform.DOMove(tile2.transform.position + new Vector3(0, 0.075f, 0), 1);

    }

}
