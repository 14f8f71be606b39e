/*
 * Default application state holder. All three fields are static, so every instance shares one
 * started flag, one module list and one kernel.
 */
using System.Collections.Generic;
using System.Web;
using Ninject;

namespace TelnoRo.WebStack.Modules.Container.Providers.Application {

	public class ApplicationContextProvider: IApplicationContextProvider {
		/// <summary>
		/// ApplicationModule.Init adds to this list and Dispose removes from it, to count live
		/// module instances.
		/// </summary>
		static volatile List<IHttpModule> loadedModules = new List<IHttpModule> ();
		private static volatile bool applicationStarted;
		private static volatile StandardKernel kernel;

		public  bool ApplicationStarted {
			get { return applicationStarted; }
			set { applicationStarted = value; }
		}

		public List<IHttpModule> LoadedModules {
			get { return loadedModules; }
			set { loadedModules = value; }
		}

		public StandardKernel Kernel {
			get { return kernel; }
			set { kernel = value; }
		}
	}
}
