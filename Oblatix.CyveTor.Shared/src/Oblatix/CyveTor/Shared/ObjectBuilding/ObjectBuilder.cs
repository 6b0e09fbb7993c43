using System;
using System.Linq;
using System.Reflection;
using Oblatix.CyveTor.Shared.Ioc;

namespace Oblatix.CyveTor.Shared.ObjectBuilding
{
    /// <summary>
    /// Builds an object through its constructor with the most parameters, each taken from the service locator.
    /// </summary>
    public class ObjectBuilder : IObjectBuilder
    {
        private static readonly MethodInfo GetInstanceMethod = typeof(IServiceLocator).GetMethod(nameof(IServiceLocator.GetInstance));
        private readonly IServiceLocator serviceLocator;

        public ObjectBuilder(IServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        public T Build<T>()
        {
            return (T)Build(typeof(T));
        }

        public object Build(Type type)
        {
            // Public constructors only; none throws InvalidOperationException, and a tie goes to
            // whichever reflection lists first.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            // Calls GetInstance<T> per parameter type; its exceptions arrive wrapped in
            // TargetInvocationException, as do the constructor's.
            var arguments = constructor.GetParameters()
                .Select(p => GetInstanceMethod.MakeGenericMethod(p.ParameterType).Invoke(serviceLocator, null))
                .ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
