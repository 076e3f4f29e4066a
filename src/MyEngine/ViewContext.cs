namespace MyEngine
{
    /// <summary>
    /// What a view is opened with. Each view declares its own Context inside its controller.
    /// </summary>
    public abstract class ViewContext
    {
    }
}
