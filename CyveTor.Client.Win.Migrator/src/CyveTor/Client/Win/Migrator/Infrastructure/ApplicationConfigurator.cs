/*
 * Collects assemblies and pre-built instances, then builds one Autofac container from them and
 * wraps it in a service locator. Configure registers each instance under the service types
 * gathered for it, the container itself as IContainer, the SQLite database provider, each
 * assembly's modules, and a fallback that resolves any concrete type not already registered. The
 * With methods return this so calls can be chained, and they must come before Configure, which may
 * succeed only once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Features.ResolveAnything;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Ioc;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using Shared.Storage.Sqlite;

namespace CyveTor.Client.Win.Migrator.Infrastructure {
	public class ApplicationConfigurator {
		private readonly List<Assembly> assemblies = new List<Assembly>();
		/// <summary>
		/// Keyed by the instance object, so repeated WithInstance calls for the same object add
		/// service types to one list, and the object is registered once under all of them.
		/// </summary>
		private readonly Dictionary<object, List<Type>> instances = new Dictionary<object, List<Type>>();
		private bool configureCalled;

		public ApplicationConfigurator WithAssembly(Assembly assembly) {

			if(assemblies.Contains(assembly)) {
				throw new InvalidOperationException($"Cannot add same assembly ({assembly}) more then once.");
			}
			assemblies.Add(assembly);
			
			return this;
		}

		public ApplicationConfigurator WithInstance(object instance) {
			// Uses the runtime type of the object, not the static type of the argument.
			return WithInstance(instance, instance.GetType());
		}

		public ApplicationConfigurator WithInstance<TService>(object instance) {
			return WithInstance(instance, typeof(TService));
		}

		public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes) {
			if(instance == null)
				throw new ArgumentNullException("instance");

			if(!instances.TryGetValue(instance, out List<Type> serviceTypeList))
				instances.Add(instance, serviceTypeList = new List<Type>());
			serviceTypeList.AddRange(serviceTypes);
			return this;
		}

		public IServiceLocator Configure() {
			if(configureCalled)
				throw new InvalidOperationException("Configure method cannot be called multiple times.");

			var builder = new ContainerBuilder();
			IContainer container = null;

			EnumerableHelper.Each(instances, x => builder.RegisterInstance(x.Key).As(x.Value.ToArray()));
			// The lambda captures the local variable, which is assigned only after Build, so
			// resolving IContainer returns the built container.
			builder.Register(c => container).As<IContainer>();
			builder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>();
			builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());
			RegisterAssemblies(builder);

			container = builder.Build(ContainerBuildOptions.None);
			// Set only after Build returns, so if Build throws, Configure can be called again.
			configureCalled = true;

			return new AutofacServiceLocator(container);
		}

		private void RegisterAssemblies(ContainerBuilder builder) {
			foreach (var assembly in assemblies) {
				builder.RegisterAssemblyModules(assembly);
			}
		}
	}
}
