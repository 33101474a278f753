/// <summary>
/// A clickable object that stays selected while the player walks to it. The player holds one
/// selection at a time.
/// </summary>
public interface ISelectable
{
    void Select();

    void UnSelect();
}
