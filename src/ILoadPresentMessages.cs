/// <summary>
/// Marks a pickup whose models are set up from the present (today's) server data when it loads.
/// </summary>
public interface ILoadPresentMessages
{
}
