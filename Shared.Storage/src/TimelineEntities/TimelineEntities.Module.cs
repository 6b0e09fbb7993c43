/*
 * Registers the timeline entity services, readers and change generators with Autofac, each as a
 * single instance, so everything resolved from one container shares one object of each type.
 * Autofac supplies each type's constructor dependencies from the same container.
 */
using Autofac;
using Shared.Storage.Locations;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Tagging;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Shared.Storage.TimelineEntities
{
	public class TimelineEntitiesModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<FolderService>().SingleInstance();
			builder.RegisterType<GroupService>().SingleInstance();
			builder.RegisterType<TimelineEntityService>().SingleInstance();
			builder.RegisterType<FolderReader>().SingleInstance();
			builder.RegisterType<GroupReader>().SingleInstance();
			builder.RegisterType<GroupListReader>().SingleInstance();
			builder.RegisterType<FolderServiceChangeGenerator>().SingleInstance();
			builder.RegisterType<GroupServiceChangeGenerator>().SingleInstance();
			builder.RegisterType<GroupListServiceChangeGenerator>().SingleInstance();
			builder.RegisterType<ActivityService>().SingleInstance();
			builder.RegisterType<ActivityServiceChangeGenerator>().SingleInstance();
			builder.RegisterType<TagServiceChangeGenerator>().SingleInstance();
			builder.RegisterType<LocationServiceChangeGenerator>().SingleInstance();
		}
	}
}
