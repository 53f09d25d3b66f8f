using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Runs the round: spawns the round's position, then alternates the player's (white) turns and the
/// engine's (black) replies over UCI, and raises the events that the trinkets hook into.
/// </summary>
public class GameHandler : MonoBehaviour
{
    public static event System.Func<string, string> RoundStartTrigger;
    public static event System.Func<string, string> BlackTurnTrigger;
    // Takes the FEN and the engine's best move for white ("e2e4").
    public static event System.Func<string, string, string> WhiteTurnTrigger;
    public static event System.Action GetSpecialMovesTrigger;
    // Fires before the piece moves, with squares in lower case ("e2").
    public static event System.Action<string, string, PieceInfo> PieceMovedTrigger;

    public List<string> TrinketInv = new List<string>();
    public string FEN = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
    public int Seed;
    public System.Random r;
    public int randomCount;
    // The engine's Skill Level for black's moves.
    public int BlackLevel = 1;
    public int SearchDepth = 8;
    public int Coins;
    public string CoinDisplay = "0";
    public int FullMoves = 1;
    public string Phase = "";
    public bool PlayWhite = true;
    public bool Spectate = false;
    public string WhiteTurn = "b";
    public string EnginePath = "/usr/games/fairy-stockfish";
    public GameEventsHandler gameEventsHandler;
    public GameObject PiecePrefab;
    public GameObject LegalMovePrefab;

    // FEN letters, the PieceNames that the scripts compare, and the coins that each piece is worth.
    static readonly Dictionary<char, (string name, int value)> Pieces = new Dictionary<char, (string, int)>
    {
        { 'P', ("Pawn", 1) }, { 'N', ("Knight", 3) }, { 'B', ("Bishop", 3) }, { 'R', ("Rook", 5) },
        { 'Q', ("Queen", 9) }, { 'K', ("King", 0) }, { 'A', ("Amazon", 12) }, { 'Z', ("DragonBishop", 5) },
        { 'H', ("Archbishop", 7) }, { 'C', ("CamelKnight", 3) }, { 'V', ("VanquishedKnight", 3) },
        { 'M', ("Sergeant", 2) }, { 'S', ("SuperPawn", 2) }, { 'F', ("Ferz", 2) }, { 'E', ("Elephant", 2) },
        { 'W', ("Wazir", 2) }
    };
    // Each castling right with the rook it needs; its king stands on the e-file of that rank.
    static readonly Dictionary<char, string> CastlingRooks = new Dictionary<char, string> { { 'K', "h1" }, { 'Q', "a1" }, { 'k', "h8" }, { 'q', "a8" } };

    System.Diagnostics.Process engine;
    List<string> legalMoves = new List<string>();
    string enPassant = "-";

