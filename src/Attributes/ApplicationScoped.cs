/*
 * Class attribute that, alongside IComponent, makes ContainerModule bind the type as a singleton.
 */
using System;
namespace TelnoRo.WebStack.Modules.Container.Attributes {
	[AttributeUsage(AttributeTargets.Class)]
	public class ApplicationScoped : Attribute {
	}
}
