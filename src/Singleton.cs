/// <summary>
/// Holds one eagerly created T, shared through Instance.
/// </summary>
public class Singleton<T> where T : new()
{
    protected static readonly T ms_Instance = new T();
    public static T Instance => ms_Instance;

    protected Singleton()
    {
    }
}
