// Does Unity's part for the game's scripts: builds the main menu and the game scene from the real
// classes, setting their serialized fields as the scene files would, and hands them the clicks and
// the time that typed commands ask for.
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;

public class Game
{
    /// <summary>
    /// Set once in the constructor and kept for the life of the Game. The game-scene fields below
    /// stay null until the first host or join, and Do and Screen read a null StateText as "the main
    /// menu is showing".
    /// </summary>
    public readonly MainMenuManager Menu;
    public readonly DropdownSample Sample;
    public readonly TMP_Dropdown DropdownWithoutPlaceholder, DropdownWithPlaceholder;
    public readonly TextMeshProUGUI SampleText;
    public TextMeshProUGUI StateText;
    public GameObject TurnHighlight, Cam1, Cam2;
    public string Field;

    /// <summary>
    /// Clears the previous scene first, so a new Game in the same process starts with no objects or
    /// coroutines left from an earlier one. The objects are made inactive and only switched on at
    /// the end, so each Awake sees the fields that Make set rather than defaults.
    /// </summary>
    public Game()
    {
        Engine.NewScene();
        Menu = Make<MainMenuManager>("MainMenu");
        SampleText = Make<TextMeshProUGUI>("SampleText");
        DropdownWithoutPlaceholder = Make<TMP_Dropdown>("Dropdown");
        DropdownWithPlaceholder = Make<TMP_Dropdown>("DropdownWithPlaceholder");
        Sample = Make<DropdownSample>("DropdownSample", ("text", SampleText),
            ("dropdownWithoutPlaceholder", DropdownWithoutPlaceholder), ("dropdownWithPlaceholder", DropdownWithPlaceholder));
        Activate(Menu, SampleText, DropdownWithoutPlaceholder, DropdownWithPlaceholder, Sample);
    }

    // A component on a new, still inactive GameObject: Awake waits until its fields are set.
    private static T Make<T>(string name, params (string field, object value)[] fields) where T : Component, new()
    {
        GameObject obj = Inactive(name);
        T component = obj.AddComponent<T>();
        foreach ((string field, object value) in fields)
        {
            // Looks the field up by name on T, public or private, so each tuple name must match
            // the script's field name exactly. A name that is not found gives a null FieldInfo and
            // this call throws.
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        }
        return component;
    }

    private static GameObject Inactive(string name)
    {
        GameObject obj = new GameObject(name);
        obj.SetActive(false);
        return obj;
    }

