/*
 * Starts and tracks background synchronization of a server's timelines and, when enabled, its
 * published screenshots. The public SynchronizeAsync checks license and pause state. Then, under a
 * per-server async lock, it claims one key per timeline and one for screenshots in a shared
 * dictionary; a key already present means that job is still running, so it is skipped. Each
 * claimed key starts a fire-and-forget job that reports Started, ProgressChanged, Completed or
 * ErrorOccured through a subject. The job releases its key under the same lock and starts a new
 * pass if the server's URL or user changed meanwhile. A manual-reset event is set while no key is
 * held, and WaitForSynchronizationToCompleteAsync waits on it.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using CyveTor.Client.Licensing;
using CyveTor.Client.Storage.Synchronization;
using CyveTor.Client.Storage.Synchronization.Screenshots;
using CyveTor.Client.Synchronization;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client
{
	public class ServerSynchronizationService
	{
		private readonly TimelineSynchronizationFactory _timelineSynchronizationFactory;
		private readonly TimelineSynchronizationService _timelineSynchronizationService;
		private readonly ScreenshotSynchronizationFactory _screenshotSynchronizationFactory;
		private readonly ScreenshotSynchronizationService _screenshotSynchronizationService;
		private readonly ITimelineSynchronizerMaxChangeIdFilterProvider _maxChangeIdFilterProvider;

		/// <summary>
		/// Keyed by server id, so passes and key releases for one server run one at a time while
		/// different servers proceed independently.
		/// </summary>
		private readonly AsyncLockWithKey _lock = new AsyncLockWithKey(true);

		/// <summary>
		/// Starts signalled because no job runs at first; it is reset when a key is added and set
		/// again once the last key is removed.
		/// </summary>
		private readonly ManualResetEvent _idleSynchronizationStateManualResetEvent = new ManualResetEvent(true);
		/// <summary>
		/// Keys of running timeline and screenshot jobs; only presence matters, and a failed TryAdd
		/// is how a duplicate job is refused.
		/// </summary>
		private readonly ConcurrentDictionary<string, bool> _updatingSynchronizationShares = new ConcurrentDictionary<string, bool>();
		/// <summary>
		/// Status changes are pushed from whichever thread is running a job.
		/// </summary>
		private readonly Subject<SynchronizationStatusChanged> _statusChangedSubject = new Subject<SynchronizationStatusChanged>();

		/// <summary>
		/// The screenshot factory, screenshot service and filter provider may be null; a null
		/// screenshot service makes a screenshot pass report an error instead of running.
		/// </summary>
		public ServerSynchronizationService(
			TimelineSynchronizationFactory timelineSynchronizationFactory,
			TimelineSynchronizationService timelineSynchronizationService,
			ScreenshotSynchronizationFactory screenshotSynchronizationFactory = null,
			ScreenshotSynchronizationService screenshotSynchronizationService = null,
			ITimelineSynchronizerMaxChangeIdFilterProvider maxChangeIdFilterProvider = null)
		{
			_timelineSynchronizationFactory = timelineSynchronizationFactory;
			_timelineSynchronizationService = timelineSynchronizationService;
			_screenshotSynchronizationFactory = screenshotSynchronizationFactory;
			_screenshotSynchronizationService = screenshotSynchronizationService;
			_maxChangeIdFilterProvider = maxChangeIdFilterProvider;
		}

		public IObservable<SynchronizationStatusChanged> Observe()
		{
			// Handlers run on task-pool threads rather than on the thread that raised the change.
			return _statusChangedSubject.ObserveOn(Schedulers.TaskPool);
		}

		public async Task SynchronizeAsync(Func<SettingsServer> getServer)
		{
			try
			{
				// getServer is read once here; jobs keep this snapshot and call getServer again
				// later to detect changed settings.
				var server = getServer();

				// Stops when the license does not support all features, the server is null, or its
				// sync is paused.
				if (!ContinueSync(server))
				{
					return;
				}

				using (await _lock.LockAsync(server.Id).ConfigureAwait(false))
				{
					// Backup servers pull; every other server type only pushes.
					var synchronizationDirection = server.ServerType == SettingsServerType.Backup 
						? TimelineSynchronizationDirection.Pull 
						: TimelineSynchronizationDirection.PushOnly;

					foreach (var timeline in server.Timelines)
					{
						string timelineSynchronizationKey = ServerSynchronizationHelper.GetSynchronizationEntityKey(server.Id, SynchronizationEntityType.Timeline, timeline.SchemaName);

						// Built before the key is taken, so a factory that throws leaves no key
						// behind that no job would remove.
						var local = _timelineSynchronizationFactory.CreateLocal(timeline);
						var remote = _timelineSynchronizationFactory.CreateRemote(server, timeline);
						var stateHandler = _timelineSynchronizationFactory.CreateHandler(server, timeline);

						// A key still present means an earlier job for this timeline hasn't
						// finished, so this one is skipped and the objects just created are
						// dropped.
						if (!_updatingSynchronizationShares.TryAdd(timelineSynchronizationKey, true))
						{
							continue;
						}

						// Adding a key resets the idle event, so waiters block until the job ends.
						OnUpdatingSynchronizationSharesChanged();

						_statusChangedSubject.OnNext(new SynchronizationStatusChanged(server.Id, SynchronizationEntityType.Timeline, timeline.SchemaName, SynchronizationStatusChangeType.Started));

						// Not awaited: this async void overload runs the job in the background and
						// releases the key itself, so the loop moves on at once.
						SynchronizeAsync(remote, local, stateHandler, synchronizationDirection, server, getServer, server.Id, timeline.SchemaName, timelineSynchronizationKey);
					}

					string publishScreenshotsKey = ServerSynchronizationHelper.GetSynchronizationEntityKey(server.Id, SynchronizationEntityType.Screenshots, null);

					// The screenshot key is claimed only when publishing is on; a held key skips
					// this part the same way as for timelines.
					if (server.PublishScreenshots && _updatingSynchronizationShares.TryAdd(publishScreenshotsKey, true))
					{
						OnUpdatingSynchronizationSharesChanged();

						_statusChangedSubject.OnNext(new SynchronizationStatusChanged(server.Id, SynchronizationEntityType.Screenshots, null, SynchronizationStatusChangeType.Started));

						// With no screenshot service, an error is reported and the claimed key is
						// released straight away so the idle event can be set again.
						if (_screenshotSynchronizationService == null)
						{
							var exception = new InvalidOperationException("Unable to synchronize screenshots. ScreenshotStorageProvider plugin is not loaded.");
							_statusChangedSubject.OnNext(new SynchronizationStatusChanged(server.Id, SynchronizationEntityType.Screenshots, null, SynchronizationStatusChangeType.ErrorOccured, null, exception));

							using (await _lock.LockAsync(server.Id))
							{
								if (_updatingSynchronizationShares.TryRemove(publishScreenshotsKey, out _))
								{
									OnUpdatingSynchronizationSharesChanged();
								}
							}

							return;
						}

						var screenshotLocal = _screenshotSynchronizationFactory.CreateLocal();
						var screenshotRemote = _screenshotSynchronizationFactory.CreateRemote(server);
						var screenshotStateHandler = _screenshotSynchronizationFactory.CreateStateHandler();

						// Also fire-and-forget; that job releases publishScreenshotsKey when it
						// ends.
						SynchronizeScreenshotsAsync(screenshotRemote, screenshotLocal, screenshotStateHandler, server, getServer, server.Id, publishScreenshotsKey);
					}
				}
			}
			catch (Exception exception)
			{
				// Failures in this pass, such as from getServer or a factory, are only logged; no
				// status change is published for them.
				ApplicationLog.WriteError(exception);
			}
		}

		/// <summary>
		/// Waits on the idle event, which is set only while no synchronization key is held.
		/// </summary>
		public async Task<bool> WaitForSynchronizationToCompleteAsync(TimeSpan timeout, CancellationToken cancellationToken)
		{
			using (Profiler.Task("ServerSynchronizationService.WaitForSynchronizationToComplete"))
			{
				return await _idleSynchronizationStateManualResetEvent.WaitOneAsync(timeout, cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Runs one screenshot job in the background; server is the snapshot from when the key was
		/// claimed, compared with getServer's current settings before and during the run.
		/// </summary>
		private async void SynchronizeScreenshotsAsync(
			IRemoteScreenshotSynchronizationDatabase remote,
			ILocalScreenshotSynchronizationDatabase local,
			DeviceScreenshotSynchronizationStateHandler stateHandler,
			SettingsServer server,
			Func<SettingsServer> getServer,
			string serverId,
			string publishScreenshotsKey)
		{
			using (Profiler.NewTask("ServerSynchronizationService.SynchronizeScreenshots"))
			{
				try
				{
					// Checked again because settings may have changed between claiming the key and
					// starting.
					if (!ContinueScreenshotSync(getServer(), server))
					{
						return;
					}

					// The continuation callback lets the service stop early once publishing is
					// turned off, sync is paused, or the URL or user changes.
					await _screenshotSynchronizationService.SynchronizeAsync(remote, local, stateHandler, 
						() => ContinueScreenshotSync(getServer(), server),
						progress => _statusChangedSubject.OnNext(new SynchronizationStatusChanged(serverId, SynchronizationEntityType.Screenshots, null, SynchronizationStatusChangeType.ProgressChanged, progress)),
						CancellationToken.None);

					_statusChangedSubject.OnNext(new SynchronizationStatusChanged(serverId, SynchronizationEntityType.Screenshots, null, SynchronizationStatusChangeType.Completed));
				}
				catch (Exception exception)
				{
					ApplicationLog.WriteError(exception);
					_statusChangedSubject.OnNext(new SynchronizationStatusChanged(serverId, SynchronizationEntityType.Screenshots, null, SynchronizationStatusChangeType.ErrorOccured, null, exception));
				}
				finally
				{
					// The key is released here on success, error or early return, so a later pass
					// can claim it.
					using (await _lock.LockAsync(serverId))
					{
						if (_updatingSynchronizationShares.TryRemove(publishScreenshotsKey, out _))
						{
							OnUpdatingSynchronizationSharesChanged();
						}
					}

					// A changed URL or user, or a null current server, starts a fresh pass; with a
					// null server that pass stops at its first check.
					if (HasServerOrUserChanged(getServer(), server))
					{
						// User may have changed before a timeline was changed
						SynchronizeAsync(getServer).Forget();
					}
				}
			}
		}

		/// <summary>
		/// Runs one timeline job in the background, with the same snapshot-versus-current checks as
		/// the screenshot job plus a check that the timeline is still configured.
		/// </summary>
		private async void SynchronizeAsync(
			IRemoteTimelineSynchronizationDatabase remote,
			ILocalTimelineSynchronizationDatabase local,
			ITimelineSynchronizationStateHandler stateHandler,
			TimelineSynchronizationDirection synchronizationDirection,
			SettingsServer server,
			Func<SettingsServer> getServer,
			string serverId,
			string timelineSchemaName,
			string serverTimelineUniqueKey)
		{
			using (Profiler.NewTask("ServerSynchronizationService.Synchronize"))
			{
				// Cleared only when a retry takes over the job, so the retry keeps the key instead
				// of releasing it.
				bool finishedUpdating = true;

				try
				{
					if (!ContinueSync(getServer(), server, timelineSchemaName))
					{
						return;
					}

					await _timelineSynchronizationService.SynchronizeAsync(
						remote,
						local,
						stateHandler,
						synchronizationDirection,
						1000,
						false,
						_maxChangeIdFilterProvider,
						() => ContinueSync(getServer(), server, timelineSchemaName),
						progress => _statusChangedSubject.OnNext(new SynchronizationStatusChanged(serverId, SynchronizationEntityType.Timeline, timelineSchemaName, SynchronizationStatusChangeType.ProgressChanged, progress)),
						CancellationToken.None);

					_statusChangedSubject.OnNext(new SynchronizationStatusChanged(serverId, SynchronizationEntityType.Timeline, timelineSchemaName, SynchronizationStatusChangeType.Completed));
				}
				catch (LocalTimelineNotReplicaException)
				{
					// A local timeline that isn't a replica yet is retried after 3 seconds with
					// the same objects, if license and pause state still allow it.
					ApplicationLog.WriteInfo($"Local timeline ' {timelineSchemaName}' is not replica. Will retry in 3s.");
					await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
					if (ContinueSync(getServer()))
					{
						// The retry inherits the key; releasing it here would let another pass
						// start a second job for the same timeline.
						finishedUpdating = false;
						SynchronizeAsync(remote, local, stateHandler, synchronizationDirection, server, getServer, serverId, timelineSchemaName, serverTimelineUniqueKey);
					}
				}
				catch (Exception exception)
				{
					ApplicationLog.WriteError(exception);
					_statusChangedSubject.OnNext(new SynchronizationStatusChanged(serverId, SynchronizationEntityType.Timeline, timelineSchemaName, SynchronizationStatusChangeType.ErrorOccured, null, exception));
				}
				finally
				{
					if (finishedUpdating)
					{
						using (await _lock.LockAsync(serverId))
						{
							if (_updatingSynchronizationShares.TryRemove(serverTimelineUniqueKey, out _))
							{
								OnUpdatingSynchronizationSharesChanged();
							}
						}
					}

					// Runs even when a retry was started above.
					if (HasServerOrUserChanged(getServer(), server))
					{
						// User may have changed before a timeline was changed
						SynchronizeAsync(getServer).Forget();
					}
				}
			}
		}

		/// <summary>
		/// Base gate used by the other checks and by the timeline retry.
		/// </summary>
		private bool ContinueSync(SettingsServer server)
		{
			if (!Licensing.License.Current.SupportsAllFeatures())
			{
				return false;
			}

			// server?.IsSyncPaused is null for a null server, so the != false test rejects both a
			// null server and a paused one.
			if (server?.IsSyncPaused != false)
			{
				return false;
			}

			return true;
		}

		private bool ContinueSync(SettingsServer server, SettingsServer oldServer, string timelineSchemaName)
		{
			if (!ContinueSync(server))
			{
				return false;
			}

			// Requires the timeline to still exist in current settings and the URL and user to
			// match the snapshot; the change test doesn't depend on t, so a change fails the check
			// for every timeline.
			if (!server.Timelines.Any(t => t.SchemaName == timelineSchemaName && !HasServerOrUserChanged(server, oldServer)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Screenshot counterpart of the timeline check: publishing must still be on and the URL
		/// and user unchanged.
		/// </summary>
		private bool ContinueScreenshotSync(SettingsServer server, SettingsServer oldServer)
		{
			if (!ContinueSync(server))
			{
				return false;
			}

			if (!server.PublishScreenshots)
			{
				return false;
			}

			if (HasServerOrUserChanged(server, oldServer))
			{
				return false;
			}

			return true;
		}

		private bool HasServerOrUserChanged(SettingsServer server, SettingsServer oldServer)
		{
			// Comparison ignores case, so changing only the letter case of the URL or username
			// isn't a change; a null current server counts as changed, and oldServer must not be
			// null.
			return server == null || !oldServer.Url.EqualsIgnoringCase(server.Url) || !oldServer.Username.EqualsIgnoringCase(server.Username);
		}

		/// <summary>
		/// Called after every add or remove. The count is read and the event set under one lock, so
		/// calls for different servers cannot leave the event signalled while a key remains.
		/// </summary>
		private void OnUpdatingSynchronizationSharesChanged()
		{
			lock (_updatingSynchronizationShares)
			{
				if (_updatingSynchronizationShares.Count > 0)
				{
					_idleSynchronizationStateManualResetEvent.SafeReset();
				}
				else
				{
					_idleSynchronizationStateManualResetEvent.SafeSet();
				}
			}
		}
	}
}
