/*
 * Empty interface extending Components.IComponent, giving implementers a separate type to match
 * on.
 */
namespace TelnoRo.WebStack.Modules.Container
{
    public interface IRequestComponent : Components.IComponent
    {
    } 
}
