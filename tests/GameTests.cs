// The jobs, played on the scenes that the start builds, and the rules they rest on. One class, so that
// the tests, which share the engine's scene, run one after another.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Hosts through Do, whose closing Step(0) delivers Start, so the board exists when this
    /// returns. Each call also gets a fresh scene from the Game constructor.
    /// </summary>
    private static Game Hosted()
    {
        Game game = new Game();
        game.Do("host");
        return game;
    }

    private static GamePiece Piece(Game game, int x, int z)
    {
        GameObject occupied = game.Tile(x, z).GetOccupied();
        return occupied == null ? null : occupied.GetComponent<GamePiece>();
    }

    // Spawns a piece on an empty tile and gives it a known movement.
    private static GamePiece Spawn(Game game, int x, int z, int movement)
    {
        game.Do($"click Tile {x} {z}");
        GamePiece piece = Piece(game, x, z);
        piece.RandomizeMovement(movement, movement + 0.5f);
        return piece;
    }

    /// <summary>
    /// Feeds the keys one by one and returns what the last Validate call gave back, or 'x' if
    /// nothing was typed. The tests read a returned (char)0 as a refused key.
    /// </summary>
    private static char Type(TMP_InputValidator validator, string typed, out string text)
    {
        text = "";
        int pos = 0;
        char last = 'x';
        foreach (char ch in typed)
        {
            last = validator.Validate(ref text, ref pos, ch);
        }
        return last;
    }

    [Fact]
    public void DigitValidatorKeepsDigitsAndRefusesOthers()
    {
        // '1' and '2' are kept, and the refused 'a' returns 0 and adds nothing.
        Assert.Equal((char)0, Type(new TMP_DigitValidator(), "12a", out string text));
        Assert.Equal("12", text);
    }

    [Fact]
    public void PhoneValidatorFormatsTenDigitsAndRefusesOthers()
    {
        Type(new TMP_PhoneNumberValidator(), "5551234567", out string text);
        Assert.Equal("(555) 123-4567", text);
        // An eleventh digit is refused and leaves the ten-digit number as it was.
        Type(new TMP_PhoneNumberValidator(), "55512345678", out text);
        Assert.Equal("(555) 123-4567", text);
        // "55x" stops at "(55": the bracket comes in with the first digit, and the letter is
        // refused.
        Assert.Equal((char)0, Type(new TMP_PhoneNumberValidator(), "55x", out text));
        Assert.Equal("(55", text);
    }

    [Fact]
    public void DropdownSampleShowsSelectionOrAsksForOne()
    {
        Game game = new Game();
        game.Do("dropdown 1 2");
        Assert.Equal("Selected values:\n1 - 2", game.SampleText.text);
        // -1 on the placeholder dropdown counts as no selection and replaces the earlier text.
        game.Do("dropdown 1 -1");
        Assert.Equal("Error: Please make a selection", game.SampleText.text);
    }

    [Fact]
    public void HostingTakesSeatOneAndStartsPlayerOnesTurnOnTheBoard()
    {
        Game game = Hosted();
        Assert.Equal(1, MainMenuManager.GetLobbyCount());
        Assert.True(game.Cam1.activeSelf);
        Assert.False(game.Cam2.activeSelf);
        Assert.NotNull(game.Tile(7, 7));
        Assert.Equal("Player 1 turn", game.StateText.text);
    }

    [Fact]
    public void BoardStandsWhereItsTilesAreLinkedBothWaysWithTheirTypes()
    {
        Game game = Hosted();
        FieldInfo adjacents = typeof(Tile).GetField("adjacents", BindingFlags.Instance | BindingFlags.NonPublic);
        Dictionary<string, string> flip = new Dictionary<string, string> { { "NR", "SL" }, { "R", "L" }, { "SR", "NL" }, { "SL", "NR" }, { "L", "R" }, { "NL", "SR" } };
        for (int z = 0; z < 8; z++)
        {
            for (int x = 0; x < 8; x++)
            {
                Tile tile = game.Tile(x, z);
                // Odd rows shift by half a tile, and rows sit 0.875 apart. Tile (3, 1) is at (3.5,
                // 0, 0.875), so its neighbour (3, 0) lies sqrt(0.25 + 0.765625), about 1.008,
                // away, inside the 0.9 to 1.1 checked below.
                Assert.Equal(new Vector3(x + z % 2 / 2f, 0, 0.875f * z), tile.transform.position);
                Dictionary<string, Tile> links = (Dictionary<string, Tile>)adjacents.GetValue(tile);
                // Inner tiles must have all six links, and edge tiles at least two.
                Assert.InRange(links.Count, x > 0 && x < 7 && z > 0 && z < 7 ? 6 : 2, 6);
                foreach (KeyValuePair<string, Tile> link in links)
                {
                    // Each link must be matched by the neighbour's link in the opposite direction
                    // back to this tile, for example NR here and SL there.
                    Assert.Same(tile, ((Dictionary<string, Tile>)adjacents.GetValue(link.Value))[flip[link.Key]]);
                    Assert.InRange((link.Value.transform.position - tile.transform.position).magnitude, 0.9f, 1.1f);
                }
            }
        }
        Assert.Equal(2, ((Dictionary<string, Tile>)adjacents.GetValue(game.Tile(0, 0))).Count);
        // Tile's own GetType gives the tile type rather than the runtime type; these four tiles
        // cover types 0 to 3.
        Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { game.Tile(0, 0), game.Tile(2, 0), game.Tile(3, 3), game.Tile(4, 4) }.Select(t => t.GetType()));
        // The type-3 tile shows the fourth placeholder sprite from the list Game hands the tile
        // prefab.
        Assert.Equal("blank 3", game.Tile(4, 4).GetComponentInChildren<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void HoverLightsATileOnlyOnYourTurn()
    {
        Game game = Hosted();
        game.Do("enter Tile 3 2");
        Assert.Equal("3 2", game.Lit());
        game.Do("exit Tile 3 2");
        // After ending the turn it is player 2's turn, and the host, seat 1, lights nothing by
        // hovering.
        game.Do("click TurnButton");
        game.Do("enter Tile 3 2");
        Assert.Equal("", game.Lit());
    }

    [Fact]
    public void ClickOnEmptyTileSpawnsAPieceAtMostTwiceATurn()
    {
        Game game = Hosted();
        foreach (int x in new[] { 0, 1, 2 })
        {
            game.Do($"click Tile {x} 0");
        }
        // The third click finds both spawns used up. A piece stands at its tile's position plus
        // (1, 1, 0.25): tile (1, 0) is at (1, 0, 0), so the piece is at (2, 1, 0.25).
        Assert.Equal(new Vector3(2, 1, 0.25f), Piece(game, 1, 0).transform.position);
        Assert.InRange(Piece(game, 0, 0).GetMovement(), 1, 9);
        Assert.Null(Piece(game, 2, 0));
    }

    [Fact]
    public void ClickOnPieceLightsTheTypedTilesItReachesAndASecondClickClearsThem()
    {
        Game game = Hosted();
        Spawn(game, 3, 2, 1);
        game.Do("click Tile 3 2");
        Assert.Equal("2 1, 3 3", game.Lit()); //its other neighbours are type 0
        game.Do("click Tile 3 2");
        Assert.Equal("", game.Lit());
        Spawn(game, 3, 0, 2);
        game.Do("click Tile 3 0");
        Assert.Equal("2 0, 3 0, 4 0, 5 0, 1 1, 2 1, 3 2", game.Lit()); //2 1 is met first the long way, by 2 0, and 3 2 lies one step past it
    }

    [Fact]
    public void ClickOnLitTileMovesThePieceThere()
    {
        Game game = Hosted();
        GamePiece piece = Spawn(game, 3, 2, 1);
        game.Do("click Tile 3 2");
        game.Do("click Tile 3 3");
        Assert.Same(piece, Piece(game, 3, 3));
        Assert.Null(Piece(game, 3, 2));
        // The same (1, 1, 0.25) offset as a spawn, now from tile (3, 3).
        Assert.Equal(game.Tile(3, 3).transform.position + new Vector3(1, 1, 0.25f), piece.transform.position);
        Assert.Equal("", game.Lit());
    }

    [Fact]
    public void ClicksOnAnUnlitTileOrOnTheOtherPlayersTurnDoNothing()
    {
        Game game = Hosted();
        Spawn(game, 3, 2, 1);
        game.Do("click Tile 3 2");
        // 4 2 is not lit, so the click neither moves the selected piece nor spawns a new one
        // there.
        game.Do("click Tile 4 2");
        Assert.Null(Piece(game, 4, 2));
        Assert.NotNull(Piece(game, 3, 2));
        game.Do("click TurnButton");
        game.Do("click Tile 3 2");
        // Seat 1 on player 2's turn: neither the deselect nor the move happens, so the earlier
        // lights stay.
        game.Do("click Tile 2 1");
        Assert.Null(Piece(game, 2, 1));
        Assert.Equal("2 1, 3 3", game.Lit());
    }

    [Fact]
    public void AttackPushesTowardTheTargetWaitsAndPutsBothPiecesBack()
    {
        Game game = Hosted();
        GamePiece attacker = Spawn(game, 3, 2, 2);
        GamePiece target = Spawn(game, 2, 1, 1);
        game.Do("click Tile 3 2");
        // The attacker spends one of its two steps reaching 3 3, and clicking it again selects it
        // with the step it has left.
        game.Do("click Tile 3 3");
        game.Do("click Tile 3 3");
        string lit = game.Lit(); //one move left
        Vector3 from = attacker.transform.position;
        game.Do("click Tile 2 1");
        Assert.Equal("ATTACKING!", game.StateText.text);
        Vector3 force = attacker.GetComponent<Rigidbody>().force;
        Assert.InRange(force.magnitude, 10, 1000);
        // The push points straight from where the attacker stood toward the target.
        Assert.True((Vector3.Normalize(force) - Vector3.Normalize(target.transform.position - from)).magnitude < 1e-4f);
        GameManager.TileAction(game.Tile(2, 1)); //a second click sent before the waiting state reached its client
        attacker.transform.position = target.transform.position; //where the push would carry it
        game.Do("click Tile 3 3");
        Assert.Equal(lit, game.Lit());
        // Three seconds let the attack's wait run out. The turn text comes back, and the attacker
        // is put back where it stood before the push.
        game.Do("wait 3");
        Assert.Equal("Player 1 turn", game.StateText.text);
        Assert.Equal(from, attacker.transform.position);
        // The attacker is still selected after the attack, so this click clears the lights and the
        // next one relights the same tiles.
        game.Do("click Tile 3 3");
        Assert.Equal("", game.Lit());
        game.Do("click Tile 4 2");
        Assert.Null(Piece(game, 4, 2)); //the attack gave no fresh spawns
        game.Do("click Tile 3 3");
        Assert.Equal(lit, game.Lit());
    }

    [Fact]
    public void TurnButtonEndsTheTurnAndLightsOnlyForTheSeatWhoseTurnItIs()
    {
        Game game = Hosted();
        // Hovering lights the end-turn button for seat 1 on its own turn, and not once the turn
        // has passed to player 2.
        game.Do("enter TurnButton");
        Assert.True(game.TurnHighlight.activeSelf);
        game.Do("exit TurnButton");
        game.Do("click TurnButton");
        Assert.Equal("Player 2 turn", game.StateText.text);
        game.Do("enter TurnButton");
        Assert.False(game.TurnHighlight.activeSelf);
        game.Do("click TurnButton");
        Assert.Equal("Player 1 turn", game.StateText.text);
    }

    [Fact]
    public void JoinedSeatActsOnlyOnPlayerTwosTurnWithFreshSpawns()
    {
        Game game = Hosted();
        game.Do("click Tile 0 0");
        game.Do("click Tile 1 0");
        // Joining in the same Game switches this process to seat 2 and keeps the board and the two
        // pieces already placed.
        game.Do("join");
        Assert.Equal(2, MainMenuManager.GetLobbyCount());
        game.Do("click Tile 5 5");
        Assert.Null(Piece(game, 5, 5));
        // After the turn button, player 2's turn begins with two spawns of its own, although
        // player 1 used both of theirs.
        game.Do("click TurnButton");
        game.Do("click Tile 5 5");
        game.Do("click Tile 6 5");
        Assert.NotNull(Piece(game, 5, 5));
        Assert.NotNull(Piece(game, 6, 5));
    }

    [Fact]
    public void FastCollisionOnYourTurnTakesTheOtherPiecesOrigin()
    {
        Game game = Hosted();
        GamePiece piece = Spawn(game, 3, 2, 1);
        GamePiece other = Spawn(game, 2, 1, 1);
        piece.SaveOrigin();
        other.SaveOrigin();
        Vector3 own = piece.GetOriginPosition();
        // A relative speed of 5 against a piece, or 6 against a tile, leaves the origin alone. So
        // does 6 against a piece while it is player 2's turn and seat 1 is playing.
        piece.gameObject.SendMessage("OnCollisionEnter", new Collision(other.gameObject, new Vector3(5, 0, 0)));
        piece.gameObject.SendMessage("OnCollisionEnter", new Collision(game.Tile(0, 0).gameObject, new Vector3(6, 0, 0)));
        game.Do("click TurnButton");
        piece.gameObject.SendMessage("OnCollisionEnter", new Collision(other.gameObject, new Vector3(6, 0, 0)));
        Assert.Equal(own, piece.GetOriginPosition());
        game.Do("click TurnButton");
        // Back on player 1's turn, a relative speed of 6 against a piece, here straight up, gives
        // this piece the other piece's origin and tips it over.
        piece.gameObject.SendMessage("OnCollisionEnter", new Collision(other.gameObject, new Vector3(0, 6, 0)));
        Assert.Equal(other.GetOriginPosition(), piece.GetOriginPosition());
        // Knocked over means its rotation turns up into down, so up plus the rotated up is close
        // to zero.
        Assert.True((other.transform.rotation * Vector3.up + Vector3.up).magnitude < 1e-4f); //knocked over
    }
}