    private static void Activate(params Component[] components)
    {
        foreach (Component component in components)
        {
            // Switching on runs Awake at once through the engine's Wake. Start waits for the next
            // Engine.Step, which Do runs after each command.
            component.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Builds the game scene beside the menu objects, which stay in place, and switches the scripts
    /// on together only after every serialized field is set.
    /// </summary>
    private void BuildGameScene()
    {
        GameManager gameManager = Make<GameManager>("GameManager");

        GameObject piece = Inactive("Pawn"); //prefabs stay inactive; a spawn activates each copy
        piece.AddComponent<GamePiece>();
        piece.AddComponent<Rigidbody>();
        GameObject highlight = Inactive("Highlight");
        GameObject art = new GameObject("Sprite");
        art.AddComponent<SpriteRenderer>();
        List<Sprite> sprites = new List<Sprite>();
        // Four placeholder sprites, one per tile type 0 to 3; the tests expect a type-3 tile to
        // show "blank 3".
        for (int type = 0; type < 4; type++)
        {
            sprites.Add(new Sprite { name = "blank " + type }); //placeholder art
        }
        Tile tile = Make<Tile>("Tile", ("_highlight", highlight), ("sprites", sprites), ("gamePiece_w", piece));
        // Parented after Make so that Instantiate, which copies the whole hierarchy, gives each
        // tile clone its own highlight and sprite children and points the clone's _highlight at
        // its own child rather than the prefab's.
        highlight.transform.SetParent(tile.transform);
        art.transform.SetParent(tile.transform);

        Board board = Make<Board>("Board", ("_tilePrefab", tile.gameObject));
        // The turn highlight and both cameras start inactive; Screen reports their activeSelf.
        TurnHighlight = Inactive("TurnHighlight");
        TurnButton turnButton = Make<TurnButton>("TurnButton", ("_highlight", TurnHighlight));
        Cam1 = Inactive("cam1");
        Cam2 = Inactive("cam2");
        CameraSwitch cameraSwitch = Make<CameraSwitch>("CameraSwitch", ("cam1", Cam1), ("cam2", Cam2));
        StateText = Make<TextMeshProUGUI>("StateText");
        BootstrapNetworkManager bootstrap = Make<BootstrapNetworkManager>("BootstrapNetworkManager", ("board", board), ("gameStateText", StateText));
        Activate(gameManager, board, turnButton, cameraSwitch, StateText, bootstrap);
    }

    public string Do(string line)
    {
        // Splits at the first space only. "click Tile 3 2" gives the command "click" and rest
        // "Tile 3 2", whose spaces survive for GameObject.Find.
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "host":
            case "join":
                if (words[0] == "host")
                {
                    Menu.Host();
                }
                else
                {
                    Menu.Join();
                }
                // The game scene is built on the first host or join only. A later join in the same
                // Game changes the seat but reuses the board and its pieces.
                if (StateText == null)
                {
                    BuildGameScene();
                }
                break;
            case "click":
            case "enter":
            case "exit":
                // Find matches only active objects, so the inactive prefabs named Tile and Pawn
                // are never hit, only live clones and scene objects.
                GameObject target = GameObject.Find(rest);
                if (target == null)
                {
                    return $"no object named '{rest}'\n";
                }
                // click, enter and exit become the mouse messages Unity would send to the object
                // under the pointer.
                target.SendMessage(words[0] == "click" ? "OnMouseDown" : words[0] == "enter" ? "OnMouseEnter" : "OnMouseExit");
                break;
            case "wait":
                // Invariant culture, so "0.5" parses the same on any machine, while negative or
                // non-numeric times are refused. The return skips the closing Step(0), because
                // this branch has already stepped a frame.
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
                {
                    return $"not a number of seconds: '{rest}'\n";
                }
                Engine.Step(seconds);
                return "";
            case "dropdown":
                // Exactly two integers, one per dropdown. "dropdown 1 -1" sets the placeholder
                // dropdown to -1, which the sample treats as no selection.
                string[] values = rest.Split(' ');
                if (values.Length != 2 || !int.TryParse(values[0], out int first) || !int.TryParse(values[1], out int second))
                {
                    return "dropdown takes two numbers\n";
                }
                DropdownWithoutPlaceholder.value = first;
                DropdownWithPlaceholder.value = second;
                Sample.OnButtonClick();
                break;
            // Only "type digit ..." and "type phone ..." match here; any other type line falls to
            // the unknown-command reply. Both prefixes are six characters, so Substring(6) leaves
            // just the keys: "phone 555" feeds '5', '5', '5'.
            case "type" when (rest.StartsWith("digit ") || rest.StartsWith("phone ")):
                TMP_InputValidator validator = rest.StartsWith("digit") ? new TMP_DigitValidator() : new TMP_PhoneNumberValidator();
                string text = "";
                int pos = 0;
                foreach (char ch in rest.Substring(6))
                {
                    // Each character goes through the validator as one keystroke, with text and
                    // pos carried from key to key. The char it returns is dropped.
                    validator.Validate(ref text, ref pos, ch);
                }
                Field = text;
                break;
            default:
                return $"unknown command '{line}'\n";
        }
        Engine.Step(0); //a frame passes between two inputs
        return "";
    }

    /// <summary>
    /// Null when no active object has that name, as before host builds the board or for coordinates
    /// off the 8 by 8 grid.
    /// </summary>
    public Tile Tile(int x, int z)
    {
        GameObject obj = GameObject.Find($"Tile {x} {z}");
        return obj == null ? null : obj.GetComponent<Tile>();
    }

    // The tiles whose highlight is on, as "x z, x z".
    public string Lit()
    {
        List<string> lit = new List<string>();
        // Rows are outer and columns inner, so the list reads row by row, for example "2 0, 3 0, 1
        // 1".
        for (int z = 0; z < 8; z++)
        {
            for (int x = 0; x < 8; x++)
            {
                Tile tile = Tile(x, z);
                if (tile != null && tile._highlight.activeSelf)
                {
                    lit.Add($"{x} {z}");
                }
            }
        }
        return string.Join(", ", lit);
    }

    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        if (StateText != null)
        {
            // Names the first of the two cameras that is active, or "none" if neither is.
            string camera = Cam1.activeSelf ? "cam1" : Cam2.activeSelf ? "cam2" : "none";
            screen.AppendLine($"state: {StateText.text}");
            screen.AppendLine($"seat {MainMenuManager.GetLobbyCount()}, camera {camera}, end-turn highlight {(TurnHighlight.activeSelf ? "on" : "off")}");
            for (int z = 0; z < 8; z++)
            {
                for (int x = 0; x < 8; x++)
                {
                    Tile tile = Tile(x, z);
                    // Tiles that Find misses are skipped, and only occupied tiles give a line.
                    GameObject piece = tile == null ? null : tile.GetOccupied();
                    if (piece != null)
                    {
                        screen.AppendLine($"piece '{piece.name}' on {tile.name} at {piece.transform.position}, movement {piece.GetComponent<GamePiece>().GetMovement()}, last force {piece.GetComponent<Rigidbody>().force}");
                    }
                }
            }
            string lit = Lit();
            screen.AppendLine($"lit tiles: {(lit == "" ? "none" : lit)}");
        }
        else
        {
            screen.AppendLine("main menu: host or join");
        }
        // The dropdown and input lines show on either screen once the sample or a type command has
        // set them.
        if (SampleText.text != "")
        {
            screen.AppendLine($"dropdown text: {SampleText.text}");
        }
        if (Field != null)
        {
            screen.AppendLine($"input field: {Field}");
        }
        return screen.ToString();
    }
}
