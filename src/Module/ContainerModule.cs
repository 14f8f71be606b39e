/*
 * ASP.NET module that builds one Ninject kernel from the configured types and drives the
 * IComponent lifecycle. Application_Start creates the kernel, binds each type according to its
 * scope marker and begins application components. Each pipeline instance then hooks
 * BeginRequest/EndRequest and session Start/End to begin, end and dispose request and session
 * components. The kernel is static, so every instance and the IoC facade share it, and Clear or a
 * later Application_Start replaces it for all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TelnoRo.WebStack.Modules.Container.Attributes;
using TelnoRo.WebStack.Modules.Container.Components;
using TelnoRo.WebStack.Modules.Container.Configuration;
using TelnoRo.WebStack.Modules.Container.Providers.Application;
using TelnoRo.WebStack.Modules.Container.Providers.Session;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;

namespace TelnoRo.WebStack.Modules.Container.Module {
  internal class ContainerModule: ApplicationModule {
    /// <summary>
    /// Session key under which the per-session scope object is kept.
    /// </summary>
    internal static string SessionKey = "Ninject Session Scope Sync Root";
    private readonly Configuration.IConfigurationProvider configurationProvider;
    /// <summary>
    /// Static, so every module instance of the application uses the kernel that Application_Start
    /// or Clear made.
    /// </summary>
    private static volatile StandardKernel container;
    /// <summary>
    /// Set by the injecting constructor or in Module_Start; each module instance holds its own.
    /// </summary>
    public ISessionContextProvider SessionContextProvider;

    public ContainerModule() : base() {
      configurationProvider = new XmlConfigurationProvider();
      // Reuses an existing kernel, so constructing more instances keeps the bindings already made.
      if(container == null) {
        container = new StandardKernel();
      }
    }

    public ContainerModule(Configuration.IConfigurationProvider configurationProvider,
      ISessionContextProvider sessionContextProvider,
      StandardKernel container,
      IApplicationContextProvider applicationContextProvider
      ) : base(applicationContextProvider) {
      this.configurationProvider = configurationProvider;
      SessionContextProvider = sessionContextProvider;
      // Replaces the static kernel for every instance, not just this one.
      ContainerModule.container = container;
    }

    public void InSessionScope<T>(IBindingInSyntax<T> parent) {
      // Ninject caches instances per scope object, so one object per session yields one instance
      // per session.
      parent.InScope(SessionScopeCallback);
    }

    private object SessionScopeCallback(Ninject.Activation.IContext context) {
      // Finds this session's scope object and stores a new one when it is absent; the returned
      // value is the stored object, so later calls in the same session get the same one. Needs a
      // current request with session state.
      object scope = SessionContextProvider.GetSessionStateValue(SessionKey);
      if (scope == null) {
        SessionContextProvider.SetSessionStateValue(SessionKey, new object());
      }
      return SessionContextProvider.GetSessionStateValue(SessionKey) ??
        SessionContextProvider.SetSessionStateValue(SessionKey, new object());
    }

    /// <summary>
    /// Binds the concrete type as a singleton and forwards each interface to it, so Foo and IFoo
    /// resolve to the very same instance.
    /// </summary>
    internal void RegisterTypeToInterfacesAsApplicationScoped(Type fromType, Type[] interfaces) {
      //GET SELF
      container.Bind(fromType).ToSelf().InSingletonScope();
      //GET INTERFACES
      foreach(var i in interfaces) {
        // Forwarding through Get(fromType) makes each interface share the self binding's scope
        // instead of getting an instance of its own.
        container.Bind(i).ToMethod(ctx => ctx.Kernel.Get(fromType));
      }
    }
    
    /// <summary>
    /// Same shape as the application variant, but the self binding lives for one request.
    /// </summary>
    internal void RegisterTypeToInterfacesAsRequestScoped(Type fromType, Type[] interfaces) {
      //GET SELF
      container.Bind(fromType).ToSelf().InRequestScope();
      //GET INTERFACES
      foreach(var i in interfaces) {
        container.Bind(i).ToMethod(ctx => ctx.Kernel.Get(fromType));
      }
    }

    /// <summary>
    /// Same shape again, with the self binding scoped by SessionScopeCallback.
    /// </summary>
    internal void RegisterTypeToInterfacesAsSessionScoped(Type fromType, Type[] interfaces) {
      //GET SELF
      InSessionScope(container.Bind(fromType).ToSelf());
      //GET INTERFACES
      foreach (var i in interfaces) {
        container.Bind(i).ToMethod(ctx => ctx.Kernel.Get(fromType));
      }
    }

    /// <summary>
    /// Used for auto-discovered types: no self binding or scope is declared, so Get(fromType)
    /// relies on the kernel resolving the concrete type itself.
    /// </summary>
    internal void RegisterTypeToInterfaces(Type fromType, Type[] interfaces) {
      foreach(var i in interfaces) {
        container.Bind(i).ToMethod(ctx => ctx.Kernel.Get(fromType));
      }
    }

    internal IEnumerable<T> GetAll<T>()
      where T : class {
      return container.GetAll<T>();
    }

    internal void BuildUp<T>(T t)
      where T : class {
      // Injects into an existing object's members; the object itself is not bound.
      container.Inject(t);
    }

    internal bool IsRegistered(Type type) {
      // Every binding passes the constraint and no parameters are supplied, so the answer depends
      // only on whether the kernel can resolve the type.
      return container.CanResolve(container.CreateRequest(type, (binding) => { return true; }, new IParameter[0], false, false));
    }

    internal void Register<T>(Type type, T t)
      where T : class {
      // Every Get for this type returns the one object t; the type need not be T.
      container.Bind(type).ToConstant(t);
    }

    /// <summary>
    /// Disposes and replaces the whole kernel; every binding, including those from configuration,
    /// is dropped.
    /// </summary>
    internal void Clear() {
      // The new kernel starts empty, and application components are not begun again.
      container.Dispose();
      container = new StandardKernel();
    }

    internal void Unregister(Type interfaceType) {
      // ToList copies the bindings first, so removing them does not change the sequence being
      // enumerated.
      foreach(var binding in container.GetBindings(interfaceType).ToList()) {
        container.RemoveBinding(binding);
      }
    }

    internal void context_BeginRequest(object sender, EventArgs e) {
      StartComponents<IRequestComponent>();
    }

    internal void context_EndRequest(object sender, EventArgs e) {
      // End reaches every request component before Dispose does.
      StopComponents<IRequestComponent>();
      DisposeComponents<IRequestComponent>();

    }

    internal List<IComponent> GetComponents<T>() where T : IComponent {
      // Resolves every binding of T, which is why scoped registration adds the marker interface to
      // the list of bound interfaces.
      return container.GetAll(typeof(T)).Cast<IComponent>().ToList();
    }

    internal void StartComponents<T>() where T : IComponent {
      foreach(var component in GetComponents<T>()) {
        component.Begin();
      }

    }

    internal void DisposeComponents<T>() where T : IComponent {
      foreach(var component in GetComponents<T>()) {
        component.Dispose();
      }

    }

    internal void StopComponents<T>() where T : IComponent {
      foreach(var component in GetComponents<T>()) {
        component.End();
      }
    }

    internal T Get<T>()
      where T : class {
      return container.Get<T>();
    }

    internal bool TypeContainsAttribute<T>(Type type)
      where T : Attribute {
      // Passing true counts inherited attributes as well.
      var attributes = type.GetCustomAttributes(true);
      return
        attributes.OfType<T>().Any();
    }

    internal void CreateContainerBindings() {
      // Reads ActiveTypes once; with the XML provider, each read reloads the configuration and the
      // assemblies.
      foreach (var type in configurationProvider.ActiveTypes) {
        if (type.IsInterface) {
          continue;
        }
        var interfaces = type.GetInterfaces();
        // A type with no interfaces has nothing to bind to and is skipped.
        if (!interfaces.Any()) {
          continue;
        }
        // A type is scoped either by its marker interface or by IComponent plus the matching
        // attribute; for example class Foo : IComponent, IFoo marked [RequestScoped] is
        // request-scoped.
        var isApplicationScoped =
          interfaces.Contains(typeof(IApplicationComponent)) ||
          (interfaces.Contains(typeof(IComponent)) && TypeContainsAttribute<ApplicationScoped>(type));
        var isRequestScoped =
          interfaces.Contains(typeof(IRequestComponent)) ||
          (interfaces.Contains(typeof(IComponent)) && TypeContainsAttribute<RequestScoped>(type));
        var isSessionScoped =
          interfaces.Contains(typeof(ISessionComponent)) ||
          (interfaces.Contains(typeof(IComponent)) && TypeContainsAttribute<SessionScoped>(type));

        // Two scopes on one type abort the whole binding pass, not just that type.
        if (isApplicationScoped && isRequestScoped) {
          throw new InvalidOperationException("A type cannot inherit from both IApplicationComponent and IRequestComponent");
        }
        if (isApplicationScoped && isSessionScoped) {
          throw new InvalidOperationException("A type cannot inherit from both IApplicationComponent and ISessionComponent");
        }
        if (isRequestScoped && isSessionScoped) {
          throw new InvalidOperationException("A type cannot inherit from both IRequestComponent and ISessionComponent");
        }

        if (isApplicationScoped) {
          // When the scope came from an attribute, the marker interface is appended so GetAll
          // finds the type; for Foo the bound list becomes IComponent, IFoo, IRequestComponent.
          RegisterTypeToInterfacesAsApplicationScoped(type, 
            interfaces.Contains (typeof (IApplicationComponent)) ?                                  
            interfaces : 
            new List<Type> (interfaces) { typeof (IApplicationComponent) } .ToArray ());
        } else if (isRequestScoped) {
          RegisterTypeToInterfacesAsRequestScoped(type, 
            interfaces.Contains (typeof (IRequestComponent)) ?                                  
            interfaces :
            new List<Type> (interfaces) { typeof (IRequestComponent) } .ToArray ());
        } else if (isSessionScoped) {
          RegisterTypeToInterfacesAsSessionScoped(type,
            interfaces.Contains (typeof (ISessionComponent)) ?                                  
            interfaces :
            new List<Type> (interfaces) { typeof (ISessionComponent) } .ToArray ());              
        } else if(configurationProvider.AutoDiscover) {
          // Unscoped types are bound only with auto-discovery on, and only when they have an
          // interface besides IComponent.
          var hasUserDefinedInterfaces =
            interfaces.Any (x => x != typeof (IComponent));
          if(hasUserDefinedInterfaces) {
            // Every interface is forwarded, IComponent included.
            RegisterTypeToInterfaces(type, interfaces);
          }
        }
      }
    }

    /// <summary>
    /// Always builds a fresh kernel, discarding any that constructors or Clear made, then binds
    /// types and begins application components; ApplicationModule.Init calls it only while the
    /// started flag is false.
    /// </summary>
    public override void Application_Start(HttpApplication httpApplication) {

      //create new container
      container = new StandardKernel();

      //create container bindings
      CreateContainerBindings();


      // With singleton scope, End and Dispose later reach these same instances.
      StartComponents<IApplicationComponent>();
    }

    private void SessionContextProviderEnd(object sender, EventArgs e) {
      StopComponents<ISessionComponent>();
      DisposeComponents<ISessionComponent>();

    }

    private void SessionContextProviderStart(object sender, EventArgs e) {
      StartComponents<ISessionComponent>();
    }

    public override void Application_End() {
      // Removes only this instance's handlers; ApplicationModule.Dispose calls this on the last
      // disposed module.
      SessionContextProvider.Start -= SessionContextProviderStart;
      SessionContextProvider.End -= SessionContextProviderEnd;
      StopComponents<IApplicationComponent>();
      DisposeComponents<IApplicationComponent>();
    }

    public override void Module_Start(HttpApplication context) {


      // Each pipeline instance gets its own session provider unless one was injected.
      if(SessionContextProvider == null) {
        SessionContextProvider = new SessionContextProvider(context);
      }

      SessionContextProvider.Start += SessionContextProviderStart;
      SessionContextProvider.End += SessionContextProviderEnd;

      // Request hooks are added per HttpApplication instance, because ASP.NET calls Init on each
      // one.
      context.BeginRequest += context_BeginRequest;
      context.EndRequest += context_EndRequest;
    }

    public override void Module_End() { }
  }
}
