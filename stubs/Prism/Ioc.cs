// Stand-in for Prism.Ioc: the container registry and provider this program calls, handed on to the Unity container.
using Unity;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register<T>();

        void RegisterSingleton<T>();

        void RegisterInstance<T>(T instance);
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
    }

    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer _container = new UnityContainer();

        public void Register<T>() => _container.RegisterType<T>();

        public void RegisterSingleton<T>() => _container.RegisterSingleton<T>();

        public void RegisterInstance<T>(T instance) => _container.RegisterInstance(instance);

        public T Resolve<T>() => _container.Resolve<T>();
    }

    public static class ContainerLocator
    {
        /// <summary>
        /// Settable here; Prism's Current is read-only and is set through SetContainerExtension.
        /// </summary>
        public static IContainerProvider Current { get; set; }
    }
}
