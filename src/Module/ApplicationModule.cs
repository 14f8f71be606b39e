/*
 * Base HTTP module that splits ASP.NET's per-instance Init and Dispose into one-time application
 * hooks and per-instance module hooks. Init runs Application_Start once, then Module_Start for
 * every instance. Dispose runs Module_End and calls Application_End after the last registered
 * instance leaves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using TelnoRo.WebStack.Modules.Container.Providers.Application;

namespace TelnoRo.WebStack.Modules.Container.Module {
	abstract class ApplicationModule  : IHttpModule {
		/// <summary>
		/// Static, so the start check is serialized across every instance in the app domain.
		/// </summary>
		private static readonly object ApplicationStartLock = new object ();
		readonly IApplicationContextProvider applicationContextProvider;

		public abstract void Application_Start (HttpApplication context);
		public abstract void Application_End ();
		public abstract void Module_Start (HttpApplication context);
		public abstract void Module_End ();

		/// <summary>
		/// The parameterless path uses ApplicationContextProvider, whose state is static and so
		/// shared by every instance.
		/// </summary>
		protected ApplicationModule () {
			if (applicationContextProvider == null) {
				//default to Http Application Provider
				this.applicationContextProvider = new ApplicationContextProvider ();
			}
		}

		protected ApplicationModule (IApplicationContextProvider applicationContextProvider) {
			this.applicationContextProvider = applicationContextProvider;
		}

		public virtual void Dispose() {
			Module_End ();
			applicationContextProvider.LoadedModules.Remove (this);
			// Application_End runs only once no registered module remains, for example after the
			// third of three instances is disposed.
			if (applicationContextProvider.LoadedModules.Count == 0) {
				Application_End ();
			}
		}

		#region IHttpModule implementation

		public void Init (HttpApplication context) {
			if (!applicationContextProvider.ApplicationStarted) {
				//only instantiate once (locking operation)
				lock (ApplicationStartLock) {
					//requires second check to suppress two separate threads from entering first lock
					if (!applicationContextProvider.ApplicationStarted) {
						Application_Start(context);
						// The flag is set only after Application_Start returns, so if that call
						// throws, the next Init tries again.
						applicationContextProvider.ApplicationStarted = true;
					}
				}
			}
			Module_Start (context);
			// Registered after Module_Start so that Dispose can count the remaining instances.
			applicationContextProvider.LoadedModules.Add (this);
		}

		#endregion
	}
}
