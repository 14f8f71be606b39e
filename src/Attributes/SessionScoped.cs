/*
 * Class attribute that, alongside IComponent, makes ContainerModule bind the type per session.
 */
using System;
namespace TelnoRo.WebStack.Modules.Container.Attributes {
	[AttributeUsage(AttributeTargets.Class)]
	public class SessionScoped : Attribute {
	}
}
