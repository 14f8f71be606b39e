namespace TelnoRo.WebStack.Modules.Container
{
    /// <summary>
    /// Component tied to each user session: gets begin and end notices per session, and can be
    /// disposed.
    /// </summary>
    public interface ISessionComponent : Components.IComponent
    {
    } 
}
