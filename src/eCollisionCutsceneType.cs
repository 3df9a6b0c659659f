/// <summary>
/// Collision cutscene kind with explicit values 0 to 4, where None is zero.
/// </summary>
public enum eCollisionCutsceneType
{
    None = 0,
    Wall = 1,
    Car = 2,
    Train = 3,
    Hurdle = 4,
}
