/*
 * Declares the container operations: resolving components, binding concrete types under interfaces
 * with or without a lifetime, registering constants, injecting into existing objects, and removing
 * or resetting bindings.
 */
using System;
using System.Collections.Generic;
using TelnoRo.WebStack.Modules.Container.Components;
using Ninject.Syntax;

namespace TelnoRo.WebStack.Modules.Container.Providers.ContainerFactory
{
    /// <summary>
    /// IoC容器
    /// </summary>
    public interface IContainerManager
    {
        /// <summary>
        /// 通过泛型获取组件数组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        List<IComponent> GetComponents<T>() where T : IComponent;
        T Get<T>()
            where T : class;
        void RegisterTypeToInterfaces(Type fromType, Type[] interfaces);
        IEnumerable<T> GetAll<T>()
            where T : class;
        /// <summary>
        /// Injects dependencies into an object that was created outside the container.
        /// </summary>
        void BuildUp<T>(T t)
            where T : class;
        bool IsRegistered(Type type);
        void Register<T>(Type type, T t)
            where T : class;
        /// <summary>
        /// Replaces all registrations with an empty container.
        /// </summary>
        void Clear();
        void Unregister(Type interfaceType);
        /// <summary>
        /// Applies the session lifetime to a binding that is still being built.
        /// </summary>
        void InSessionScope<T>(IBindingInSyntax<T> parent);
        void RegisterTypeToInterfacesAsApplicationScoped(Type fromType, Type[] interfaces);
        void RegisterTypeToInterfacesAsRequestScoped(Type fromType, Type[] interfaces);
        void RegisterTypeToInterfacesAsSessionScoped(Type fromType, Type[] interfaces);
    }
}
