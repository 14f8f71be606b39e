/*
 * Drives ContainerModule through the fake host. Application components begin once however many
 * application instances start. Request and session components end, then dispose, when their
 * request or session closes. Only the last disposed module ends the application. The static IoC
 * front serves components through whichever module it is pointed at.
 */
using System;
using TelnoRo.WebStack.Modules.Container.Components;
using TelnoRo.WebStack.Modules.Container.Module;
using Xunit;

namespace TelnoRo.WebStack.Modules.Container.Tests {
	public class ContainerModuleTests {
		/// <summary>
		/// Expected call sequences from a Recorder: begun only, or begun, ended and disposed in
		/// that order.
		/// </summary>
		static readonly string[] Begun = { "Begin" };
		static readonly string[] Ended = { "Begin", "End", "Dispose" };

		[Fact]
		public void StartBeginsEachApplicationComponentOnceOnOneSharedInstance ()
		{
			// Two modules init against one shared application state, yet each component is begun
			// once.
			Host.Start (2, false, typeof (Clock), typeof (Cache));

			var clock = IoC.Get<Clock> ();
			Assert.Same (clock, IoC.Get<IClock> ());
			Assert.Equal (Begun, clock.Calls);
			Assert.Equal (Begun, IoC.Get<Cache> ().Calls);
		}

		[Fact]
		public void EachRequestGetsItsOwnComponentsEndedThenDisposedAtItsEnd ()
		{
			var module = Host.Start (1, false, typeof (Basket), typeof (Audit)) [0];

			Host.NewRequest ();
			// The module's request handlers are called directly with a null sender, in the order
			// the application would raise them.
			module.context_BeginRequest (null, EventArgs.Empty);
			var basket = IoC.Get<Basket> ();
			var audit = IoC.Get<Audit> ();
			Assert.Same (basket, IoC.Get<IBasket> ());
			Assert.Equal (Begun, basket.Calls);
			module.context_EndRequest (null, EventArgs.Empty);
			Assert.Equal (Ended, basket.Calls);
			Assert.Equal (Ended, audit.Calls);

			Host.NewRequest ();
			Assert.NotSame (basket, IoC.Get<IBasket> ());
		}

		[Fact]
		public void EachSessionGetsItsOwnComponentsEndedThenDisposedAtItsEnd ()
		{
			var module = Host.Start (1, false, typeof (Cart), typeof (Visits)) [0];
			var session = (SessionState) module.SessionContextProvider;

			// Session start and end arrive through the fake's events, which the module has
			// subscribed to.
			session.RaiseStart ();
			var cart = IoC.Get<Cart> ();
			var visits = IoC.Get<Visits> ();
			Assert.Same (cart, IoC.Get<ICart> ());
			Assert.Equal (Begun, cart.Calls);
			session.RaiseEnd ();
			Assert.Equal (Ended, cart.Calls);
			Assert.Equal (Ended, visits.Calls);

			session.Values.Clear ();
			Assert.NotSame (cart, IoC.Get<ICart> ());
		}

		[Fact]
		public void DisposingTheLastModuleEndsTheApplication ()
		{
			var modules = Host.Start (2, false, typeof (Clock));
			var clock = IoC.Get<Clock> ();

			modules [0].Dispose ();
			// Disposing one of two modules leaves the application running; only the last one ends
			// it and detaches its session handlers.
			Assert.Equal (Begun, clock.Calls);
			modules [1].Dispose ();
			Assert.Equal (Ended, clock.Calls);
			Assert.False (((SessionState) modules [1].SessionContextProvider).HasHandlers);
		}

		[Fact]
		public void AutoDiscoverBindsOtherClassesByTheirOwnInterfaces ()
		{
			Host.Start (1, true, typeof (Greeter), typeof (Unmarked));
			Assert.IsType<Greeter> (IoC.Get<IGreeter> ());
			// Unmarked implements only IComponent, and auto-discovery does not bind that
			// interface.
			Assert.False (IoC.IsRegistered (typeof (IComponent)));

			// Without the switch, a class with no scope marker is not bound at all.
			Host.Start (1, false, typeof (Greeter));
			Assert.False (IoC.IsRegistered (typeof (IGreeter)));
		}

		[Fact]
		public void IoCServesEveryApplicationInstanceFromTheOneKernel ()
		{
			var modules = Host.Start (2, false, typeof (Clock));
			var clock = IoC.Get<IClock> ();
			// Pointing IoC at the first module returns the same clock as the last module, since
			// both share one application state.
			IoC.HttpContextProvider = new LoadedModules { Modules = { modules [0] } };
			Assert.Same (clock, IoC.Get<IClock> ());

			var needsClock = new NeedsClock ();
			IoC.BuildUp (needsClock);
			Assert.Same (clock, needsClock.Clock);

			Assert.False (IoC.IsRegistered (typeof (IGreeter)));
			var greeter = new Greeter ();
			IoC.Register<IGreeter> (typeof (IGreeter), greeter);
			Assert.True (IoC.IsRegistered (typeof (IGreeter)));
			Assert.Same (greeter, IoC.Get<IGreeter> ());

			IoC.Clear ();
			Assert.False (IoC.IsRegistered (typeof (IClock)));
		}

		[Fact]
		public void IoCWithoutAContainerModuleSaysSo ()
		{
			IoC.HttpContextProvider = new LoadedModules ();
			var error = Assert.Throws<InvalidOperationException> (() => IoC.Get<IClock> ());
			// With no container module in the list, IoC throws with this message.
			Assert.Equal ("No container is configured", error.Message);
		}

		[Fact]
		public void ATypeWithTwoScopesStopsTheStart ()
		{
			// A type marked with two scope attributes makes starting fail.
			Assert.Throws<InvalidOperationException> (() => Host.Start (1, false, typeof (TwoScopes)));
		}
	}
}
