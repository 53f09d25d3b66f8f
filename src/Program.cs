/*
 * Builds in code the scene that the game scripts look up by path and layer. It wires GameManager's
 * three components and the Player's controls to each other and to the prefabs before any frame
 * runs, so every Start finds its fields already set. Each command feeds input for one frame or
 * more. The scene then runs until no coroutine or tween waits, and a status line reports the FEN,
 * coins, highlighted tiles, hint tiles, quit menu and camera angles. End of input sends the quit
 * message to every behaviour.
 */
using System;
using System.Linq;
using Cinemachine;
using StarterAssets;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The start: loads the scene as Unity would, with every field set as the inspector would, then
/// reads typed lines as the mouse and keyboard and prints one line for the screen after each.
/// Arguments: --fen "FEN" sets the round's position; every other argument is a trinket.
/// </summary>
public class Program
{
    const int TileLayer = 6;

    static void Main(string[] args)
    {
        // Prefabs and art are blank placeholders under an inactive root, so only their clones play.
        GameObject prefabs = new GameObject("Prefabs");
        // Host.Frame only starts and updates behaviours on objects active in the hierarchy, so the
        // PieceInfo on the prefab never runs. Instantiate puts clones at the root with the
        // prefab's own activeSelf, which is true, so the clones do run.
        prefabs.SetActive(false);
        GameObject piecePrefab = Prefab("Piece", prefabs);
        PieceInfo pieceInfo = piecePrefab.AddComponent<PieceInfo>();
        pieceInfo.moveSelf = new AudioClip();
        pieceInfo.moveCapture = new AudioClip();
        pieceInfo.moveCheck = new AudioClip();
        pieceInfo.moveCastle = new AudioClip();
        pieceInfo.movePromote = new AudioClip();
        piecePrefab.AddComponent<AudioSource>();
        GameObject explosionPrefab = Prefab("Explosion", prefabs);
        explosionPrefab.AddComponent<ParticleSystem>();
        explosionPrefab.AddComponent<AudioSource>();

        GameObject board = new GameObject("Board");
        for (int rank = 0; rank < 8; rank++)
        {
            for (int file = 0; file < 8; file++)
            {
                // Upper-case names are what GameHandler.Tile and TileInfo.Find look up. E4 is file
                // 4 and rank index 3, so it sits at (4, 0, 3), one unit per square, and its 1 by 1
                // collider covers just that square.
                GameObject tile = new GameObject($"{(char)('A' + file)}{rank + 1}") { layer = TileLayer };
                tile.transform.parent = board.transform;
                tile.transform.position = new Vector3(file, 0, rank);
                tile.AddComponent<TileInfo>();
                tile.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 1);
            }
        }
        new GameObject("Pieces");
        GameObject mainCamera = new GameObject("Main Camera");
        // Ten units above the board's centre, so a straight-down ray from here reaches every tile
        // collider.
        mainCamera.transform.position = new Vector3(3.5f, 10, 3.5f);
        mainCamera.AddComponent<Camera>();
        GameObject cameraTarget = new GameObject("PlayerCameraRoot");
        cameraTarget.transform.position = new Vector3(3.5f, 0, 3.5f);
        CinemachineVirtualCamera virtualCamera = new GameObject("PlayerFollowCamera").AddComponent<CinemachineVirtualCamera>();
        GameObject quitMenu = new GameObject("QuitMenu");
        quitMenu.SetActive(false);

        GameObject gameManager = new GameObject("GameManager");
        GameHandler gameHandler = gameManager.AddComponent<GameHandler>();
        GameEventsHandler gameEvents = gameManager.AddComponent<GameEventsHandler>();
        ShopUI shopUI = gameManager.AddComponent<ShopUI>();
        gameHandler.gameEventsHandler = gameEvents;
        gameHandler.PiecePrefab = piecePrefab;
        gameHandler.LegalMovePrefab = Prefab("LegalDisplay", prefabs);
        for (int i = 0; i < args.Length; i++)
        {
            // --fen takes the next argument. StartRound reads RoundsFENSetup.Rounds[1][1] first
            // and uses this FEN only when that entry is null or empty.
            if (args[i] == "--fen") gameHandler.FEN = args[++i];
            else gameHandler.TrinketInv.Add(args[i]);
        }
        gameEvents.gameHandler = gameHandler;
        gameEvents.sfx = gameManager.AddComponent<AudioSource>();
        gameEvents.MinefieldNotification = new AudioClip();
        gameEvents.ICBMNotification = new AudioClip();
        gameEvents.BestMovePrefab = Prefab("BestMove", prefabs);
        gameEvents.ExplosionPrefab = explosionPrefab;
        shopUI.QuitMenu = quitMenu;

