/*
 * Class attribute that, alongside IComponent, makes ContainerModule bind the type per request.
 */
using System;
namespace TelnoRo.WebStack.Modules.Container.Attributes {
	[AttributeUsage(AttributeTargets.Class)]
	public class RequestScoped : Attribute {
	}
}
