/*
 * Bridges ASP.NET session state to ContainerModule. It finds the SessionStateModule at the first
 * request, re-raises that module's Start and End as its own events, and reads and writes values in
 * the current request's session.
 */
using System;
using System.Web;
using System.Web.SessionState;

namespace TelnoRo.WebStack.Modules.Container.Providers.Session {

  internal class SessionContextProvider: ISessionContextProvider, IDisposable {
    readonly HttpApplication application;
    SessionStateModule sessionModule;

    /// <summary>
    /// The session module is looked up at the first request: Mono fills application.Modules only
    /// after every module's Init has returned, and reading it earlier leaves it empty.
    /// </summary>
    public SessionContextProvider(HttpApplication application) {
      this.application = application;
      application.BeginRequest += application_BeginRequest;
    }

    private void application_BeginRequest(object sender, EventArgs e) {
      // The lookup succeeds once; after that, every later request returns here.
      if(sessionModule != null) {
        return;
      }
      // Looks the module up by the name "Session"; if it is absent, the next request tries again.
      sessionModule = application.Modules["Session"] as SessionStateModule;
      if(sessionModule != null) {
        sessionModule.Start += sessionModule_Start;
        sessionModule.End += sessionModule_End;
      }
    }

    public void Dispose() {
      if(sessionModule != null) {
        sessionModule.Start -= sessionModule_Start;
        sessionModule.End -= sessionModule_End;
      }
    }

    public event EventHandler Start;
    public event EventHandler End;

    private void sessionModule_End(object sender, EventArgs e) {
      if(End != null) {
        // Re-raised with this provider as sender and null event args; ASP.NET raises session End
        // only for in-process session state.
        End(this, null);
      }
    }

    private void sessionModule_Start(object sender, EventArgs e) {
      if(Start != null) {
        Start(this, null);
      }
    }


    public object GetSessionStateValue(string key) {
      // Needs a current request whose handler has session state enabled.
      return HttpContext.Current.ApplicationInstance.Session[key];
    }

    public object SetSessionStateValue(string key, object value) {
      HttpContext.Current.ApplicationInstance.Session[key] = value;
      // Returns the value so that a caller can store it and use it in one expression.
      return value;
    }
  }
}
