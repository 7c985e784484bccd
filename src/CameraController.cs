/*
 * A single shared instance moves and zooms the main camera over an isometric floor map. Each
 * frame, Update applies keyboard panning, optional edge scrolling and middle-button dragging as
 * translations of Camera.main. It then converts the result to world space, clamps it to the
 * current floor plus a margin, adds a developer velocity, writes the position back and reports it
 * to the Listener with zoom and indoor/outdoor ratios. Manual panning turns off the
 * character-follow flags on the two panels. Zoom methods change orthographicSize within the
 * database tweakable bounds, and the ForceTo and Rotate methods set the position directly, adding
 * floor index times FLOOR_HEIGHT to y.
 */
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Keyboard speed is units per second at full axis. The two mouse speeds are also multiplied by
    /// orthographicSize, so the same input covers more ground when zoomed out.
    /// SCROLL_SPEED_MOUSE_EDGE works out to 0.025 per unit of multiplier.
    /// </summary>
    public const float SCROLL_SPEED_KEYBOARD = 50.0f;
    public const float SCROLL_SPEED_MOUSE = 0.0025f;
    public const float SCROLL_SPEED_MOUSE_EDGE = 0.25f / 10.0f;

    // Globals
    public static CameraController sm_instance;
    /// <summary>
    /// When false, Update returns at once, so that frame has no panning, clamping or Listener
    /// update.
    /// </summary>
    public bool m_enabled = true;
    /// <summary>
    /// Only m_characterPanel is null-checked before the follow flags are cleared, and
    /// m_controlledDoctorsPanel is used whenever it is set, so both must be assigned together.
    /// </summary>
    public GameObject m_characterPanel;
    public GameObject m_controlledDoctorsPanel;
    /// <summary>
    /// Screen position stored by the previous UpdateDragging or InterruptDragging call; the drag
    /// delta is measured against it.
    /// </summary>
    private Vector2 m_lastMouseCoords;
    /// <summary>
    /// Developer-only drift in camera units per second, changed by keypad presses and added after
    /// clamping.
    /// </summary>
    private Vector2 m_velocity;

    /// <summary>
    /// First Awake wins: a second instance destroys its own GameObject and leaves sm_instance on
    /// the first.
    /// </summary>
    public void Awake()
    {
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (!m_enabled)
        {
            return;
        }
        // Pan view keyboard
        //
        float vert = Input.GetAxis("Vertical");
        float horz = Input.GetAxis("Horizontal");
        // Caps the frame time so a stall cannot throw the camera far; for example, a 1 s hitch
        // moves at most 50 * 0.25 = 12.5 units at full axis.
        float deltaTime = Mathf.Min(Time.deltaTime, 0.25f);
        Camera.main.transform.Translate(new Vector3(0.0f, vert * SCROLL_SPEED_KEYBOARD * deltaTime, 0.0f));
        Camera.main.transform.Translate(new Vector3(horz * SCROLL_SPEED_KEYBOARD * deltaTime, 0.0f, 0.0f));

        // Any nonzero keyboard axis counts as manual panning and stops the selected character from
        // being followed.
        if (System.Math.Abs(vert) > 0.0f || System.Math.Abs(horz) > 0.0f)
        {            
            if (m_characterPanel != null) 
            {
                m_characterPanel.GetComponent<CharacterPanelController>().m_follow = false;
                m_characterPanel.GetComponent<CharacterPanelController>().UpdateFollowButton();
                m_controlledDoctorsPanel.GetComponent<ControlledDoctorsPanelController>().m_followEnabled = false;
            }         
        }

        // Pan view mouse
        //
        if (SettingsManager.Instance.m_viewSettings.m_edgeScrolling.m_value)
        {
            // Edge scroll speed and border width are read from the database each frame, so tweaks
            // apply immediately.
            UpdateMouseScrolling(
                Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EDGE_SCROLLING_SPEED").Value,
                Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EDGE_SCROLLING_AREA").Value
                );
        }

        // Runs even when no button is held, so m_lastMouseCoords stays current and the first
        // dragged frame does not jump.
        UpdateDragging();

        // Update GLib::Listener which allows to cull objects and do proximity checks for objects.
        Vector3 position = Camera.main.transform.position;

        // We need to manually clamp the camera on the current floor, otherwise we risk getting lost
        if (Hospital.Instance.GetCurrentFloor() != null)
        {
            // Clamping is done in world tile space: the camera's x and y (z dropped) are
            // converted, limited to [0, size + gap] on each axis, then converted back, keeping the
            // original z.
            Vector3 worldPos = IsometricUtils.IsometricToWorld(new Vector3(position.x, position.y, 0));

            if (worldPos.x < 0.0f)
            {
                worldPos.x = 0;
            }

            if (worldPos.y < 0.0f)
            {
                worldPos.y = 0;
            }

            // We also allow the camera ot wander af little bit further than the ground tiles so that the user won't be confused
            int gap = 3 * Hospital.Instance.m_floors.Count;
            if (worldPos.x > Hospital.Instance.GetCurrentFloor().Size.m_x + gap)
            {
                worldPos.x = Hospital.Instance.GetCurrentFloor().Size.m_x + gap;
            }

            if (worldPos.y > Hospital.Instance.GetCurrentFloor().Size.m_y + gap)
            {
                worldPos.y = Hospital.Instance.GetCurrentFloor().Size.m_y + gap;
            }
            Vector3 isometricPos = IsometricUtils.WorldToIsometric(worldPos);
            position = new Vector3(isometricPos.x, isometricPos.y, position.z);

            //See if we have a velocity selected for controls
            UpdateVelocityControls();

            // Velocity is added after the clamp and uses the uncapped Time.deltaTime, so the
            // camera can sit outside the bounds until next frame's clamp.
            position.x += m_velocity.x * Time.deltaTime;
            position.y += m_velocity.y * Time.deltaTime;

            Camera.main.transform.position = new Vector3(position.x, position.y, position.z);

            //Now get the indoor outdoor ratio based on world position. Valid only for horizontal floor first pass.
            float indoorOutdoorRatio = Hospital.Instance.GetCurrentFloor().GetIndoorOutdoorRatio(new Vector2i((int)worldPos.x, (int)worldPos.y));

            //Camera is moving now. It's orthographicSize determines the culling size
            int zoomMin = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MIN_VIEW_SIZE").Value;
            int zoomMax = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_VIEW_SIZE").Value;
            // zoomRatio is 0 at the minimum view size and 1 at the maximum. For example, min 4,
            // max 24 and size 14 give 10 / 20 = 0.5; a size below the minimum after a Ctrl zoom
            // gives a negative ratio.
            float zoomRange = zoomMax - zoomMin;
            float zoomRatio = ((Camera.main.orthographicSize) - zoomMin) / zoomRange;
            Listener.Instance.Update(new Vector3(position.x, position.y, position.z), Camera.main.orthographicSize, zoomRatio, indoorOutdoorRatio, Hospital.Instance.m_currentFloorIndex);
        }
    }

    /// <summary>
    /// Works only in developer builds. Each keypress adds one fixed step: Keypad9 adds (1, 0.5),
    /// Keypad1 subtracts it, Keypad7 adds (-1, 0.5) and Keypad3 adds (1, -0.5). Presses accumulate,
    /// so pressing 9 twice gives (2, 1); Keypad5 stops the drift.
    /// </summary>
    private void UpdateVelocityControls()
    {
        if (DebugControllerEngine.DEVELOPER_BUILD)
        {
            if (Input.GetKeyDown(KeyCode.Keypad9))
            {
                m_velocity.x += 1 * 1;
                m_velocity.y += 0.5f * 1;
            }
            if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                m_velocity.x += 1 * -1;
                m_velocity.y += 0.5f * -1;
            }
            if (Input.GetKeyDown(KeyCode.Keypad7))
            {
                m_velocity.x -= 1f;
                m_velocity.y += 0.5f;
            }
            if (Input.GetKeyDown(KeyCode.Keypad3))
            {
                m_velocity.x += 1f;
                m_velocity.y -= 0.5f;
            }
            if (Input.GetKeyDown(KeyCode.Keypad5))
            {
                m_velocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Converts the camera's x and y to world tile coordinates. With compensateFloorOffset, it
    /// first subtracts currentFloorIndex * FLOOR_HEIGHT, undoing the offset that ForceTo and the
    /// Rotate methods add.
    /// </summary>
    public GLib.Vector2f GetWorldPosition(bool compensateFloorOffset = false)
    {
        Vector3 pos = Camera.main.transform.position;

        if (compensateFloorOffset)
        {
            pos -= new Vector3(0, Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT, 0);
        }

        Vector3 worldPos = IsometricUtils.IsometricToWorld(new Vector3(pos.x, pos.y, 0));
        return new GLib.Vector2f(worldPos.x, worldPos.y);
    }

    /// <summary>
    /// Each edge is tested separately, so a corner scrolls diagonally. Speed is 0.025 * multiplier
    /// * deltaTime * orthographicSize; for example, multiplier 10 at size 20 and 60 fps gives about
    /// 0.083 units per frame.
    /// </summary>
    private void UpdateMouseScrolling(int multiplier, int scrollAreaPixels)
    {
        float mousePosX = Input.mousePosition.x;
        float mousePosY = Input.mousePosition.y;
        if (mousePosX < scrollAreaPixels)
        {
            Camera.main.transform.Translate(Vector3.left * SCROLL_SPEED_MOUSE_EDGE * multiplier * Time.deltaTime * Camera.main.orthographicSize);
        }
        if (mousePosX >= Screen.width - scrollAreaPixels)
        {
            Camera.main.transform.Translate(Vector3.right * SCROLL_SPEED_MOUSE_EDGE * multiplier * Time.deltaTime * Camera.main.orthographicSize);
        }
        if (mousePosY < scrollAreaPixels)
        {
            Camera.main.transform.Translate(Vector3.down * SCROLL_SPEED_MOUSE_EDGE * multiplier * Time.deltaTime * Camera.main.orthographicSize);
        }
        if (mousePosY >= Screen.height - scrollAreaPixels)
        {
            Camera.main.transform.Translate(Vector3.up * SCROLL_SPEED_MOUSE_EDGE * multiplier * Time.deltaTime * Camera.main.orthographicSize);
        }
    }

    /// <summary>
    /// While the middle button is held, the camera moves by previous minus current cursor position,
    /// so the map follows the cursor. At size 20, a 100-pixel drag moves 100 * 0.0025 * 20 = 5
    /// units.
    /// </summary>
    private void UpdateDragging()
    {
        var mouseCoords = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        if (Input.GetMouseButton(2))
        {
            if (m_characterPanel != null)
            {
                m_characterPanel.GetComponent<CharacterPanelController>().m_follow = false;
                m_characterPanel.GetComponent<CharacterPanelController>().UpdateFollowButton();
                m_controlledDoctorsPanel.GetComponent<ControlledDoctorsPanelController>().m_followEnabled = false;
            }
            Camera.main.transform.Translate((m_lastMouseCoords - mouseCoords) * SCROLL_SPEED_MOUSE * Camera.main.orthographicSize);

            if (LogisticsUIController.Instance != null)
            {
                LogisticsUIController.Instance.UpdateWorkspacePanels(false);
            }
        }

        m_lastMouseCoords = mouseCoords;
    }

    /// <summary>
    /// Resets the stored cursor position so the next dragged frame measures from here instead of
    /// jumping by the movement since the last update.
    /// </summary>
    public void InterruptDragging()
    {
        var mouseCoords = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        m_lastMouseCoords = mouseCoords;
    }

    /// <summary>
    /// Places the camera directly, with z fixed at -10 and y raised by the floor offset. The floor
    /// clamp applies only on the next Update.
    /// </summary>
    public void ForceTo(Vector2i worldPosition, int floorIndex)
    {
        Vector3 position = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, 0.0f));
        position.z = -10.0f;
        position.y += floorIndex * IsometricUtils.FLOOR_HEIGHT;
        Camera.main.transform.position = position;
    }

    /// <summary>
    /// Same as the Vector2i overload, for fractional world coordinates.
    /// </summary>
    public void ForceTo(Vector2f worldPosition, int floorIndex)
    {
        Vector3 position = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, 0.0f));
        position.z = -10.0f;
        position.y += floorIndex * IsometricUtils.FLOOR_HEIGHT;
        Camera.main.transform.position = position;
    }

    /// <summary>
    /// The parameters of this method are in the 'true' coordinate system, but the actual camera position is not.
    /// Set the actual camera position by accounting for the IsometricCameraUtils rotation.
    /// </summary>
    public void ForceToWithCameraRotation(Vector2f worldPosition, int floorIndex)
    {
        // The target is rotated into camera-relative coordinates before the isometric conversion;
        // the rest matches ForceTo.
        Vector2f cameraRelativePosition = IsometricCameraUtils.GetRotatedPositionInverse(worldPosition.m_x, worldPosition.m_y);
        Vector3 position = IsometricUtils.WorldToIsometric(new Vector3(cameraRelativePosition.m_x, cameraRelativePosition.m_y, 0.0f));
        position.z = -10.0f;
        position.y += floorIndex * IsometricUtils.FLOOR_HEIGHT;
        Camera.main.transform.position = position;
    }

    /// <summary>
    /// A smaller orthographicSize means closer. Each step subtracts 2 with a floor of 2, snaps down
    /// to a multiple of 4 above 16, then clamps to zoomMin unless Ctrl is held. For example, 24
    /// becomes 22 and snaps to 20, while 18 becomes 16 and stays there.
    /// </summary>
    public void ZoomIn()
    {
        int zoomMin = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MIN_VIEW_SIZE").Value;
        if (Camera.main.orthographicSize > zoomMin || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            // Can always zoom in when control is held down
            Camera.main.orthographicSize -= 2.0f;
            Camera.main.orthographicSize = System.Math.Max(Camera.main.orthographicSize, 2.0f);

            if (Camera.main.orthographicSize > 16.0f)
            {
                // This is to make the magic math right for some obscure sprite manipulations
                Camera.main.orthographicSize = (int)(Camera.main.orthographicSize / 4.0f) * 4.0f;
            }

            // Only clamp to zoomMin while the dev hotkey isn't enabled
            if (!(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                Camera.main.orthographicSize = System.Math.Max(zoomMin, Camera.main.orthographicSize);
            }

            // Inform all those interested in knowing zoom level has changed
            if (MapEditorController.sm_instance != null)
            {
                MapEditorController.sm_instance.OnZoomChange();
                // Workspace panels are refreshed here only when the map editor instance exists.
                LogisticsUIController.Instance.UpdateWorkspacePanels(false);
            }
        }
    }

    /// <summary>
    /// Steps out only while below zoomMax. Above 16, it adds a second 2 and snaps down to a
    /// multiple of 4: 16 goes to 18, then 20; 20 goes to 24; 14 goes only to 16.
    /// </summary>
    public void ZoomOut()
    {
        int zoomMax = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_VIEW_SIZE").Value;
        if (Camera.main.orthographicSize < zoomMax)
        {
            Camera.main.orthographicSize += 2.0f;

            if (Camera.main.orthographicSize > 16.0f)
            {
                // This is to make the magic math right for some obscure sprite manipulations
                Camera.main.orthographicSize += 2.0f;
                Camera.main.orthographicSize = (int)(Camera.main.orthographicSize / 4.0f) * 4.0f;
            }

            // Inform all those interested in knowing zoom level has changed
            if (MapEditorController.sm_instance != null)
            {
                MapEditorController.sm_instance.OnZoomChange();
                LogisticsUIController.Instance.UpdateWorkspacePanels(false);
            }
        }
    }

    /// <summary>
    /// Normalizes against the maximum only, so 1 means fully zoomed out; for example, size 12 with
    /// max 24 gives 0.5.
    /// </summary>
    public float GetZoomLevel()
    {
        int max = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_VIEW_SIZE").Value;
        return Camera.main.orthographicSize / max;
    }

    /// <summary>
    /// Inverse of GetZoomLevel, clamped to the tweakable bounds; for example, zoom 0.1 with min 4
    /// and max 24 gives 2.4, raised to 4. It neither snaps to multiples of 4 nor notifies the map
    /// editor.
    /// </summary>
    public void SetZoomSafe(float zoom)
    {
        int zoomMin = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MIN_VIEW_SIZE").Value;
        int zoomMax = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MAX_VIEW_SIZE").Value;
        float ortho = zoom * zoomMax;
        float orthoSafe = System.Math.Max(zoomMin, System.Math.Min(ortho, zoomMax));
        Camera.main.orthographicSize = orthoSafe;
    }

    /// <summary>
    /// Sets the minimum view size, the closest zoom.
    /// </summary>
    public void SetMaxZoom()
    {
        int zoomMin = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_MIN_VIEW_SIZE").Value;
        Camera.main.orthographicSize = zoomMin;
    }

    /// <summary>
    /// Keeps the same tile centred after a clockwise quarter turn by mapping floor-local (x, y) to
    /// (sizeY - y, x), then re-adding the floor offset and keeping z. For example, on a 40x30
    /// floor, (10, 5) becomes (25, 10). It does nothing without a current floor.
    /// </summary>
    public void RotateCW()
    {
        Vector3 camPos = Camera.main.transform.position;
        Floor f = Hospital.Instance.GetCurrentFloor();

        if (f != null)
        {
            Vector2f cameraWorldPos = GetWorldPosition(true);
            Vector3 cameraPosInWorld = new Vector3(cameraWorldPos.m_x, cameraWorldPos.m_y, 0.0f);
            Vector3 newCameraPosInWorld = new Vector3(f.m_size.m_y - cameraPosInWorld.y, cameraPosInWorld.x, 0.0f);
            Vector3 newCameraPos = IsometricUtils.WorldToIsometric(newCameraPosInWorld);
            Camera.main.transform.position = new Vector3(newCameraPos.x, newCameraPos.y + (Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT), camPos.z);
        }
    }

    /// <summary>
    /// Counter-clockwise counterpart, mapping (x, y) to (y, sizeX - x); for example, on a 40x30
    /// floor, (10, 5) becomes (5, 30).
    /// </summary>
    public void RotateCCW()
    {
        Vector3 camPos = Camera.main.transform.position;
        Floor f = Hospital.Instance.GetCurrentFloor();

        if (f != null)
        {
            Vector2f cameraWorldPos = GetWorldPosition(true);
            Vector3 cameraPosInWorld = new Vector3(cameraWorldPos.m_x, cameraWorldPos.m_y, 0.0f);
            Vector3 newCameraPosInWorld = new Vector3(cameraPosInWorld.y, f.m_size.m_x - cameraPosInWorld.x, 0.0f);
            Vector3 newCameraPos = IsometricUtils.WorldToIsometric(newCameraPosInWorld);
            Camera.main.transform.position = new Vector3(newCameraPos.x, newCameraPos.y + (Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT), camPos.z);
        }
    }
}
