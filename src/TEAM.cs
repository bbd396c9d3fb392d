/// <summary>
/// Team ids apart from the players' own: NONE is nobody's, such as the training targets.
/// </summary>
public class TEAM
{
    public const int NONE = 0;
}
