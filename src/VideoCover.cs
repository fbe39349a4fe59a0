/// <summary>
/// The type of ContentManager's cVideo field, which nothing uses.
/// </summary>
public class VideoCover
{
}
