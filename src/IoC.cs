/*
 * Static facade that lets code outside the container reach the ContainerModule loaded into the
 * current HttpApplication and forward BuildUp, Clear, IsRegistered, Register and Get to it. Each
 * call looks the module up afresh. The kernel is static in ContainerModule, so whichever instance
 * is found works on the same bindings.
 */
using System;
using System.Linq;
using System.Web;
using TelnoRo.WebStack.Modules.Container.Configuration;
using TelnoRo.WebStack.Modules.Container.Module;
using TelnoRo.WebStack.Modules.Container.Providers.Application;
using TelnoRo.WebStack.Modules.Container.Providers.Http;
using TelnoRo.WebStack.Modules.Container.Providers.Session;
using Ninject;

namespace TelnoRo.WebStack.Modules.Container {
	public class IoC {
		/// <summary>
		/// Created lazily on first use and internal so it can be replaced; the default reads
		/// HttpContext.Current and needs a live request.
		/// </summary>
		internal static volatile IHttpContextProvider HttpContextProvider;

		public static void BuildUp<T> (T instance)
			where T : class
		{
			var mod = GetContainerInstance ();
			if (mod == null) {
				// Thrown when no ContainerModule is among the application's modules.
				throw new InvalidOperationException ("No container is configured");
			}

			mod.BuildUp (instance);
		}

		public static void Clear ()
		{
			var mod = GetContainerInstance ();
			if (mod == null) {
				throw new InvalidOperationException ("No container is configured");
			}

			mod.Clear ();
		}

		public static bool IsRegistered (Type type)
		{
			var mod = GetContainerInstance ();
			if (mod == null) {
				throw new InvalidOperationException ("No container is configured");
			}

			return mod.IsRegistered (type);
		}

		public static void Register<T> (Type type, T t)
			where T : class
		{
			var mod = GetContainerInstance ();
			if (mod == null) {
				throw new InvalidOperationException ("No container is configured");
			}

			mod.Register<T> (type, t);
		}

		public static T Get<T> ()
			where T : class
		{
			var mod = GetContainerInstance ();
			if (mod == null) {
				throw new InvalidOperationException ("No container is configured");
			}

			return mod.Get<T> ();
		}

		private static ContainerModule GetContainerInstance ()
		{
			if (HttpContextProvider == null) {
				HttpContextProvider = new HttpContextProvider ();
			}

			// Returns the first ContainerModule in module order, or null when none is loaded.
			return HttpContextProvider.Modules.OfType<ContainerModule> ().FirstOrDefault ();
		}
	}
}
