/// <summary>
/// Illustrations of the third tutorial, cast to int as the icon index of the tutorial text box
/// (TutorialController.ShowTextBox). Each value is the icon index the earlier version of the same
/// tutorial (LevelScriptTutorial03v2) showed with the same text; ID3ARROWHIRING takes the icon of
/// its hiring texts and ID3GENERALSURGERYDOCTORS the one of its hospitalization staff text.
/// </summary>
public enum TutorialIlustrations
{
    ID3ARROWHIRING = 92,
    ID3PATIENTSPANELS = 174,
    ID3BUDGET = 229,
    ID3EXITBUTTON = 231,
    ID3AMBULANCEPANEL = 250,
    ID3INTRODUCTION = 384,
    ID3ARROWDEPARTMENTANDMODE = 391,
    ID3GENERALSURGERY = 396,
    ID3GENERALSURGERYDOCTORS = 396,
    ID3HIREEMPLOYEE = 480,
    ID3TRAUMATICPATIENT = 814,
    ID3OBSERVATIONROOM = 820,
    ID3ICU = 826,
    ID3NORMAL = 836,
    ID3HIGH = 838,
}
