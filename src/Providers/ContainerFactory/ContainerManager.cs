/*
 * Wraps a Ninject kernel that is kept on the application context provider, and binds concrete
 * types under interfaces with application, request or session lifetimes. Each interface is bound
 * to a factory that resolves the concrete type, so all of that type's interfaces share whatever
 * instance its scope yields. Session scope is keyed by an object stored in session state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRo.WebStack.Modules.Container.Components;
using TelnoRo.WebStack.Modules.Container.Providers.Application;
using Ninject;
using Ninject.Activation;
using Ninject.Planning.Bindings;
using Ninject.Syntax;
using TelnoRo.WebStack.Modules.Container.Providers.Session;

namespace TelnoRo.WebStack.Modules.Container.Providers.ContainerFactory
{
    public class ContainerManager : IContainerManager
    {
        /// <summary>
        /// Session-state key for the per-session scope object; one object per session means one
        /// cached instance per session-scoped type.
        /// </summary>
        public static string ContainerSessionSyncRootKey = "Ninject Session Scope Sync Root";
        private readonly IApplicationContextProvider applicationContextProvider;
        private readonly ISessionContextProvider sessionContextProvider;

        /// <summary>
        /// The kernel is written through to the application context provider rather than kept in a
        /// field, so anything else reading that provider sees the same kernel.
        /// </summary>
        internal ContainerManager(IApplicationContextProvider applicationContextProvider, ISessionContextProvider sessionContextProvider, StandardKernel kernel)
        {
            this.applicationContextProvider = applicationContextProvider;
            this.sessionContextProvider = sessionContextProvider;
            this.Container = kernel;
        }
        /// <summary>
        /// 容器
        /// </summary>
        private StandardKernel Container
        {
            get
            {
                return applicationContextProvider == null ? null : applicationContextProvider.Kernel;
            }
            set
            {
                applicationContextProvider.Kernel = value;
            }
        }
        public void RegisterTypeToInterfacesAsApplicationScoped(Type fromType, Type[] interfaces)
        {
            // The concrete type is a singleton, and each interface forwards to it, so interfaces
            // IA and IB both return that one instance.
            applicationContextProvider.Kernel.Bind(fromType).ToSelf().InSingletonScope();
            foreach (Type t in interfaces)
            {
                this.Container.Bind(t).ToMethod(ctx => ctx.Kernel.Get(fromType));
            }
        }
        public void RegisterTypeToInterfacesAsRequestScoped(Type fromType, Type[] interfaces)
        {
            // Request scope gives one instance per web request, still shared by every listed
            // interface.
            this.Container.Bind(fromType).ToSelf().InRequestScope();
            foreach (Type t in interfaces)
            {
                this.Container.Bind(t).ToMethod(ctx => ctx.Kernel.Get(fromType));
            }
        }
        public void RegisterTypeToInterfacesAsSessionScoped(Type fromType, Type[] interfaces)
        {
            // The scope callback ties cached instances to the current session's scope object.
            InSessionScope(this.Container.Bind(fromType).ToSelf());
            foreach (Type t in interfaces)
            {
                this.Container.Bind(t).ToMethod(ctx => ctx.Kernel.Get(fromType));
            }
        }
        public List<IComponent> GetComponents<T>() where T : IComponent
        {
            // Resolves every binding of T and casts each result to IComponent.
            return this.Container.GetAll(typeof(T)).Cast<IComponent>().ToList();
        }
        public T Get<T>() where T : class
        {
            return this.Container.Get<T>();
        }
        public void RegisterTypeToInterfaces(Type fromType, Type[] interfaces)
        {
            // Unlike the scoped variants, fromType gets no binding of its own here, so its
            // lifetime follows whatever the kernel does when asked for it directly.
            foreach (Type t in interfaces)
            {
                this.Container.Bind(t).ToMethod(ctx => ctx.Kernel.Get(fromType));
            }
        }
        public IEnumerable<T> GetAll<T>() where T : class
        {
            return this.Container.GetAll<T>();
        }
        public void BuildUp<T>(T t) where T : class
        {
            this.Container.Inject(t);
        }
        public bool IsRegistered(Type type)
        {
            // Builds a request that accepts any binding, with no parameters and neither optional
            // nor unique, and asks whether the kernel can satisfy it.
            return this.Container.CanResolve(this.Container.CreateRequest(type, binding => true, new List<Ninject.Parameters.IParameter>(), false, false));
        }
        public void Register<T>(Type type, T t) where T : class
        {
            // The same instance t is returned on every resolve of type.
            this.Container.Bind(type).ToConstant(t);
        }
        public void Clear()
        {
            // Disposes the shared kernel, releasing its cached instances, and puts an empty one in
            // its place; earlier bindings are not carried over.
            this.Container.Dispose();
            this.Container = new StandardKernel();
        }
        public void Unregister(Type interfaceType)
        {
            // Copies the bindings to a list first, so the loop works on a snapshot while bindings
            // are removed from the kernel.
            foreach (IBinding binding in this.Container.GetBindings(interfaceType).ToList())
            {
                this.Container.RemoveBinding(binding);
            }
        }
        public void InSessionScope<T>(IBindingInSyntax<T> parent)
        {
            parent.InScope(SessionScopeCallback);
        }
        internal object SessionScopeCallback(IContext context)
        {
            // Returns the session's scope object, storing a new one when none exists yet. Ninject
            // caches scoped instances per returned object, so repeated requests within one session
            // get the same instance.
            object o = this.sessionContextProvider.GetSessionStateValue(ContainerSessionSyncRootKey);
            if (o == null)
                this.sessionContextProvider.SetSessionStateValue(ContainerSessionSyncRootKey, new object());
            return this.sessionContextProvider.GetSessionStateValue(ContainerSessionSyncRootKey) ?? this.sessionContextProvider.SetSessionStateValue(ContainerSessionSyncRootKey, new object());
        }
    }
}
