/*
 * Session lifecycle events and session-state access used for session-scoped components.
 */
using System;
namespace TelnoRo.WebStack.Modules.Container.Providers.Session {
	public interface ISessionContextProvider {
		event EventHandler Start;
		event EventHandler End;
		object GetSessionStateValue (string key);
		object SetSessionStateValue(string key, object value);
	}
}
