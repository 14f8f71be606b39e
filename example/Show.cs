using System.Web;
using System.Web.SessionState;
using TelnoRo.WebStack.Modules.Container;

namespace Example {
	/// <summary>
	/// Writes the application, request and session instances that IoC hands this request.
	/// </summary>
	public class Show : IHttpHandler, IRequiresSessionState {
		public bool IsReusable { get { return false; } }

		public void ProcessRequest (HttpContext context)
		{
			context.Response.ContentType = "text/plain";
			context.Response.Write ("application: " + IoC.Get<IClock> () + "\n");
			context.Response.Write ("request: " + IoC.Get<IVisit> () + "\n");
			context.Response.Write ("session: " + IoC.Get<IVisitor> () + "\n");
			context.Response.Write (IoC.Get<IGreeter> ().Greet ("visitor") + "\n");
		}
	}
}
