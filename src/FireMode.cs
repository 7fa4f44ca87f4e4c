/// <summary>
/// SemiAuto fires once per press of the trigger; FullAuto keeps firing while it is held.
/// </summary>
public enum FireMode
{
    SemiAuto,
    FullAuto
}
