/*
 * Fakes the host for the container tests and defines the components they bind. The components
 * record each notice they receive, and one class carries conflicting scopes so that starting can
 * be checked to fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using TelnoRo.WebStack.Modules.Container.Attributes;
using TelnoRo.WebStack.Modules.Container.Components;
using TelnoRo.WebStack.Modules.Container.Module;
using TelnoRo.WebStack.Modules.Container.Providers.Application;
using TelnoRo.WebStack.Modules.Container.Providers.Http;
using TelnoRo.WebStack.Modules.Container.Providers.Session;
using Ninject;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace TelnoRo.WebStack.Modules.Container.Tests {
	// The host's side of the module: configuration, application state, session state and events,
	// and the module list that IoC searches.
	class Configured : Configuration.IConfigurationProvider {
		public IEnumerable<Type> ActiveTypes { get; set; }
		public bool AutoDiscover { get; set; }
	}

	class ApplicationState : IApplicationContextProvider {
		public bool ApplicationStarted { get; set; }
		public List<IHttpModule> LoadedModules { get; set; } = new List<IHttpModule> ();
		/// <summary>
		/// Starts null; ContainerManagerTests passes this value to a second manager so that it
		/// shares the first manager's kernel.
		/// </summary>
		public StandardKernel Kernel { get; set; }
	}

	class SessionState : ISessionContextProvider {
		public Dictionary<string, object> Values = new Dictionary<string, object> ();
		public event EventHandler Start;
		public event EventHandler End;
		public bool HasHandlers { get { return Start != null || End != null; } }
		/// <summary>
		/// The handler is invoked directly, so raising with none attached throws; call this only
		/// after the module has subscribed.
		/// </summary>
		public void RaiseStart () { Start (this, EventArgs.Empty); }
		public void RaiseEnd () { End (this, EventArgs.Empty); }
		/// <summary>
		/// A missing key yields null instead of throwing.
		/// </summary>
		public object GetSessionStateValue (string key) { object value; Values.TryGetValue (key, out value); return value; }
		/// <summary>
		/// Returns the stored value and overwrites any earlier value for the key.
		/// </summary>
		public object SetSessionStateValue (string key, object value) { return Values [key] = value; }
	}

	class LoadedModules : IHttpContextProvider {
		public List<IHttpModule> Modules { get; set; } = new List<IHttpModule> ();
	}

	static class Host {
		/// <summary>
		/// The modules ASP.NET makes for as many application instances, each with its own session
		/// events, all made before the first Init; IoC looks in the last.
		/// </summary>
		public static ContainerModule[] Start (int instances, bool autoDiscover, params Type[] types)
		{
			// Every module shares this one application state, while each gets its own session
			// state, kernel and configuration.
			var application = new ApplicationState ();
			var modules = new ContainerModule [instances];
			for (var i = 0; i < instances; i++) {
				modules [i] = new ContainerModule (new Configured { ActiveTypes = types, AutoDiscover = autoDiscover },
					new SessionState (), new StandardKernel (), application);
			}
			foreach (var module in modules) {
				module.Init (new HttpApplication ());
			}
			// instances must be at least one, or this index throws.
			IoC.HttpContextProvider = new LoadedModules { Modules = { modules [instances - 1] } };
			return modules;
		}

		public static void NewRequest ()
		{
			// A new HttpContext stands for a new request, so anything scoped to
			// HttpContext.Current is made afresh; response output is discarded.
			HttpContext.Current = new HttpContext (new HttpRequest ("", "http://localhost/", ""), new HttpResponse (TextWriter.Null));
		}
	}

	// Components record the notices they get, in order.
	public abstract class Recorder : IComponent {
		/// <summary>
		/// Keeps the order of notices, which ContainerModuleTests compares against its expected
		/// sequences.
		/// </summary>
		public List<string> Calls = new List<string> ();
		public void Begin () { Calls.Add ("Begin"); }
		public void End () { Calls.Add ("End"); }
		public void Dispose () { Calls.Add ("Dispose"); }
	}

	public interface IClock { }
	public class Clock : Recorder, IApplicationComponent, IClock { }
	[ApplicationScoped] public class Cache : Recorder { }
	public interface IBasket { }
	public class Basket : Recorder, IRequestComponent, IBasket { }
	[RequestScoped] public class Audit : Recorder { }
	public interface ICart { }
	public class Cart : Recorder, ISessionComponent, ICart { }
	[SessionScoped] public class Visits : Recorder { }
	/// <summary>
	/// Carries two scope attributes, which the module rejects when starting.
	/// </summary>
	[ApplicationScoped, RequestScoped] public class TwoScopes : Recorder { }
	public interface IGreeter { }
	public class Greeter : IGreeter { }
	/// <summary>
	/// Has no scope marker and no interface beyond IComponent.
	/// </summary>
	public class Unmarked : Recorder { }
	public class NeedsClock {
		/// <summary>
		/// BuildUp fills this because of the Inject attribute.
		/// </summary>
		[Inject] public IClock Clock { get; set; }
	}
}
