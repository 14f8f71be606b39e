// Stand-in for InRequestScope(), which Ninject 2 had and Ninject 3 keeps in Ninject.Web.Common, a
// package not to be had here. It scopes a binding to the current HTTP request.
using System.Web;
using Ninject.Syntax;

namespace Ninject {
	public static class RequestScopeExtensions {
		/// <summary>
		/// One instance per HttpContext.Current; outside a request the binding is transient.
		/// </summary>
		public static IBindingNamedWithOrOnSyntax<T> InRequestScope<T> (this IBindingInSyntax<T> syntax)
		{
			return syntax.InScope (context => HttpContext.Current);
		}
	}
}
