/*
 * State that ApplicationModule keeps across pipeline instances: the started flag, the live module
 * list and a kernel.
 */
using System.Collections.Generic;
using System.Web;
using Ninject;

namespace TelnoRo.WebStack.Modules.Container.Providers.Application {

	public interface IApplicationContextProvider {
		bool ApplicationStarted { get; set; }
		List<IHttpModule> LoadedModules { get; set; }
		StandardKernel Kernel { get; set; }
	}
}
