/*
 * Empty interface that adds no members to Components.IComponent, only a distinct type.
 */
namespace TelnoRo.WebStack.Modules.Container
{
    public interface IApplicationComponent : Components.IComponent
    {
    } 
}