    void Start()
    {
        r = new System.Random(Seed);
        engine = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(EnginePath) { RedirectStandardInput = true, RedirectStandardOutput = true });
        Engine("uci", "uciok");
        Engine($"setoption name VariantPath value {Path.Combine(System.AppContext.BaseDirectory, "variants.ini")}\nsetoption name UCI_Variant value trinkets\nisready", "readyok");
        StartCoroutine(StartRound());
    }

    void OnApplicationQuit()
    {
        engine.Kill();
    }

    IEnumerator StartRound()
    {
        // One frame on, every behaviour's Start has run (GameEventsHandler subscribes in its own).
        yield return null;
        string fen = RoundsFENSetup.Rounds[1][1];
        if (string.IsNullOrEmpty(fen)) fen = FEN;
        FEN = RoundStartTrigger?.Invoke(fen) ?? fen;
        string[] fields = FEN.Split(' ');
        FullMoves = int.Parse(fields[5]);
        enPassant = fields[3];
        string[] ranks = fields[0].Split('/');
        for (int i = 0; i < 8; i++)
        {
            int file = 0;
            foreach (char c in ranks[i])
            {
                if (char.IsDigit(c)) file += c - '0';
                else addPiece(Tile($"{(char)('a' + file++)}{8 - i}"), c.ToString());
            }
        }
        Phase = "Game";
        WhiteTurnStart();
    }

    void WhiteTurnStart()
    {
        FEN = BoardFEN("w");
        string bestMove = BestMove(20);
        // With no legal move the game stops here.
        if (bestMove == "(none)") return;
        // A trigger that returns null (a Holy_Light conversion) means: rebuild the FEN from the board.
        FEN = WhiteTurnTrigger?.Invoke(FEN, bestMove) ?? BoardFEN("w");
        foreach (PieceInfo piece in GameObject.Find("/Pieces").GetComponentsInChildren<PieceInfo>()) piece.AvailibleMoves.Clear();
        gameEventsHandler.specialMoveList.Clear();
        legalMoves = Engine($"position fen {FEN}\ngo perft 1", "Nodes searched")
            .Where(line => Regex.IsMatch(line, "^[a-h][1-8][a-h][1-8][a-z]?:")).Select(line => line.Split(':')[0]).ToList();
        foreach (string move in legalMoves)
        {
            List<TileInfo> moves = Tile(move.Substring(0, 2)).PieceOccupied.AvailibleMoves;
            TileInfo target = Tile(move.Substring(2, 2));
            if (!moves.Contains(target)) moves.Add(target);
        }
        GetSpecialMovesTrigger?.Invoke();
        WhiteTurn = "w";
    }

    IEnumerator BlackTurn()
    {
        // The move's tween and the trinkets' delayed effects finish before the engine sees the board.
        yield return new WaitForSeconds(1.5f);
        FEN = BoardFEN("b");
        FEN = BlackTurnTrigger?.Invoke(FEN) ?? BoardFEN("b");
        string bestMove = BestMove(BlackLevel);
        if (bestMove == "(none)") yield break;
        PlayMove(bestMove, false);
        FullMoves++;
        yield return new WaitForSeconds(1.5f);
        WhiteTurnStart();
    }

    public void DisplayLegalMoves(TileInfo tile)
    {
        foreach (TileInfo target in tile.PieceOccupied.AvailibleMoves)
        {
            target.LegalDisplay = Instantiate(LegalMovePrefab);
            target.LegalDisplay.transform.position = target.transform.position + new Vector3(0, 0.076f, 0);
        }
    }

    public void HideLegalMoves()
    {
        foreach (TileInfo tile in GameObject.Find("/Board").GetComponentsInChildren<TileInfo>())
        {
            if (tile.LegalDisplay != null) Destroy(tile.LegalDisplay);
            tile.LegalDisplay = null;
        }
    }

    /// <summary>
    /// Plays the player's move ("e2e4", "e7e8q"), then hands the turn to black.
    /// </summary>
    public void RegisterPlayerMove(string move)
    {
        // A move of the trinkets' isn't sent to the engine: the board plays it.
        bool special = gameEventsHandler.specialMoveList.Any(entry => entry.Key == move);
        // A promotion letter that the engine doesn't list for the move (a Sergeant on rank 8) is dropped.
        if (!special && move.Length > 4 && !legalMoves.Contains(move)) move = move.Substring(0, 4);
        PlayMove(move, special);
        WhiteTurn = "b";
        StartCoroutine(BlackTurn());
    }

    void PlayMove(string move, bool special)
    {
        string from = move.Substring(0, 2), to = move.Substring(2, 2);
        TileInfo toTile = Tile(to);
        PieceInfo piece = Tile(from).PieceOccupied, target = toTile.PieceOccupied;
        bool castle = piece.PieceName == "King" && System.Math.Abs(from[0] - to[0]) == 2;
        bool enPassantCapture = piece.PieceName == "Pawn" && from[0] != to[0] && target == null;
        bool capture = enPassantCapture || (target != null && target.isWhite != piece.isWhite);
        string sound = move.Length > 4 ? "promote" : castle ? "castle" : capture ? "capture" : !special && Check(move) ? "check" : "move";
        PieceMovedTrigger?.Invoke(from, to, piece);
        if (castle) Tile($"{(to[0] == 'g' ? 'h' : 'a')}{to[1]}").PieceOccupied.MovePieceToTile($"{(to[0] == 'g' ? 'f' : 'd')}{to[1]}");
        if (enPassantCapture) Destroy(Tile($"{to[0]}{from[1]}").PieceOccupied.gameObject);
        piece.MovePieceToTile(to);
        piece.PlaySFX(sound);
        enPassant = piece.PieceName == "Pawn" && System.Math.Abs(from[1] - to[1]) == 2 ? $"{from[0]}{(char)((from[1] + to[1]) / 2)}" : "-";
        if (move.Length > 4)
        {
            Destroy(piece.gameObject);
            addPiece(toTile, piece.isWhite ? move.Substring(4).ToUpper() : move.Substring(4));
        }
        updateCoinDisplay();
    }

    /// <summary>
    /// Spawns the piece of that letter under /Pieces, registered on the tile at once; upper case is white.
    /// </summary>
    public void addPiece(TileInfo tile, string letter)
    {
        GameObject obj = Instantiate(PiecePrefab);
        obj.transform.parent = GameObject.Find("/Pieces").transform;
        obj.transform.position = tile.transform.position + new Vector3(0, 0.075f, 0);
        PieceInfo piece = obj.GetComponent<PieceInfo>();
        (piece.PieceName, piece.value) = Pieces[char.ToUpper(letter[0])];
        obj.name = piece.PieceName;
        piece.isWhite = char.IsUpper(letter[0]);
        piece.CurrentTile = tile;
        tile.PieceOccupied = piece;
    }

    public void updateCoinDisplay()
    {
        CoinDisplay = Coins.ToString();
    }

    TileInfo Tile(string square)
    {
        return GameObject.Find("/Board/" + square.ToUpper()).GetComponent<TileInfo>();
    }

    /// <summary>
    /// The FEN of the board as the tiles hold it. A castling right stays only while its king and rook
    /// stand on their start squares: the engine crashes on a right without its rook.
    /// </summary>
    string BoardFEN(string side)
    {
        string placement = "";
        for (int rank = 8; rank >= 1; rank--)
        {
            int empty = 0;
            for (char file = 'a'; file <= 'h'; file++)
            {
                PieceInfo piece = Tile($"{file}{rank}").PieceOccupied;
                if (piece == null) { empty++; continue; }
                if (empty > 0) placement += empty;
                empty = 0;
                char letter = Pieces.First(entry => entry.Value.name == piece.PieceName).Key;
                placement += piece.isWhite ? letter : char.ToLower(letter);
            }
            if (empty > 0) placement += empty;
            if (rank > 1) placement += "/";
        }
        string castling = string.Concat(FEN.Split(' ')[2].Where(right => CastlingRooks.ContainsKey(right)
            && Stands("e" + CastlingRooks[right][1], "King", char.IsUpper(right)) && Stands(CastlingRooks[right], "Rook", char.IsUpper(right))));
        return $"{placement} {side} {(castling == "" ? "-" : castling)} {enPassant} 0 {FullMoves}";
    }

    bool Stands(string square, string pieceName, bool white)
    {
        PieceInfo piece = Tile(square).PieceOccupied;
        return piece != null && piece.PieceName == pieceName && piece.isWhite == white;
    }

    string BestMove(int skillLevel)
    {
        return Engine($"setoption name Skill Level value {skillLevel}\nposition fen {FEN}\ngo depth {SearchDepth}", "bestmove").Last().Split(' ')[1];
    }

    // Whether the move gives check (the engine's Checkers line after it).
    bool Check(string move)
    {
        return Engine($"position fen {FEN} moves {move}\nd", "Checkers:").Last().Split(':')[1].Trim() != "";
    }

    // Sends UCI commands and reads the engine's lines up to the one that starts with `until`.
    List<string> Engine(string commands, string until)
    {
        engine.StandardInput.WriteLine(commands);
        engine.StandardInput.Flush();
        List<string> lines = new List<string>();
        string line;
        while ((line = engine.StandardOutput.ReadLine()) != null)
        {
            lines.Add(line);
            if (line.StartsWith(until)) break;
        }
        return lines;
    }
}
