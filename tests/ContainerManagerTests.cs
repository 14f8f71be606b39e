/*
 * Checks ContainerManager with fake application and session state. Managers that share application
 * state share one container. Request scoped bindings follow HttpContext.Current, and session
 * scoped bindings follow the session's stored values.
 */
using System.Linq;
using TelnoRo.WebStack.Modules.Container.Providers.ContainerFactory;
using Ninject;
using Xunit;

namespace TelnoRo.WebStack.Modules.Container.Tests {
	public class ContainerManagerTests {
		[Fact]
		public void ManagersSharingAnApplicationContextSeeOneContainer ()
		{
			var application = new ApplicationState ();
			var first = new ContainerManager (application, new SessionState (), new StandardKernel ());
			// The second manager gets whatever kernel the shared application state holds once the
			// first is built, so both work on one container.
			var second = new ContainerManager (application, new SessionState (), application.Kernel);

			first.RegisterTypeToInterfacesAsApplicationScoped (typeof (Clock), new[] { typeof (IClock), typeof (IApplicationComponent) });
			// An application scoped type resolves to one instance, whether it is asked for by its
			// interface or listed among application components.
			Assert.Same (second.Get<IClock> (), first.GetComponents<IApplicationComponent> ().Single ());
			var needsClock = new NeedsClock ();
			second.BuildUp (needsClock);
			Assert.Same (first.Get<IClock> (), needsClock.Clock);

			first.RegisterTypeToInterfaces (typeof (Greeter), new[] { typeof (IGreeter) });
			Assert.IsType<Greeter> (second.GetAll<IGreeter> ().Single ());
			second.Unregister (typeof (IGreeter));
			Assert.False (first.IsRegistered (typeof (IGreeter)));
			var greeter = new Greeter ();
			second.Register<IGreeter> (typeof (IGreeter), greeter);
			Assert.Same (greeter, first.Get<IGreeter> ());

			// Clear drops every binding, including ones the other manager registered.
			second.Clear ();
			Assert.False (first.IsRegistered (typeof (IClock)));
		}

		[Fact]
		public void RequestAndSessionScopesFollowTheRequestAndTheSession ()
		{
			var session = new SessionState ();
			var manager = new ContainerManager (new ApplicationState (), session, new StandardKernel ());
			manager.RegisterTypeToInterfacesAsRequestScoped (typeof (Basket), new[] { typeof (IBasket) });
			manager.RegisterTypeToInterfacesAsSessionScoped (typeof (Cart), new[] { typeof (ICart) });

			Host.NewRequest ();
			var basket = manager.Get<IBasket> ();
			var cart = manager.Get<ICart> ();
			Assert.Same (basket, manager.Get<IBasket> ());
			// A fresh HttpContext.Current counts as a new request: the request scoped instance
			// changes while the session scoped one stays.
			Host.NewRequest ();
			Assert.NotSame (basket, manager.Get<IBasket> ());
			Assert.Same (cart, manager.Get<ICart> ());
			// Emptying the session's values acts as a new session.
			session.Values.Clear ();
			Assert.NotSame (cart, manager.Get<ICart> ());
		}
	}
}
