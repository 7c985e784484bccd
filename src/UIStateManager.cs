/// <summary>
/// State of the UI.
/// </summary>
public class UIStateManager {

    /// <summary>
    /// The instance is created eagerly when the type initializes, and the private constructor keeps
    /// it as the only one.
    /// </summary>
    static UIStateManager sm_instance = new UIStateManager();

    UIState m_state;

    private UIStateManager() {
        m_state = UIState.Normal;
    }

    public static UIStateManager GetInstance() {
        return sm_instance;
    }

    /// <summary>
    /// Any state other than Dialog or Normal leaves the camera flag unchanged, and
    /// CameraController.sm_instance must exist before this call.
    /// </summary>
    public void SetState(UIState state) {
        m_state = state;

        switch (m_state) {
            case UIState.Dialog:
                CameraController.sm_instance.m_enabled = false;
                break;
            case UIState.Normal:
                CameraController.sm_instance.m_enabled = true;
                break;
        }
    }

    public UIState GetState() {
        return m_state;
    }
}
