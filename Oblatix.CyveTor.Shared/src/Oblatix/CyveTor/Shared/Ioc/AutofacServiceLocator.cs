using Autofac;

namespace Oblatix.CyveTor.Shared.Ioc
{
    /// <summary>
    /// Hands out the services of an Autofac container.
    /// </summary>
    public class AutofacServiceLocator : IServiceLocator
    {
        private readonly ILifetimeScope container;

        public AutofacServiceLocator(ILifetimeScope container)
        {
            this.container = container;
        }

        public T GetInstance<T>()
        {
            return container.Resolve<T>();
        }
    }
}
