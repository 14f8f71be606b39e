/*
 * Lists the modules of the HttpApplication that serves the current request; HttpContext.Current
 * must be non-null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace TelnoRo.WebStack.Modules.Container.Providers.Http {

	class HttpContextProvider: IHttpContextProvider {
		public List<IHttpModule> Modules {
			get {
				var modules = HttpContext.Current.ApplicationInstance.Modules;
				var loadedModules = (from key in modules.AllKeys
				select modules [key]).ToList();
				return loadedModules;
			}
		}
	}
}
