using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Synchronization;

namespace CyveTor.Client.Storage.Synchronization
{
	/// <summary>
	/// Synchronizes one local timeline with a server in batches. A timeline homed on this device is pushed
	/// (the server's copy is created first when missing); with Pull, a timeline homed elsewhere is brought
	/// into a local replica. Each batch is appended only after the last change id the other side is known
	/// to hold, so neither side takes a batch built on a stale view.
	/// </summary>
	public class TimelineSynchronizationService
	{
		/// <summary>
		/// Pushes when the local timeline exists and is homed on this environment, whatever the
		/// direction. Otherwise it pulls only when the direction is Pull, and does nothing
		/// otherwise. overwriteIfExists only matters on push; the filter provider only on pull.
		/// </summary>
		public async Task SynchronizeAsync(IRemoteTimelineSynchronizationDatabase remote, ILocalTimelineSynchronizationDatabase local,
			ITimelineSynchronizationStateHandler stateHandler, TimelineSynchronizationDirection direction, int maxChangeCount, bool overwriteIfExists,
			ITimelineSynchronizerMaxChangeIdFilterProvider maxChangeIdFilterProvider, Func<bool> continueFunc, Action<int> progress,
			CancellationToken cancellationToken)
		{
			var timelineKey = local.TimelineKey;
			var localState = await local.GetTimelineStateAsync(timelineKey, cancellationToken).ConfigureAwait(false);

			if (localState != null && localState.HomeEnvironment.EnvironmentId == local.EnvironmentId)
			{
				await PushAsync(remote, local, stateHandler, localState, maxChangeCount, overwriteIfExists, continueFunc, progress, cancellationToken).ConfigureAwait(false);
			}
			else if (direction == TimelineSynchronizationDirection.Pull)
			{
				await PullAsync(remote, local, stateHandler, localState, maxChangeCount, maxChangeIdFilterProvider, continueFunc, progress, cancellationToken).ConfigureAwait(false);
			}
		}

		private static async Task PushAsync(IRemoteTimelineSynchronizationDatabase remote, ILocalTimelineSynchronizationDatabase local,
			ITimelineSynchronizationStateHandler stateHandler, TimelineSynchronizationState localState, int maxChangeCount, bool overwriteIfExists,
			Func<bool> continueFunc, Action<int> progress, CancellationToken cancellationToken)
		{
			var timelineKey = localState.TimelineKey;
			// A missing server copy is created as master before the first batch, so remoteState is
			// never null in the loop.
			var remoteState = await remote.GetTimelineStateAsync(timelineKey, cancellationToken).ConfigureAwait(false)
				?? await remote.CreateTimelineMasterAsync(timelineKey, localState.Name, localState.SchemaType, false, overwriteIfExists, cancellationToken).ConfigureAwait(false);

			var count = 0;
			// continueFunc is asked before each batch, so a stop request takes effect between
			// batches, never inside one.
			while (continueFunc())
			{
				// Only changes after the server's last known change id, at most maxChangeCount of
				// them.
				var batch = await local.GetNewPublicChangesAsync(timelineKey, remoteState.LastChangeId, maxChangeCount, cancellationToken).ConfigureAwait(false);
				if (batch == null || batch.Changes.Length == 0) break;

				// The server's last change id is passed as the base of the batch. The returned
				// state becomes the base for the next batch.
				remoteState = await remote.AddPublicChangesAsync(timelineKey, localState.SchemaType, localState.HomeEnvironment.EnvironmentId,
					remoteState.LastChangeId, batch.Changes, null, cancellationToken).ConfigureAwait(false);
				await stateHandler.SetStateAsync(remoteState, cancellationToken).ConfigureAwait(false);
				count += batch.Changes.Length;
				// progress gets the running total, not the batch size.
				progress?.Invoke(count);
			}
		}

		private static async Task PullAsync(IRemoteTimelineSynchronizationDatabase remote, ILocalTimelineSynchronizationDatabase local,
			ITimelineSynchronizationStateHandler stateHandler, TimelineSynchronizationState localState, int maxChangeCount,
			ITimelineSynchronizerMaxChangeIdFilterProvider maxChangeIdFilterProvider, Func<bool> continueFunc, Action<int> progress,
			CancellationToken cancellationToken)
		{
			var timelineKey = local.TimelineKey;
			var remoteState = await remote.GetTimelineStateAsync(timelineKey, cancellationToken).ConfigureAwait(false);
			// A pull needs the server's copy; it is never created from here.
			if (remoteState == null) throw new TimelineSynchronizationException("Timeline '" + timelineKey + "' is not on the server.");

			if (localState == null)
			{
				// With no local copy, a replica is made from the server's state before any changes
				// are added.
				localState = await local.CreateTimelineReplicaAsync(remoteState, cancellationToken).ConfigureAwait(false);
			}
			else if (localState.HomeEnvironment.EnvironmentId != remoteState.HomeEnvironment.EnvironmentId)
			{
				// A local timeline with another home is not a replica of the server's timeline and
				// must not take its changes.
				throw new LocalTimelineNotReplicaException(timelineKey);
			}

			var count = 0;
			var stop = false;
			// stop, set by the filter provider, ends the loop after the current batch has been
			// stored.
			while (!stop && continueFunc())
			{
				var batch = await remote.GetNewPublicChangesAsync(timelineKey, localState.LastChangeId, maxChangeCount, cancellationToken).ConfigureAwait(false);
				if (batch == null) throw new TimelineSynchronizationException("Timeline '" + timelineKey + "' is not on the server.");

				var changes = batch.Changes;
				if (maxChangeIdFilterProvider != null && changes.Length > 0)
				{
					// Changes up to and including the one with the given id; none given keeps them all.
					var maxChangeId = maxChangeIdFilterProvider.GetMaxChangeId(changes, out stop);
					// Example: change ids 5, 6, 7, 8 with max id 6 give index 1, keeping 5 and 6.
					// An id not in the batch gives -1, so nothing is kept and the loop ends.
					var last = maxChangeId == null ? changes.Length - 1 : Array.FindIndex(changes, c => maxChangeId.Equals(c.ChangeId));
					changes = changes.Take(last + 1).ToArray();
				}
				if (changes.Length == 0) break;

				localState = await local.AddPublicChangesAsync(timelineKey, remoteState.SchemaType, remoteState.HomeEnvironment.EnvironmentId,
					localState.LastChangeId, changes, null, cancellationToken).ConfigureAwait(false);
				// Records the server state that came with the batch, not the local state just
				// returned.
				await stateHandler.SetStateAsync(batch.TimelineSynchronizationState, cancellationToken).ConfigureAwait(false);
				count += changes.Length;
				progress?.Invoke(count);
			}
		}
	}
}
