/// <summary>
/// Where the tutorial text box stands: its usual place, or beside the doctor mode or hardcore mode
/// controls that the DLC tutorial points at while the box is shown.
/// </summary>
public enum TutorialTextBoxPosition
{
    Default,
    DoctorMode,
    HardCoreMode,
}
