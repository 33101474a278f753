/// <summary>
/// States of the player's StateKitLite machine (Player); each has its Name_Enter, Name_Tick or
/// Name_Exit methods in Player. Inactive comes first: the player starts in it, outside the game
/// scene.
/// </summary>
public enum PlayerState
{
    Inactive,
    Teleport,
    Winded,
    Initialize,
    Idle,
    Item,
    ShowSlotMenu,
    CheckMeter,
    CheckPlates,
    CheckTiresReturn,
    CheckTires,
    CheckLights,
    SearchCar,
    PlaceTicket,
    FillOutTicket,
    Dispute,
    Intercom,
    Interior,
    Talk,
    EventRadioCalled,
    NonEventRadioCalled,
    Approach,
    Move,
    ChooseCarForTow,
    WaitForPoliceman,
    ChooseCarForTicket,
    Aim,
    Shoot,
    WaitForEnemy,
    Reload,
    Terminated,
    Dead,
    AlleyDead,
    Die,
    ChooseCarForReport
}