        GameObject player = new GameObject("Player");
        PlrControls controls = player.AddComponent<PlrControls>();
        controls.GameHandler = gameHandler;
        // A mask of 64, the tiles' layer alone.
        controls.RaycastLayerMask = 1 << TileLayer;
        controls.Camera = mainCamera.GetComponent<Camera>();
        controls.VirtualCamera = virtualCamera;
        controls.CinemachineCameraTarget = cameraTarget;
        controls.shopUI = shopUI;
        StarterAssetsInputs input = player.AddComponent<StarterAssetsInputs>();
        PlayerInput playerInput = player.AddComponent<PlayerInput>();
        playerInput.currentControlScheme = "KeyboardMouse";

        // The first frame calls Start on every behaviour, and GameHandler's Start launches the
        // engine and starts StartRound. StartRound yields one frame and then sets up white's first
        // turn, after which no coroutine is left and Settle returns.
        Settle();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A blank line gives null, matches no case, and still settles and prints a status
            // line.
            switch (words.FirstOrDefault())
            {
                case "click":
                    // The mouse on the tile's spot of the top-down view, the left button down for a frame.
                    Vector3 spot = GameObject.Find("/Board/" + words[1].ToUpper()).transform.position;
                    // The stub camera turns screen x and y into world x and z, so this point casts
                    // onto the named tile.
                    Mouse.current.position.value = new Vector2(spot.x, spot.z);
                    Input.SetMouseButton(0, true);
                    playerInput.SendAction("Click");
                    Host.Frame();
                    // Input.EndFrame has already cleared the press. This release flag is seen only
                    // in the first frame of the Settle below.
                    Input.SetMouseButton(0, false);
                    break;
                case "look":
                    // The right button held while the mouse moves for a frame, then released.
                    Input.SetMouseButton(1, true);
                    input.look = new Vector2(float.Parse(words[1]), float.Parse(words[2]));
                    Host.Frame();
                    input.look = Vector2.zero;
                    Input.SetMouseButton(1, false);
                    break;
                case "esc":
                    playerInput.SendAction("CloseApp");
                    break;
                case "wait":
                    // Each frame adds deltaTime (0.02) to waited, so "wait 1.5" runs about 75
                    // frames.
                    for (float waited = 0; waited < float.Parse(words[1]); waited += Time.deltaTime) Host.Frame();
                    break;
            }
            // BlackTurn's two 1.5 s waits keep Host busy, so a move's reply from the engine is
            // played before the line prints.
            Settle();
            Vector3 angles = cameraTarget.transform.rotation.eulerAngles;
            Console.WriteLine($"FEN {gameHandler.FEN} | coins {gameHandler.CoinDisplay}"
                + $" | moves {string.Join(" ", board.GetComponentsInChildren<TileInfo>().Where(t => t.LegalDisplay != null).Select(t => t.name))}"
                + $" | hint {string.Join(" ", gameEvents.BestMove.Where(box => box != null).Select(box => TileUnder(box.transform.position)))}"
                + $" | menu {(quitMenu.activeSelf ? "on" : "off")} | camera {Signed(angles.x)} {Signed(angles.y)}");
        }
        // GameHandler receives OnApplicationQuit here and kills the engine process.
        Host.Quit();
    }

    static GameObject Prefab(string name, GameObject prefabs)
    {
        GameObject prefab = new GameObject(name);
        prefab.transform.parent = prefabs.transform;
        return prefab;
    }

    // Runs frames until no coroutine or tween waits.
    static void Settle()
    {
        // Always runs at least one frame, even when nothing waits.
        do Host.Frame(); while (Host.Busy);
    }

    static string TileUnder(Vector3 position)
    {
        // Casts down over every layer and returns the name of the tile collider below the hint
        // object.
        Physics.Raycast(position, Vector3.down, out RaycastHit hit, Mathf.Infinity);
        return hit.collider.name;
    }

    static float Signed(float angle)
    {
        // eulerAngles come back in [0, 360), so 350 prints as -10 and 90 stays 90.
        return angle > 180 ? angle - 360 : angle;
    }
}
