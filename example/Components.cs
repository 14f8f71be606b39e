using System.Threading;
using TelnoRo.WebStack.Modules.Container;
using TelnoRo.WebStack.Modules.Container.Attributes;
using TelnoRo.WebStack.Modules.Container.Components;

namespace Example {
	// Numbers each instance and counts the notices it gets, so a page shows which instance it was handed.
	public abstract class Numbered : IComponent {
		static int made;
		public readonly int Number = Interlocked.Increment (ref made);
		public int Begun, Ended;
		public void Begin () { Interlocked.Increment (ref Begun); }
		public void End () { Interlocked.Increment (ref Ended); }
		public void Dispose () { }
		public override string ToString () { return GetType ().Name + " #" + Number + " (begun " + Begun + ", ended " + Ended + ")"; }
	}

	public interface IClock { }
	// Application scoped by its marker interface.
	public class Clock : Numbered, IApplicationComponent, IClock { }

	public interface IVisit { }
	// Request scoped by its attribute.
	[RequestScoped] public class Visit : Numbered, IVisit { }

	public interface IVisitor { }
	// Session scoped by its marker interface.
	public class Visitor : Numbered, ISessionComponent, IVisitor { }

	public interface IGreeter { string Greet (string name); }
	// Found by auto-discovery.
	public class Greeter : IGreeter {
		public string Greet (string name) { return "Hello, " + name; }
	}
}
