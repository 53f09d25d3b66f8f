/*
 * Runs the game as a child process and checks what it prints. Each test passes command-line
 * arguments (an optional --fen placement followed by trinket names) and a list of input commands.
 * Play runs the program once with them and turns every printed screen into a map of fields. Ranks
 * then cuts the piece placement out of one screen's FEN so single ranks can be compared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each test runs the program as the README's start command does, types its lines, and reads the
// screen line printed after each.
public class GameTests
{
    static List<Dictionary<string, string>> Play(string[] args, params string[] lines)
    {
        // Both pipes are redirected so commands can be fed in and screens read back, and the built
        // Program.dll beside the test assembly is started through the dotnet host.
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        using Process program = Process.Start(start);
        foreach (string line in lines) program.StandardInput.WriteLine(line);
        // Closing stdin ends the input, and the program has to exit on it or ReadToEnd below never
        // returns.
        program.StandardInput.Close();
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();
        // A nonzero exit fails the test even when every screen matched.
        Assert.Equal(0, program.ExitCode);
        // Lines that do not start with "FEN " are dropped. Each kept line is split on " | " into
        // fields, keyed by their first word with the rest as the value: "FEN 8/8 w | moves E3 E4"
        // gives FEN → "8/8 w" and moves → "E3 E4". A field such as "moves " with nothing after its
        // key maps to "". A key repeated on one line makes ToDictionary throw.
        return output.Split('\n').Where(line => line.StartsWith("FEN "))
            .Select(line => line.Split(" | ").ToDictionary(field => field.Split(' ')[0], field => field.Substring(field.IndexOf(' ') + 1))).ToList();
    }

    /// <summary>
    /// FEN lists ranks from 8 down to 1, so index 0 is rank 8 and index 7 is rank 1.
    /// </summary>
    static string[] Ranks(Dictionary<string, string> screen) => screen["FEN"].Split(' ')[0].Split('/');

    [Fact]
    public void RoundStartTrinketsRewriteTheStartPosition()
    {
        // The "wait 0" command is used only to get a first screen, and index 7 is white's back
        // rank.
        Assert.Equal("ECBAKBNR", Ranks(Play(new[] { "From_Desert", "The_Senate", "Amazon" }, "wait 0")[0])[7]);
        // Holy_Light puts a king back into a placement that has none.
        Assert.Contains('K', Ranks(Play(new[] { "--fen", "4k3/8/8/8/8/8/PPPPPPPP/RNBQ1BNR w - - 0 1", "Holy_Light" }, "wait 0")[0])[7]);
    }

    [Fact]
    public void SelectingAndMovingPlaysTheMoveAndBlackReplies()
    {
        // E2 selects a pawn and lists its targets. Clicking the empty A5 clears the selection
        // before E2 to E4 is played.
        var screens = Play(new string[0], "click E2", "click A5", "click E2", "click E4");
        Assert.Equal("E3 E4", screens[0]["moves"]);
        Assert.Equal("", screens[1]["moves"]);
        // FEN fields 1 and 5 are the side to move and the full-move number, so white to move on
        // move 2 means black has already replied.
        string[] fen = screens[3]["FEN"].Split(' ');
        Assert.Equal("4P3", fen[0].Split('/')[4]);
        Assert.Equal(new[] { "w", "2" }, new[] { fen[1], fen[5] });
    }

    [Fact]
    public void AnalBeadsHintsTheBestMoveOnEvenFullMovesAndClearsItAfterTheMove()
    {
        // The full-move number in this FEN is 2, which is even, so the hint must already show on
        // the first screen.
        var screens = Play(new[] { "--fen", "6k1/5ppp/8/8/8/8/8/R5K1 w - - 0 2", "Anal_Beads" }, "click A1", "click A8");
        Assert.Equal("A1 A8", screens[0]["hint"]);
        Assert.Equal("", screens[1]["hint"]);
    }

    [Fact]
    public void WazirUpgradeDoubleStepLeavesAWazir()
    {
        // Screen 1 follows the second click, and index 6 is rank 2.
        Assert.Equal("PPPPWPPP", Ranks(Play(new[] { "Wazir_Upgrade" }, "click E2", "click E4")[1])[6]);
    }

    [Fact]
    public void IcbmQueenExplodesAndPaysForTheNeighbours()
    {
        var screen = Play(new[] { "--fen", "4k3/8/2p1p3/3p4/8/8/8/3QK3 w - - 0 8", "ICBM" }, "click D1", "click D5")[1];
        Assert.Equal("2", screen["coins"]);
        Assert.DoesNotContain(screen["FEN"].Split(' ')[0], c => c == 'Q' || c == 'p');
    }

    [Fact]
    public void TurnRulesHoldForCastlingRightsHolyLightAndPromotion()
    {
        // Two The_Senate trinkets leave no rook beside the KQ rights: the engine still replies.
        string[] senate = Play(new[] { "The_Senate", "The_Senate" }, "click E2", "click E4")[1]["FEN"].Split(' ');
        Assert.Equal(new[] { "w", "kq", "2" }, new[] { senate[1], senate[2], senate[5] });
        // Seed 0's first roll under 21 is the 16th: eight Holy_Light trinkets convert on black's turn.
        string[] holy = new[] { "--fen", "4k3/8/8/8/8/8/8/2Z1K3 w - - 0 1" }.Concat(Enumerable.Repeat("Holy_Light", 8)).ToArray();
        Assert.Equal("2H5", Ranks(Play(holy, "click E1", "click F2")[1])[7]);
        // A pawn on rank 8 becomes a queen; a Sergeant stays a Sergeant.
        var screens = Play(new[] { "--fen", "4k3/P6M/8/8/8/8/8/4K3 w - - 0 1" }, "click A7", "click A8", "click H7", "click H8");
        Assert.Equal('Q', Ranks(screens[1])[0][0]);
        Assert.Equal('M', Ranks(screens[3])[0].Last());
    }

    [Fact]
    public void HoldingTheRightButtonOrbitsTheCameraWithThePitchClamped()
    {
        Assert.Equal("70 10", Play(new string[0], "look 10 500")[0]["camera"]);
    }

    [Fact]
    public void CloseAppKeyOpensAndClosesTheQuitMenu()
    {
        var screens = Play(new string[0], "esc", "esc");
        Assert.Equal(new[] { "on", "off" }, screens.Select(screen => screen["menu"]));
    }

    [Fact]
    public void ThreeDragonEggsConvertBothBishops()
    {
        Assert.Equal("RNZQKZNR", Ranks(Play(new[] { "Dragon_Egg", "Dragon_Egg", "Dragon_Egg" }, "wait 0")[0])[7]);
    }

    [Fact]
    public void IlVanticanoSwapsTheBishopsOverTwoBlackPawns()
    {
        var screen = Play(new[] { "--fen", "4k3/8/8/8/8/2ZppB2/8/4K3 w - - 0 1", "IlVanticano" }, "click C3", "click F3")[1];
        Assert.Equal("4", screen["coins"]);
        Assert.Equal("2B2Z2", Ranks(screen)[5]);
        // The right-hand bishop can start the swap too: the same two pawns are cleared.
        screen = Play(new[] { "--fen", "4k3/8/8/8/8/2ZppB2/8/4K3 w - - 0 1", "IlVanticano" }, "click F3", "click C3")[1];
        Assert.Equal("4", screen["coins"]);
        Assert.Equal("2B2Z2", Ranks(screen)[5]);
    }
}
