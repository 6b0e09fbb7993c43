using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.StartupServices;
using Xunit;

namespace CyveTor.Tests.Settings
{
    public class StartupServiceControllerTests
    {
        public class Journal : List<string>
        {
        }

        public abstract class Service : IStartupService
        {
            private readonly Journal journal;
            private readonly StartupServiceStartResult result;

            protected Service(Journal journal, StartupServiceStartResult result)
            {
                this.journal = journal;
                this.result = result;
            }

            public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
            {
                journal.Add("start " + GetType().Name);
                return Task.FromResult(result);
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                journal.Add("stop " + GetType().Name);
                return Task.FromResult(true);
            }
        }

        public class Continuing : Service
        {
            public Continuing(Journal journal) : base(journal, StartupServiceStartResult.Continue) { }
        }

        public class Failing : Service
        {
            public Failing(Journal journal) : base(journal, StartupServiceStartResult.Failure) { }
        }

        public class Throwing : IStartupService
        {
            public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) => throw new InvalidOperationException("no source");

            public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
        }

        private static IContainer Build(Journal journal)
        {
            var builder = new ContainerBuilder();
            builder.RegisterAssemblyModules(typeof(SharedModule).Assembly);
            builder.RegisterInstance(journal);
            builder.RegisterType<Continuing>();
            builder.RegisterType<Failing>();
            builder.RegisterType<Throwing>();
            return builder.Build();
        }

        [Fact]
        public async Task ContinuingServicesStartInOrderAndStopInReverse()
        {
            var journal = new Journal();
            using (var container = Build(journal))
            {
                var registry = container.Resolve<IStartupServiceRegistry>();
                registry.RegisterOrUpdate<Continuing>();
                registry.RegisterOrUpdate<Continuing>();
                var controller = container.Resolve<StartupServiceController>();

                Assert.Equal(StartupServiceStartResult.Success, await controller.StartAsync(CancellationToken.None));
                await controller.StopAsync(TimeSpan.FromSeconds(1), CancellationToken.None);
            }
            Assert.Equal(new[] { "start Continuing", "stop Continuing" }, journal);
        }

        [Fact]
        public async Task AFailingOrThrowingServiceEndsTheStart()
        {
            var journal = new Journal();
            using (var container = Build(journal))
            {
                var registry = container.Resolve<IStartupServiceRegistry>();
                registry.RegisterOrUpdate<Throwing>();
                registry.RegisterOrUpdate<Continuing>();
                Assert.Equal(StartupServiceStartResult.Failure, await container.Resolve<StartupServiceController>().StartAsync(CancellationToken.None));
            }
            Assert.Empty(journal);

            using (var container = Build(journal))
            {
                var registry = container.Resolve<IStartupServiceRegistry>();
                registry.RegisterOrUpdate<Failing>();
                registry.RegisterOrUpdate<Continuing>();
                var controller = container.Resolve<StartupServiceController>();
                Assert.Equal(StartupServiceStartResult.Failure, await controller.StartAsync(CancellationToken.None));
                await controller.StopAsync(TimeSpan.FromSeconds(1), CancellationToken.None);
            }
            Assert.Equal(new[] { "start Failing", "stop Failing" }, journal);
        }
    }
}
