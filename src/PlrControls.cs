/*
 * Turns mouse input into camera orbiting and chess moves while GameHandler is in the "Game" phase.
 * LateUpdate locks the cursor and orbits the Cinemachine target while the right button is held.
 * OnClick raycasts a left click to a tile, or to the tile under a clicked piece, and hands it to
 * PlayerTurnInput. That method acts only on the player's own turn: clicking an own piece shows its
 * legal tiles, and clicking a highlighted tile sends a move string such as "e2e4" to
 * RegisterPlayerMove. PieceSelected holds the chosen piece's tile between clicks.
 */
using StarterAssets;
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class PlrControls : MonoBehaviour
{
    public GameHandler GameHandler;
    public LayerMask RaycastLayerMask;
    public Vector2 MousePos = Vector2.zero;
    public Camera Camera;
    public CinemachineVirtualCamera VirtualCamera;
    public bool LockCameraPosition = false;
    public GameObject CinemachineCameraTarget;
    public float CameraAngleOverride = 0.0f;
    public float BottomClamp = -30.0f;
    public float TopClamp = 70.0f;
    public ShopUI shopUI;

    private float _cinemachineTargetYaw;
    private float _cinemachineTargetPitch;
    private StarterAssetsInputs _input;
    private PlayerInput _playerInput;
    /// <summary>
    /// Look input whose squared length is below 0.01 is ignored, so small stick drift does not turn
    /// the camera.
    /// </summary>
    private const float _threshold = 0.01f;
    bool rotatingCamera = false;
    Vector2 cursorPos;
    /// <summary>
    /// True only when the active control scheme is named exactly KeyboardMouse; every other scheme
    /// gets its look input scaled by frame time.
    /// </summary>
    private bool IsCurrentDeviceMouse
    {
        get
        {
            return _playerInput.currentControlScheme == "KeyboardMouse";
        }
    }


    /// <summary>
    /// Tile of the selected own piece, or null when nothing is selected; it is cleared after a move
    /// is sent or when an empty, unhighlighted tile is clicked.
    /// </summary>
    TileInfo PieceSelected;
    private void Start()
    {
        _input = GetComponent<StarterAssetsInputs>();
        // Yaw starts from the target's current rotation so the first drag continues from it, while
        // pitch starts at zero.
        _cinemachineTargetYaw = CinemachineCameraTarget.transform.rotation.eulerAngles.y;
        _playerInput = GetComponent<PlayerInput>();
    }

    /// <summary>
    /// Flips on each OnCloseApp call during the Game or Shop phases, to choose between enterQM and
    /// exitQM.
    /// </summary>
    private bool QMToggle = false;
    private void LateUpdate()
    {
        // The mouse position is read every frame, even outside the Game phase, because the phase
        // check comes after it.
        MousePos = Mouse.current.position.ReadValue();
        if (GameHandler.Phase != "Game")
            return;
       
        // A right press locks the cursor and starts orbiting. The release branch does not check
        // LockCameraPosition, so the cursor is unlocked on release either way.
        if (Input.GetMouseButtonDown(1) && !LockCameraPosition)
        {
            
            Cursor.lockState = CursorLockMode.Locked;
            rotatingCamera = true;
                
        }
        else if (Input.GetMouseButtonUp(1))
        {
            
            Cursor.lockState = CursorLockMode.None;
            rotatingCamera = false;
        }

        if (rotatingCamera && !LockCameraPosition)
        {
            CameraRotation();
        }


    }

    private void CameraRotation()
    {
        // if there is an input and camera position is not fixed
        if (_input.look.sqrMagnitude >= _threshold && !LockCameraPosition)
        {
            //Don't multiply mouse input by Time.deltaTime;
            float deltaTimeMultiplier = IsCurrentDeviceMouse ? 1.0f : Time.deltaTime;

            _cinemachineTargetYaw += _input.look.x * deltaTimeMultiplier;
            _cinemachineTargetPitch += _input.look.y * deltaTimeMultiplier;
        }

        // clamp our rotations so our values are limited 360 degrees
        _cinemachineTargetYaw = ClampAngle(_cinemachineTargetYaw, float.MinValue, float.MaxValue);
        _cinemachineTargetPitch = ClampAngle(_cinemachineTargetPitch, BottomClamp, TopClamp);

        // Cinemachine will follow this target
        CinemachineCameraTarget.transform.rotation = Quaternion.Euler(_cinemachineTargetPitch + CameraAngleOverride,
            _cinemachineTargetYaw, 0.0f);
    }

    /// <summary>
    /// Folds the angle once by a full turn when it passes ±360 and then clamps it, e.g. 370 becomes
    /// 10 and -400 becomes -40 before Mathf.Clamp applies the limits.
    /// </summary>
    private static float ClampAngle(float lfAngle, float lfMin, float lfMax)
    {
        if (lfAngle < -360f) lfAngle += 360f;
        if (lfAngle > 360f) lfAngle -= 360f;
        return Mathf.Clamp(lfAngle, lfMin, lfMax);
    }
    /// <summary>
    /// Acts only in the Game phase and only on the frame the left mouse button went down.
    /// </summary>
    void OnClick(InputValue value)
    {
      
        if (GameHandler.Phase != "Game")
            return;

        if (Input.GetMouseButtonDown(0))
        {
            cursorPos = Mouse.current.position.ReadValue();
            RaycastHit hit;
            // A hit on a tile is used directly; a hit on any child of a piece maps to that piece's
            // CurrentTile, so clicking a piece acts like clicking its square.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(cursorPos), out hit, Mathf.Infinity, RaycastLayerMask))
            {
                TileInfo tile = hit.collider.GetComponent<TileInfo>();
                PieceInfo piece = hit.collider.GetComponentInParent<PieceInfo>();
                if (tile != null)
                {
                    PlayerTurnInput(tile);
                }
                else if (piece != null)
                {
                    tile = piece.CurrentTile;
                    PlayerTurnInput(tile);
                }
            }

        }
    }

    public void OnCloseApp()
    {
        // Contains matches any phase name that holds Game or Shop.
        if (GameHandler.Phase.Contains("Game") || GameHandler.Phase.Contains("Shop"))
        {
            if (QMToggle)
            {
                shopUI.exitQM();
                QMToggle = !QMToggle;
            }
            else
            {
                shopUI.enterQM();
                QMToggle = !QMToggle;
            }
        }
    }

    void PlayerTurnInput(TileInfo tile)

    {
        // Input is ignored for spectators, and unless WhiteTurn equals "w" when playing white or
        // "b" when playing black.
        if (GameHandler.Spectate)
            return;

        string plrType = GameHandler.PlayWhite ? "w" : "b";

        if (GameHandler.WhiteTurn != plrType)
            return;

        // Unity's bool conversion of the component makes a destroyed piece count as an empty tile.
        if (tile.PieceOccupied)
        {
            PieceInfo p = tile.PieceOccupied;
            // An own piece on a highlighted tile is a move's target (IlVanticano's swap), not a selection.
            if (GameHandler.PlayWhite == p.isWhite && tile.LegalDisplay == null)
            {
                // An own piece with no available moves cannot be selected, and choosing another
                // own piece hides the old highlights before showing the new ones.
                if (p.AvailibleMoves.Count > 0)
                {
                    if (PieceSelected==null)
                    {
                        PieceSelected = tile;
                        GameHandler.DisplayLegalMoves(tile);
                    }
                    else
                    {
                        PieceSelected = tile;
                        GameHandler.HideLegalMoves();
                        GameHandler.DisplayLegalMoves(tile);
                    }
                }

            }
            else
            {
                // An enemy piece on a highlighted tile becomes a capture; clicks on an
                // unhighlighted enemy piece, or with nothing selected, do nothing.
                if (PieceSelected != null)
                if (tile.LegalDisplay != null)
                {
                    // Joins the lower-cased from-tile and to-tile names, e.g. tiles E2 and E4 give
                    // "e2e4".
                    var MoveString = (PieceSelected.name + tile.name).ToLower();
                        if (PieceSelected.PieceOccupied.PieceName=="Pawn" || PieceSelected.PieceOccupied.PieceName=="Sergeant")
                        {
                            // Only the last rank of the player's side (8 for white, 1 for black)
                            // triggers promotion, and always to a queen, e.g. "e7e8q".
                            if (tile.name[1] == (GameHandler.PlayWhite ? '8' : '1'))
                            {
                                MoveString += 'q';
                            }
                        }
                        // Highlights and the selection are cleared before the move is handed on,
                        // so the next click starts fresh.
                        GameHandler.HideLegalMoves();
                        PieceSelected = null;
                        GameHandler.RegisterPlayerMove(MoveString);
                    }
            }


        }
        else if (!tile.PieceOccupied)
        {
            if (PieceSelected != null)
            {
                if (tile.LegalDisplay!= null)
                {
                    var MoveString = (PieceSelected.name + tile.name).ToLower();
                    if (PieceSelected.PieceOccupied.PieceName == "Pawn" || PieceSelected.PieceOccupied.PieceName=="Sergeant")
                    {
                        if (tile.name[1] == (GameHandler.PlayWhite ? '8' : '1'))
                        {
                            MoveString += 'q';
                        }
                    }
                    GameHandler.HideLegalMoves();
                    PieceSelected = null;
                    GameHandler.RegisterPlayerMove(MoveString);
                }
                else
                {
                    // Clicking an empty tile outside the highlights drops the selection and its
                    // highlights.
                    PieceSelected = null;
                    GameHandler.HideLegalMoves();
                }
            }
        }
    }
}
