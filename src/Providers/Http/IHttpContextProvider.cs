/*
 * Source of loaded HTTP modules, which IoC searches for ContainerModule.
 */
using System.Collections.Generic;
using System.Web;

namespace TelnoRo.WebStack.Modules.Container.Providers.Http {
	public interface IHttpContextProvider {
		List<IHttpModule> Modules { get; }
	}
}
