/*
 * Applies the effects of collected trinkets to a chess game by subscribing to GameHandler's static
 * events. At round start the FEN string goes through a fixed chain of rewrites, each of which
 * swaps piece letters in the placement field for variant pieces. On turns and moves the handlers
 * work on scene objects found under "/Board" and "/Pieces": they arm one-move explosion effects,
 * spawn pieces, award coins and show best-move markers. Every effect applies only when
 * gameHandler.TrinketInv holds the trinket's name, and several grow with the number of copies
 * held. Every draw from gameHandler.r is followed by an increment of gameHandler.randomCount.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Expects gameHandler, sfx, the two clips and both prefabs to be assigned, because the handlers
/// use them without null checks.
/// </summary>
public class GameEventsHandler : MonoBehaviour
{
    public GameHandler gameHandler;
    /// <summary>
    /// Each key is an origin square followed by a destination square, both lowercase (for example
    /// "e2e4" or "c4f4"), and each value is the trinket name that grants the move. Entries are
    /// appended on every GetSpecialMoves call and are never removed here.
    /// </summary>
    public List<KeyValuePair<string, string>> specialMoveList = new List<KeyValuePair<string, string>>();
    /// <summary>
    /// Holds the two marker objects that Anal_Beads creates. The list is emptied when those markers
    /// are destroyed.
    /// </summary>
    public List<GameObject> BestMove = new List<GameObject>();
    /// <summary>
    /// Both flags are one-move triggers. Minefield_Init or ICBM_Init sets them at the start of
    /// White's turn, and the next OnPieceMoves call clears them, whether or not an explosion then
    /// happens.
    /// </summary>
    public bool ExplosiveQueen, MinefieldActive;
    /// <summary>
    /// WazirCount gains two for each Wazir_Upgrade copy at every round start and loses one for each
    /// Wazir spawned, so unused charges carry over. Royal_Affair_Count counts consecutive moves
    /// that end with a white queen or Amazon next to the white king.
    /// </summary>
    public int WazirCount, Royal_Affair_Count;
    public AudioSource sfx;
    /// <summary>
    /// Latches once the Amazon bonus has been applied, so BlackLevel is raised only once for the
    /// life of this component.
    /// </summary>
    public bool AmazonSkill;
    public AudioClip MinefieldNotification, ICBMNotification;
    public GameObject BestMovePrefab, ExplosionPrefab;
    /// <summary>
    /// The triggers are static, so the handlers are attached to the event fields rather than to a
    /// particular GameHandler instance.
    /// </summary>
    private void Start()
    {
        GameHandler.RoundStartTrigger += OnRoundStart;
        GameHandler.BlackTurnTrigger += OnBlackTurn;
        GameHandler.WhiteTurnTrigger += OnWhiteTurn;
        GameHandler.GetSpecialMovesTrigger += GetSpecialMoves;
        GameHandler.PieceMovedTrigger += OnPieceMoves;
    }
    /// <summary>
    /// Detaching matters because static events outlive this component. Without it, a destroyed
    /// handler would still be invoked on the next round, turn or move.
    /// </summary>
    private void OnDestroy()
    {
        GameHandler.RoundStartTrigger -= OnRoundStart;
        GameHandler.BlackTurnTrigger -= OnBlackTurn;
        GameHandler.WhiteTurnTrigger -= OnWhiteTurn;
        GameHandler.GetSpecialMovesTrigger -= GetSpecialMoves;
        GameHandler.PieceMovedTrigger -= OnPieceMoves;
    }
    /// <summary>
    /// The order of the rewrites matters. Amazon runs before Ferz_Curse, so a queen already turned
    /// into "A" is not cursed. From_Desert runs before Double_Trouble, so Double_Trouble can see
    /// its "C". Field_Promotion runs before Super_Pawnian, so pawns already marked "M" are not
    /// counted again. Each step takes the previous FEN and returns the rewritten one.
    /// </summary>
    private string OnRoundStart(string fen)
    {
        Init_Wazir();
        fen = Amazon(fen);
        fen = Dragon_Egg(fen);
        fen = Holy_Light(fen, false);
        fen = From_Desert(fen);
        fen = Double_Trouble(fen);
        fen = Field_Promotion(fen);
        fen = Super_Pawnian(fen);
        fen = Ferz_Curse(fen);
        fen = The_Senate(fen);
        // With at least one Amazon copy, the first round start raises BlackLevel by three. Later
        // rounds skip this because AmazonSkill stays true.
        if (!AmazonSkill && gameHandler.TrinketInv.Contains("Amazon"))
        {
            AmazonSkill = true;
            gameHandler.BlackLevel += 3;
        }
        return fen;
    }
    /// <summary>
    /// Minefield and ICBM are rolled anew at the start of every White turn. Holy_Light runs last
    /// and can return null instead of a FEN, and that null is what this handler hands back.
    /// </summary>
    private string OnWhiteTurn(string fen, string bm)
    {
        Minefield_Init();
        ICBM_Init();
        // bm is expected to hold at least two squares such as "e2e4", because Anal_Beads indexes
        // the first two square matches when FullMoves is even.
        Anal_Beads(bm, false);
        fen = Holy_Light(fen, true);
        return fen;
    }
    private string OnBlackTurn(string fen)
    {
        // Holy_Light's conversion roll happens at the start of both White's and Black's turns, so
        // a Dragon Bishop gets two chances per full move.
        fen = Holy_Light(fen, true);
        return fen;
    }
    /// <summary>
    /// Adds nothing to a return value. Both helpers write straight into the pieces' AvailibleMoves
    /// lists and into specialMoveList.
    /// </summary>
    private void GetSpecialMoves()
    {
        AddIlVanticanoSpecialMove();
        AddWazirSpecialMove();
    }
    /// <summary>
    /// The move hooks run once per moved piece, with no check on its colour. ICBM is handled before
    /// Minefield. Anal_Beads is called with Bypass set to true, so any best-move markers are
    /// cleared after every move.
    /// </summary>
    private void OnPieceMoves(string from, string to, PieceInfo piece)
    {
        Wazir_Upgrade(from, to, piece);
        IlVanticano(from, to, piece);
        ICBM(to, piece);
        Minefield(to, piece);
        Royal_Affair();
        Anal_Beads(null, true);
    }
    /// <summary>
    /// Turns white bishops ("B") into Dragon Bishops ("Z") in the placement field. When the copies
    /// outnumber the bishops, every bishop converts. Otherwise, random bishops are picked.
    /// </summary>
    private string Dragon_Egg(string fen)
    {
        string TrinketID = "Dragon_Egg";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            var BishopPattern = new Regex("B");
            var PawnPattern = new Regex("P");
            const string Bishop = "B";
            const string Pawn = "P";
            const string DragonBishop = "Z";
            bool ContainsDragonEgg(string trinket) => trinket == TrinketID;
            int Count = gameHandler.TrinketInv.FindAll(ContainsDragonEgg).Count;
            string[] _temparr = fen.Split(' ');
            // Rebuilds the five FEN fields after the placement field. The FEN must therefore have
            // at least six space-separated fields, or the indexing throws; the same rebuild is
            // used by every round-start rewrite below.
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            string[] pieceArr = _pieceString.Select(c => c.ToString()).ToArray();
            var BishopMatches = BishopPattern.Matches(_pieceString).Count;
            var PawnMatches = PawnPattern.Matches(_pieceString).Count;
            List<int> indexList = new List<int>();
            // If Count is greater than the number of bishops, every "B" is replaced at once. This
            // branch is also taken when there are no bishops at all, since Count is at least one
            // here.
            if (Count > BishopMatches)
            {
                _pieceString = _pieceString.Replace(Bishop, DragonBishop);
                // Count now holds the copies left over after every bishop is converted. Example:
                // three copies and two bishops leave Count at one.
                Count -= BishopMatches;
                // If Holy_Light is absent and more than the pawn count of copies are left over,
                // every "K" also becomes "Z", which removes the white king from the placement.
                if (!gameHandler.TrinketInv.Contains("Holy_Light") && Count > PawnMatches) {
                    _pieceString = _pieceString.Replace("K", DragonBishop);
                }
                pieceArr = _pieceString.Select(c => c.ToString()).ToArray();
                for (int i = 0; i < pieceArr.Length; i++) if (pieceArr[i] == Pawn) indexList.Add(i);
            }
            else
            {
                // This branch runs only when the bishop count is at least Count, so indexList is
                // never empty here.
                for (int i=0; i < pieceArr.Length; i++) if (pieceArr[i] == Bishop) indexList.Add(i);
                // Picks are drawn with replacement, so repeated hits on one index convert fewer
                // bishops than Count. Example: two copies and two bishops, where both draws land
                // on the same bishop, convert only one.
                for (int i = 1; i <= Count; i++) { //For number of Dragon_Egg Trinkets
                    var entry = indexList[gameHandler.r.Next(0, indexList.Count)];
                    gameHandler.randomCount++;
                    pieceArr[entry] = DragonBishop;
                }
            }
            fen = $"{string.Join("", pieceArr)}{_tempStr}";
            return fen;
        }
        return fen;
    }
    /// <summary>
    /// Has two modes. With mode false (round start), it puts a "K" back into a placement that lacks
    /// one. With mode true (turn start), each copy gets a 20% roll to turn one white Dragon Bishop
    /// into an Archbishop ("H").
    /// </summary>
    private string Holy_Light(string fen, bool mode)
    {
        string TrinketID = "Holy_Light";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            const string DragonBishop = "Z";
            const string Archbishop = "H";
            bool ContainsHolyLight(string trinket) => trinket == TrinketID;
            int Count = gameHandler.TrinketInv.FindAll(ContainsHolyLight).Count;
            string[] _temparr = fen.Split(' ');
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            // The placement string only tells whether a "Z" exists. The piece that is actually
            // changed is chosen among the live scene objects named "DragonBishop".
            if (_pieceString.Contains(DragonBishop) & mode) {
                for (int i = 1; i <= Count; i++) //For number of Holy_Light Trinkets 
                {
                    // r.Next(1, 101) yields 1 to 100, so "rand <= 20" succeeds with a chance of 20
                    // in 100 for each copy. The loop stops at the first success, so at most one
                    // piece converts per call.
                    var rand = gameHandler.r.Next(1, 101);
                    gameHandler.randomCount++;
                    if (rand <= 20)
                    {
                        // Only white Dragon Bishops are gathered, then one of them is picked at
                        // random, and the new Archbishop is placed on the tile that piece
                        // occupied.
                        var foundPieces = GameObject.Find("/Pieces").GetComponentsInChildren<PieceInfo>();
                        List<PieceInfo> pieceList = new List<PieceInfo>();
                        foreach (PieceInfo Piece in foundPieces) { if (Piece.PieceName == "DragonBishop" && Piece.isWhite) { pieceList.Add(Piece);  } }
                        foundPieces = pieceList.ToArray();
                        int randIndex = gameHandler.r.Next(0, foundPieces.Length);
                        gameHandler.randomCount++;
                        PieceInfo ChosenPiece = foundPieces[randIndex];
                        TileInfo CurrentTile = ChosenPiece.CurrentTile;
                        gameHandler.addPiece(CurrentTile, Archbishop);
                        Destroy(ChosenPiece.gameObject);
                        // Returns null instead of a FEN once a piece has been swapped in the
                        // scene. OnWhiteTurn and OnBlackTurn pass this null straight back to their
                        // trigger.
                        return null;
                    }
                }
            } else if (!mode && !_pieceString.Contains("K")) {
                string[] charList = _pieceString.Select(c => c.ToString()).ToArray();
                // Index Length - 6 is the sixth character from the end. When the last rank is
                // written as eight single letters, that is its third square, the c-file; for
                // "RNBQKBNR" the bishop there is overwritten by "K".
                charList[charList.Length - 1 - 5] = "K";
                fen = string.Join("", charList) + _tempStr;
            }
        }
        return fen;
    }
    /// <summary>
    /// Turns white knights ("N") into Camel Knights ("C"), one for each copy, up to the number of
    /// knights present.
    /// </summary>
    private string From_Desert(string fen)
    {
        string TrinketID = "From_Desert";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            const string Knight = "N";
            const string CamelKnight = "C";
            var KnightPattern = new Regex(Knight);
            bool ContainsFromDesert(string trinket) => trinket == TrinketID;
            int Count = gameHandler.TrinketInv.FindAll(ContainsFromDesert).Count;
            Debug.Log(Count);
            string[] _temparr = fen.Split(' ');
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            if (_pieceString.Contains(Knight))
            {
                var pieceArr = _pieceString.Select(c => c.ToString()).ToArray();
                var NumOfKnightMatch = KnightPattern.Matches(_pieceString).Count;
                // Capping Count at the number of knights keeps indexList[i-1] within range.
                if (Count > NumOfKnightMatch) Count = NumOfKnightMatch;
                List<int> indexList = new List<int>();
                for (int i = 0; i < pieceArr.Length; i++) if (pieceArr[i] == Knight) indexList.Add(i);
                // The choice is not random: knights convert in string order. The placement lists
                // rank 8 first and reads left to right within a rank, so with one copy and a back
                // rank of "RNBQKBNR" the b-file knight is picked.
                for (int i = 1; i <= Count; i++) { //For number of From_Desert Trinkets
                    var entry = indexList[i-1];
                    pieceArr[entry] = CamelKnight;
                }
                fen = $"{string.Join("", pieceArr)}{_tempStr}";
                return fen;
            }
        }
        return fen;
    }
    /// <summary>
    /// When the placement holds both a plain and a Camel Knight, every "N" and every "C" becomes a
    /// Vanquished Knight ("V"). Because From_Desert runs first, one From_Desert copy with two
    /// knights ends up with both as "V".
    /// </summary>
    private string Double_Trouble(string fen)
    {
        string TrinketID = "Double_Trouble";
        if(gameHandler.TrinketInv.Contains(TrinketID))
        {
            const string Knight = "N";
            const string CamelKnight = "C";
            const string VanquishedKnight = "V";
            string[] _temparr = fen.Split(' ');
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            if (_pieceString.Contains(Knight) && _pieceString.Contains(CamelKnight))
            {
                _pieceString = _pieceString.Replace(Knight, VanquishedKnight);
                _pieceString = _pieceString.Replace(CamelKnight, VanquishedKnight);
                fen = _pieceString + _tempStr;
                return fen;
            }
        }
        return fen;
    }
    /// <summary>
    /// Turns white pawns into promoted pawns ("M"). The first copy is spent on a fixed square if a
    /// pawn stands there, and the rest go to random pawns.
    /// </summary>
    private string Field_Promotion(string fen)
    {
        string TrinketID = "Field_Promotion";
        if(gameHandler.TrinketInv.Contains(TrinketID))
        {
            const string Pawn = "P";
            var PawnPattern = new Regex(Pawn);
            const string PromotedPawn = "M";
            bool ContainsFieldPromotion(string trinket) => trinket == TrinketID;
            int Count = gameHandler.TrinketInv.FindAll(ContainsFieldPromotion).Count;
            string[] _temparr = fen.Split(' ');
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            if (_pieceString.Contains(Pawn))
            {
                var pieceArr = _pieceString.Select(c => c.ToString()).ToArray();
                // Index Length - 13 counts back past the last rank's eight letters and its "/" to
                // the fifth letter of the rank before it. When both ranks are written as eight
                // letters, that is the e2 square, which is promoted first and costs one copy.
                if (_pieceString[_pieceString.Length - 1-12] == 'P') { pieceArr[pieceArr.Length - 1-12] = PromotedPawn; Count -= 1; }
                // The pawn count is taken from the string before the e2 change, while indexList
                // below is built from pieceArr after it, so the promoted e2 pawn is never picked
                // again.
                var NumOfPawnMatch = PawnPattern.Matches(_pieceString).Count;
                if (Count <= 0) { fen = $"{string.Join("", pieceArr)}{_tempStr}"; return fen; }
                // Capping Count at the pawn count bounds the number of draws. The draws are still
                // made with replacement, so repeated picks can convert fewer pawns than Count.
                if (Count > NumOfPawnMatch) Count = NumOfPawnMatch;
                List<int> indexList = new List<int>();
                for (int i = 0; i < pieceArr.Length; i++) if (pieceArr[i] == Pawn) indexList.Add(i);
                for (int i = 1; i <= Count; i++) //For number of Field_Promotion Trinkets
                {
                    var entry = indexList[gameHandler.r.Next(0, indexList.Count)];
                    gameHandler.randomCount++;
                    pieceArr[entry] = PromotedPawn;
                }
                fen = $"{string.Join("", pieceArr)}{_tempStr}";
                return fen;
            }
        }
        return fen;
    }
    /// <summary>
    /// Turns random white pawns into Super Pawns ("S"), one draw per copy, up to the number of
    /// pawns left after Field_Promotion. The draws are made with replacement, so repeats can
    /// convert fewer pawns.
    /// </summary>
    private string Super_Pawnian(string fen)
    {
        string TrinketID = "Super_Pawnian";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            const string Pawn = "P";
            const string SuperPawn = "S";
            var PawnPattern = new Regex(Pawn);
            bool ContainsSuperPawnian(string trinket) => trinket == TrinketID;
            int Count = gameHandler.TrinketInv.FindAll(ContainsSuperPawnian).Count;
            string[] _temparr = fen.Split(' ');
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            if (_pieceString.Contains(Pawn))
            {
                var pieceArr = _pieceString.Select(c => c.ToString()).ToArray();
                var NumOfPawnMatch = PawnPattern.Matches(_pieceString).Count;
                if (Count > NumOfPawnMatch) Count = NumOfPawnMatch;
                List<int> indexList = new List<int>();
                for (int i = 0; i < pieceArr.Length; i++) if (pieceArr[i] == Pawn) indexList.Add(i);
                for (int i = 1; i <= Count; i++) //For number of Super_Pawnian Trinkets
                {
                    var entry = indexList[gameHandler.r.Next(0, indexList.Count)];
                    gameHandler.randomCount++;
                    pieceArr[entry] = SuperPawn;
                }
                fen = $"{string.Join("", pieceArr)}{_tempStr}";
                return fen;
            }
        }
        return fen;
    }
    /// <summary>
    /// Turns a white queen ("Q") into an Amazon ("A"). It runs first in the round-start chain, so
    /// later steps already see the "A".
    /// </summary>
    private string Amazon(string fen)
    {
        string TrinketID = "Amazon";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            const string Queen = "Q";
            const string Amazon = "A";
            var QueenPattern = new Regex(Queen);
            bool ContainsAmazon(string trinket) => trinket == TrinketID;
            int Count = gameHandler.TrinketInv.FindAll(ContainsAmazon).Count;
            string[] _temparr = fen.Split(' ');
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            if (_pieceString.Contains(Queen))
            {
                var pieceArr = _pieceString.Select(c => c.ToString()).ToArray();
                var NumOfQueenMatch = QueenPattern.Matches(_pieceString).Count;
                if (Count > NumOfQueenMatch) Count = NumOfQueenMatch;
                List<int> indexList = new List<int>();
                for (int i = 0; i < pieceArr.Length; i++) if (pieceArr[i] == Queen) indexList.Add(i);
                // Every pass uses indexList[0], the first queen in string order, so at most one
                // queen becomes an Amazon however many copies are held.
                for (int i = 1; i <= Count; i++) //For number of Amazon Trinkets
                {
                    var entry = indexList[0];
                    gameHandler.randomCount++;
                    pieceArr[entry] = Amazon;
                }
                fen = $"{string.Join("", pieceArr)}{_tempStr}";
                return fen;
            }
        }
        return fen;
    }
    /// <summary>
    /// Turns every queen of both colours into a ferz, keeping the case, so "Q" becomes "F" and "q"
    /// becomes "f". Queens already made Amazons are left alone.
    /// </summary>
    private string Ferz_Curse(string fen)
    {
        string TrinketID = "Ferz_Curse";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            const string Queen = "Q";
            const string BlackQueen = "q";
            string[] _temparr = fen.Split(' ');
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            if (_pieceString.Contains(Queen) || _pieceString.Contains(BlackQueen))
            {
                var pieceArr = _pieceString.Select(c => c.ToString()).ToArray();
                List<int> indexList = new List<int>();
                for (int i = 0; i < pieceArr.Length; i++) if (pieceArr[i] == Queen || pieceArr[i] == BlackQueen) indexList.Add(i);
                foreach(int i in indexList) {
                    // A letter equal to its own upper case is a white piece, so the case of the
                    // new letter follows the colour of the old one.
                    pieceArr[i] = (pieceArr[i] == pieceArr[i].ToUpper()) ? "F" : "f";
                };
                fen = $"{string.Join("", pieceArr)}{_tempStr}";
                return fen;
            }
        }
        return fen;
    }
    /// <summary>
    /// Turns white rooks ("R") into Elephants ("E") in string order, one for each copy, up to the
    /// number of rooks. With one copy and a back rank of "RNBQKBNR", the a-file rook converts.
    /// </summary>
    private string The_Senate(string fen)
    {
        string TrinketID = "The_Senate";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            const string Rook = "R";
            const string Elephant = "E";
            var RookPattern = new Regex(Rook);
            bool ContainsTheSenate(string trinket) => trinket == TrinketID;
            int Count = gameHandler.TrinketInv.FindAll(ContainsTheSenate).Count;
            string[] _temparr = fen.Split(' ');
            string _tempStr = " " + _temparr[1] + " " + _temparr[2] + " " + _temparr[3] + " " + _temparr[4] + " " + _temparr[5];
            string _pieceString = _temparr[0];
            if (_pieceString.Contains(Rook))
            {
                var pieceArr = _pieceString.Select(c => c.ToString()).ToArray();
                var NumOfRookMatch = RookPattern.Matches(_pieceString).Count;
                if (Count > NumOfRookMatch) Count = NumOfRookMatch;
                List<int> indexList = new List<int>();
                for (int i = 0; i < pieceArr.Length; i++) if (pieceArr[i] == Rook) indexList.Add(i);
                for (int i = 1; i <= Count; i++) //For number of The_Senate Trinkets
                {
                    var entry = indexList[i-1];
                    pieceArr[entry] = Elephant;
                }
                Debug.Log(_tempStr);
                fen = $"{string.Join("", pieceArr)}{_tempStr}";
                return fen;
            }
        }
        return fen;
    }
    /// <summary>
    /// Runs at every round start and only ever adds charges. Example: two Wazir_Upgrade copies add
    /// four charges each round, on top of any unused ones.
    /// </summary>
    private void Init_Wazir()
    {
        string TrinketID = "Wazir_Upgrade";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            bool ContainsWazirUpgrade(string trinket) => trinket == TrinketID;
            int Upgrades = gameHandler.TrinketInv.FindAll(ContainsWazirUpgrade).Count();
            WazirCount += 2 * Upgrades;
        }
    }
    /// <summary>
    /// Gives each white pawn on rank 2 an extra two-square move to rank 4, and records that move as
    /// a Wazir_Upgrade special move.
    /// </summary>
    private void AddWazirSpecialMove()
    {
        string TrinketID = "Wazir_Upgrade";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            var Pawn = "P";
            var AllPieces = gameHandler.FEN.Split(' ')[0];
            // The ranks are separated by "/" and listed from rank 8 down, so index 6 is rank 2.
            // This requires the placement to have at least seven ranks.
            var whitePawns = AllPieces.Split('/')[6];
            var Files = "ABCDEFGH";
            var Ranks = "12345678";
            // The special move is a pawn on StartRank "2" reaching TargetRank "4".
            var TargetRank = Ranks[3].ToString();
            var StartRank = Ranks[1].ToString();
            if (whitePawns.Contains(Pawn))
            {
                int skipTile = 0;
                Regex DigitRegex = new Regex(@"\d");
                // skipTile tracks the file. A digit d adds d - 1 here, and the loop increment adds
                // the last one. Example: for "3PPPPP", the "3" moves skipTile from 0 to 3, so the
                // first pawn is placed on file D.
                for (int i = 0; i < whitePawns.Length; i++, skipTile++)
                {
                    var pawnStr = whitePawns[i].ToString();
                    if (DigitRegex.IsMatch(pawnStr))
                    {
                        int Digit = int.Parse(pawnStr);
                        skipTile += (Digit - 1);
                    }
                    else if (pawnStr == Pawn)
                    {
                        var letterPos = Files[skipTile].ToString();
                        var ogPiece = letterPos+StartRank;
                        TileInfo OriginalPieceTile = GameObject.Find($"/Board/{ogPiece}").GetComponent<TileInfo>();
                        if (OriginalPieceTile != null && OriginalPieceTile.PieceOccupied != null)
                        {
                            PieceInfo ogPieceInfo = OriginalPieceTile.PieceOccupied;
                            // Builds the key in specialMoveList's lowercase origin-and-destination
                            // format, for example "e2e4" for the pawn on E2.
                            var ogPieceName = $"{ogPiece.ToLower()}{letterPos.ToLower()}{TargetRank}";
                            var destination = GameObject.Find($"/Board/{letterPos}{TargetRank}");
                            TileInfo DestinationTile = destination.GetComponent<TileInfo>();
                            specialMoveList.Add(new KeyValuePair<string, string>(ogPieceName, "Wazir_Upgrade"));
                            // Adds the destination tile only if it is not already listed, which
                            // keeps the piece's move list free of duplicates from this step.
                            if (!ogPieceInfo.AvailibleMoves.Contains(DestinationTile)) ogPieceInfo.AvailibleMoves.Add(DestinationTile);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// When a white pawn advances exactly two ranks and a charge remains, a Wazir ("W") is placed
    /// on the square it left, and one charge is spent.
    /// </summary>
    private void Wazir_Upgrade(string from, string to, PieceInfo piece)
    {
        string TrinketID = "Wazir_Upgrade";
        if (gameHandler.TrinketInv.Contains(TrinketID) && piece.PieceName == "Pawn" && piece.isWhite)
        {
            // Reads the rank from the second character of each square string. Example: from "e2"
            // to "e4" gives a distance of 4 - 2 = 2.
            int fromInt = int.Parse(from[1].ToString());
            int toInt = int.Parse(to[1].ToString());
            Debug.Log($"Distance = {toInt-fromInt}");
            if (toInt - fromInt == 2 && WazirCount > 0)
            {
                TileInfo PawnTile = GameObject.Find($"/Board/{from.Trim().ToUpper()}").GetComponent<TileInfo>();
                StartCoroutine(addWazir(PawnTile));
                WazirCount--;
            }
        }
    }
    /// <summary>
    /// Places the Wazir half a second after the move is reported, which is after the rest of
    /// OnPieceMoves has run.
    /// </summary>
    private IEnumerator addWazir(TileInfo Tile)
    {
        yield return new WaitForSeconds(0.5f);
        gameHandler.addPiece(Tile, "W");
    }
    /// <summary>
    /// Looks for a white bishop-type piece (B, Z or H), two black pawns, and another white
    /// bishop-type piece on four adjacent squares of one rank. It then lets the two bishops swap
    /// places in either direction.
    /// </summary>
    private void AddIlVanticanoSpecialMove()
    {
        string TrinketID1 = "IlVanticano";
        string TrinketID2 = "IlVanticanoBOOM";
        if (gameHandler.TrinketInv.Contains(TrinketID1))
        {
            var Files = "ABCDEFGH";
            var Ranks = "12345678";
            string _tempString = gameHandler.FEN.Split(' ')[0];
            string pattern = @"(B|Z|H)pp(B|Z|H)";
            Regex ptnRegex = new Regex(pattern);
            // The placement is first checked as a whole, so the per-rank scan runs only when some
            // rank contains the pattern. A digit between the letters breaks the match, so the four
            // squares must be contiguous.
            if (ptnRegex.IsMatch(_tempString))
            {
                string[] tempArr = _tempString.Split('/');
                for (int i = 0; i < tempArr.Length; i++)
                {
                    var row = tempArr[i];
                    // Row i of the split placement is rank 8 - i. Example: i = 4 gives Ranks[3],
                    // which is rank "4".
                    var Rank = Ranks[7 - i].ToString();
                    var skip = 0;
                    for (int j = 0; j < row.Length; j++, skip++) {
                        var DigitPattern = @"\d";
                        var BishopPattern = @"(B|Z|H)";
                        Regex DigitRegex = new Regex(DigitPattern);
                        Regex BishopRegex = new Regex(BishopPattern);
                        var pieceStr = row[j].ToString();
                        if (DigitRegex.IsMatch(pieceStr))
                        {
                            int Digit = int.Parse(pieceStr);
                            skip += (Digit - 1);
                        }
                        else if (BishopRegex.IsMatch(pieceStr))
                        {
                            // A start file beyond E leaves no room for the three squares to the
                            // right, so Files[skip + 3] would run off the board.
                            if (skip > 4) continue;
                            var Col = Files[skip].ToString();
                            var Square = $"{Col}{Rank}";
                            // The pattern is checked within the rank's own characters. Example: in
                            // row "2BppB3" the "2" sets skip to 2, so the bishop at j = 1 is on C,
                            // and the partner is at Files[5], giving the squares "c4" and "f4".
                            if ((j + 3) < row.Length)
                            {
                                var firstPawn = row[j + 1];
                                var secondPawn = row[j + 2];
                                var bishopFollows = BishopRegex.IsMatch(row[j + 3].ToString());
                                if (firstPawn == 'p' && secondPawn == 'p' && bishopFollows)
                                {
                                    // If the BOOM variant is held, it is the one recorded, so
                                    // IlVanticano's explosive path and this list agree on which
                                    // trinket applies.
                                    var specificTrinket = gameHandler.TrinketInv.Contains(TrinketID2) ? TrinketID2 : TrinketID1;
                                    var Origin = Square.ToLower();
                                    var Dest = $"{Files[skip + 3]}{Rank}".ToLower();
                                    var tileObject = GameObject.Find($"/Board/{Square}");
                                    var tileObject2 = GameObject.Find($"/Board/{Dest.ToUpper()}");
                                    TileInfo PieceBoardTile = tileObject.GetComponent<TileInfo>();
                                    TileInfo PieceBoardTile2 = tileObject2.GetComponent<TileInfo>();
                                    PieceInfo VanticanoPiece = PieceBoardTile.PieceOccupied;
                                    PieceInfo PieceOccupied2 = PieceBoardTile2.PieceOccupied;
                                    // Both bishops get each other's tile as a legal move. Both
                                    // directions are also recorded in specialMoveList, as "c4f4"
                                    // and "f4c4".
                                    VanticanoPiece.AvailibleMoves.Add(PieceBoardTile2);
                                    PieceOccupied2.AvailibleMoves.Add(PieceBoardTile);
                                    specialMoveList.Add(new KeyValuePair<string, string>($"{Origin}{Dest}", specificTrinket));
                                    specialMoveList.Add(new KeyValuePair<string, string>($"{Dest}{Origin}", specificTrinket));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Carries out the swap: a white bishop-type piece that moves onto a tile held by another white
    /// bishop-type piece clears the squares between them, earns coins, and sends the other bishop
    /// back to the origin square.
    /// </summary>
    private void IlVanticano(string from, string to, PieceInfo piece)
    {
        string TrinketID1 = "IlVanticano";
        string TrinketID2 = "IlVanticanoBOOM";
        if (gameHandler.TrinketInv.Contains(TrinketID1) && piece.isWhite)
        {
            if(piece.PieceName == "Bishop" || piece.PieceName == "DragonBishop" || piece.PieceName == "Archbishop")
            {
                TileInfo VanticanoTile = GameObject.Find($"/Board/{from.Trim().ToUpper()}").GetComponent<TileInfo>();
                TileInfo PieceBoardTile = GameObject.Find($"/Board/{to.Trim().ToUpper()}").GetComponent<TileInfo>();
                PieceInfo VanticanoPiece = piece;
                // Expects the destination tile to still record the partner bishop when this
                // handler runs, since that tile's occupant is taken to be the second piece.
                PieceInfo PieceOccupied2 = PieceBoardTile.PieceOccupied;
                if (PieceOccupied2 != null && PieceOccupied2.isWhite)
                {
                    if(PieceOccupied2.PieceName == "Bishop" || PieceOccupied2.PieceName == "DragonBishop" || PieceOccupied2.PieceName == "Archbishop")
                    {
                        List<TileInfo> tilesDestroy = new List<TileInfo>();
                        if (gameHandler.TrinketInv.Contains(TrinketID2))
                        {
                            // The BOOM variant collects every tile next to either bishop, with
                            // each tile added only once. This covers the two pawns and any other
                            // neighbours, of either colour.
                            foreach (TileInfo adjTile in VanticanoTile.AdjacentTiles) { if (!tilesDestroy.Contains(adjTile)) tilesDestroy.Add(adjTile); }
                            foreach (TileInfo adjTile in PieceBoardTile.AdjacentTiles) { if (!tilesDestroy.Contains(adjTile)) tilesDestroy.Add(adjTile); }
                        }
                        else
                        {
                            // The plain variant clears the two squares to the right of the
                            // left-hand bishop's tile, which hold the two pawns matched by the pattern.
                            TileInfo LeftTile = VanticanoTile.name[0] < PieceBoardTile.name[0] ? VanticanoTile : PieceBoardTile;
                            tilesDestroy.Add(LeftTile.MiddleRight);
                            tilesDestroy.Add(LeftTile.MiddleRight.MiddleRight);
                        }
                        // The value of each captured piece is added to Coins. With BOOM the pieces
                        // are removed after one second, matching the delay in Explode; otherwise
                        // they are removed at once.
                        foreach (TileInfo tile in tilesDestroy)
                        {
                            if (tile.PieceOccupied != null) 
                            {
                                gameHandler.Coins += tile.PieceOccupied.value;
                                if (gameHandler.TrinketInv.Contains(TrinketID2))
                                {
                                    StartCoroutine(WaitAndDestroy(1f, tile.PieceOccupied.gameObject));
                                }
                                else
                                {
                                    Destroy(tile.PieceOccupied.gameObject);
                                }
                            } 
                        }
                        // Doubles the whole coin total, not just this capture. Example: 10 coins
                        // plus two pieces worth 1 each gives (10 + 2) * 2 = 24.
                        gameHandler.Coins *= 2;
                        gameHandler.updateCoinDisplay();
                        // The first bishop's links to its tile are cleared before the second bishop
                        // moves there, so neither move disturbs the tile that the other then takes.
                        VanticanoPiece.CurrentTile = null;
                        VanticanoTile.PieceOccupied = null;
                        PieceOccupied2.MovePieceToTile(VanticanoTile.name);
                        if (gameHandler.TrinketInv.Contains(TrinketID2))
                        {
                            // With BOOM, both bishops also blow up. An explosion is shown at each
                            // one's position, and both are destroyed after one second.
                            StartCoroutine(Explode(VanticanoPiece.transform.position));
                            StartCoroutine(Explode(PieceOccupied2.transform.position));
                            StartCoroutine(WaitAndDestroy(1f, VanticanoPiece.gameObject));
                            StartCoroutine(WaitAndDestroy(1f, PieceOccupied2.gameObject));
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Each Minefield copy gets its own 35% roll, and the first success arms the mine and stops the
    /// loop. Example: with two copies the chance is 1 - 0.65 * 0.65, about 57.75%.
    /// </summary>
    private void Minefield_Init()
    {
        string TrinketID = "Minefield";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            bool ContainsMinefield(string trinket) => trinket == TrinketID;
            int MinefieldCount = gameHandler.TrinketInv.FindAll(ContainsMinefield).Count();
            for (int i = 1; i <= MinefieldCount; i++)
            {
                var Chance = gameHandler.r.Next(1, 101);
                gameHandler.randomCount++;
                if(Chance <= 35)
                {
                    sfx.clip = MinefieldNotification;
                    sfx.Play();
                    MinefieldActive = true;
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Consumes the armed mine on the next move, by either side. If the destination tile is
    /// occupied, every piece next to it is scored and destroyed, and the moving piece explodes as
    /// well.
    /// </summary>
    private void Minefield(string to, PieceInfo piece)
    {
        string TrinketID = "Minefield";
        if(gameHandler.TrinketInv.Contains(TrinketID) && MinefieldActive)
        {
            MinefieldActive = false;
            TileInfo PieceBoardTile = GameObject.Find($"/Board/{to.Trim().ToUpper()}").GetComponent<TileInfo>();
            // The flag is already cleared at this point, so a move onto a tile that reports no
            // occupant still uses up the mine without any effect.
            if(PieceBoardTile.PieceOccupied != null)
            {
                foreach(TileInfo adjTile in PieceBoardTile.AdjacentTiles)
                {
                    if (adjTile.PieceOccupied != null)
                    {
                        // Each destroyed neighbour adds its value to Coins. The pieces are removed
                        // one second later, matching Explode's delay, so the explosion and the
                        // removal line up.
                        gameHandler.Coins += adjTile.PieceOccupied.value;
                        StartCoroutine(WaitAndDestroy(1f, adjTile.PieceOccupied.gameObject));
                    }
                }
                StartCoroutine(Explode(PieceBoardTile.PieceOccupied.transform.position));
                StartCoroutine(WaitAndDestroy(1f, piece.gameObject));
            }
        }
    }
    /// <summary>
    /// Arms the ICBM only at the start of White's turn while FullMoves is exactly 8, and only if a
    /// white queen or Amazon is standing on D1. It returns as soon as the first such piece is
    /// found.
    /// </summary>
    private void ICBM_Init()
    {
        string TrinketID = "ICBM";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            if(gameHandler.FullMoves == 8)
            {
                var foundPieces = GameObject.Find("/Pieces").GetComponentsInChildren<PieceInfo>();
                foreach (PieceInfo Piece in foundPieces){ if ((Piece.PieceName == "Queen" || Piece.PieceName == "Amazon") && (Piece.CurrentTile.name == "D1" && Piece.isWhite)){ ExplosiveQueen = true; sfx.clip = ICBMNotification; sfx.Play(); return; } }
            }
        }
        return;
    }
    /// <summary>
    /// The armed state lasts for one move only. Whatever piece moves next clears it, and the blast
    /// fires only if that piece is a white queen or Amazon whose destination tile is occupied.
    /// </summary>
    private void ICBM(string to, PieceInfo piece)
    {
        string TrinketID = "ICBM";
        if (gameHandler.TrinketInv.Contains(TrinketID) && ExplosiveQueen)
        {
            ExplosiveQueen = false;
            if (piece.PieceName == "Queen" || piece.PieceName == "Amazon")
            {
                if(piece.isWhite)
                {
                    TileInfo PieceBoardTile = GameObject.Find($"/Board/{to.Trim().ToUpper()}").GetComponent<TileInfo>();
                    if (PieceBoardTile.PieceOccupied != null)
                    {
                        // Clears the area like Minefield does: every adjacent piece, of either
                        // colour, is scored and removed after one second, and then the queen
                        // itself explodes.
                        foreach (TileInfo adjTile in PieceBoardTile.AdjacentTiles)
                        {
                            if (adjTile.PieceOccupied != null)
                            {
                                gameHandler.Coins += adjTile.PieceOccupied.value;
                                StartCoroutine(WaitAndDestroy(1f, adjTile.PieceOccupied.gameObject));
                            }
                        }
                        StartCoroutine(Explode(PieceBoardTile.PieceOccupied.transform.position));
                        StartCoroutine(WaitAndDestroy(1f, piece.gameObject));
                    }
                }
            }
        }       
    }
    /// <summary>
    /// After every move, checks whether a white queen or Amazon stands next to the first white king
    /// found. If one does on ten consecutive checks, a new piece is spawned.
    /// </summary>
    private void Royal_Affair()
    {
        string TrinketID = "Royal_Affair";
        if(gameHandler.TrinketInv.Contains(TrinketID))
        {
            var foundPieces = GameObject.Find("/Pieces").GetComponentsInChildren<PieceInfo>();
            foreach(PieceInfo piece in foundPieces)
            {
                if(piece.isWhite && piece.PieceName == "King")
                {
                    var kingTile = piece.CurrentTile;
                    var adjacentTiles = kingTile.AdjacentTiles;
                    bool foundSameTiles = false;
                    bool isAmazon = false;
                    TileInfo emptyTile = null;
                    // isAmazon takes the value from the last queen-type piece found in
                    // AdjacentTiles order. emptyTile likewise ends up as the last empty neighbour
                    // in that order.
                    foreach(TileInfo tile in adjacentTiles)
                    {
                        if(tile.PieceOccupied != null)
                        {
                            var pieceOccupied = tile.PieceOccupied;
                            if((pieceOccupied.PieceName == "Queen" || pieceOccupied.PieceName == "Amazon") && pieceOccupied.isWhite)
                            {
                                isAmazon = pieceOccupied.PieceName == "Amazon";
                                foundSameTiles = true;
                            }
                        }
                        else emptyTile = tile;
                    }
                    // Example: with the count at 9, a tenth consecutive adjacency gives 9 + 1 =
                    // 10. This spawns a knight ("N") if the partner is an Amazon, or a pawn ("P")
                    // otherwise, and resets the count to 0.
                    if(foundSameTiles && (Royal_Affair_Count + 1) < 10) Royal_Affair_Count++;
                    else if(foundSameTiles && (Royal_Affair_Count + 1) >= 10) {
                        // When no neighbouring tile is empty, no piece is spawned, but the count
                        // is still reset, so the ten-move streak starts over.
                        if(emptyTile != null)
                        {
                            var Affair = isAmazon ? "N" : "P";
                            gameHandler.addPiece(emptyTile, Affair);
                        }
                        Royal_Affair_Count = 0;
                    }
                    else if(foundSameTiles) break;
                    else Royal_Affair_Count = 0;
                    // Only the first white king found is checked, and any move where the two
                    // pieces are not adjacent sets the streak back to zero.
                    break;
                }
            }
        }
        return;
    }
    /// <summary>
    /// Shows the engine's best move as two markers. They are created at the start of White's turn
    /// when FullMoves is even, and removed on odd turns or whenever Bypass is true, which happens
    /// after every move.
    /// </summary>
    private void Anal_Beads(string bestMove, bool Bypass)
    {
        string TrinketID = "Anal_Beads";
        if (gameHandler.TrinketInv.Contains(TrinketID))
        {
            if (gameHandler.FullMoves % 2 == 0 && !Bypass)
            {
                // Takes the first two square patterns such as "e2" and "e4" from bestMove. At
                // least two matches are required, and they are upper-cased to find the board
                // tiles.
                var RegexMatches = new Regex(@"([a-h]\d)").Matches(bestMove);
                var move1 = RegexMatches[0].ToString();
                var move2 = RegexMatches[1].ToString();
                TileInfo currentPosition = GameObject.Find($"/Board/{move1.ToUpper().Trim()}").GetComponent<TileInfo>();
                TileInfo newPosition = GameObject.Find($"/Board/{move2.ToUpper().Trim()}").GetComponent<TileInfo>();
                GameObject selectionBox = Instantiate(BestMovePrefab);
                GameObject selectionBox2 = Instantiate(BestMovePrefab);
                // Each marker is raised 0.077 units above its tile's position.
                selectionBox.transform.position = currentPosition.transform.position + new Vector3(0, 0.077f, 0);
                selectionBox2.transform.position = newPosition.transform.position + new Vector3(0, 0.077f, 0);
                BestMove.Add(selectionBox);
                BestMove.Add(selectionBox2);
            }
            else if (gameHandler.FullMoves % 2 != 0 | Bypass)
            {
                // Destroys every stored marker and empties the list, so each call with Bypass
                // leaves no markers behind.
                var Arr = BestMove.ToArray();
                foreach (GameObject GO in Arr) Destroy(GO);
                BestMove.Clear();
            }
        }
    }
    /// <summary>
    /// Every delayed removal in this class uses a one-second delay, which lines up with Explode's
    /// initial wait.
    /// </summary>
    private IEnumerator WaitAndDestroy(float Time, GameObject obj)
    {
        yield return new WaitForSeconds(Time);
        Destroy(obj);
    }
    /// <summary>
    /// The effect appears after one second, at the same moment the exploding pieces are removed,
    /// and is cleaned up three seconds later. ExplosionPrefab must carry both a ParticleSystem and
    /// an AudioSource.
    /// </summary>
    private IEnumerator Explode(Vector3 pos)
    {
        yield return new WaitForSeconds(1f);
        GameObject explosion = Instantiate(ExplosionPrefab);
        explosion.transform.position = pos;
        explosion.GetComponent<ParticleSystem>().Play();
        explosion.GetComponent<AudioSource>().Play();
        yield return new WaitForSeconds(3f);
        Destroy(explosion);
    }
}
