/*
 * Lifecycle contract that ContainerModule drives: Begin at scope start, then End, then Dispose.
 */
namespace TelnoRo.WebStack.Modules.Container.Components {
  public interface IComponent {
    void Begin ();
    void End ();
    void Dispose ();
  }
}
