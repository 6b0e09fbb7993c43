/*
 * Stores teams as documents of type "Team" and reports each create, update and delete to an
 * observer as a before/after pair. The constructor sets up the mapping once. SaveAsync chooses
 * create or update from the timestamp, and reads rebuild Team values through TeamDto.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Teams
{
	public class TeamDatabase
	{
		private readonly DocumentDatabase _documentDatabase;
		private readonly IObserver<TeamSaved> _teamSavedObserver;

		public TeamDatabase(DocumentDatabase documentDatabase, IObserver<TeamSaved> teamSavedObserver)
		{
			_documentDatabase = documentDatabase;
			_teamSavedObserver = teamSavedObserver;

			// Each write's timestamp is the stored one parsed and advanced to its next value. The
			// timestamp stays out of the document body, and the callback below restores it, the
			// update time and TeamId (parsed from the document id) from metadata.
			_documentDatabase.Configure(DocumentConfiguration.Create<TeamDto>()
				.SetDocumentType("Team")
				.SetId(a => a.TeamId, false)
				.SetComputedTimestamp(
					storedValue => storedValue.Timestamp,
					newStoredValue => RandomSequence.Parse(newStoredValue).Next().Format())
				.SetUpdatedUtcTime(a => a.UpdatedUtcTime, false)
				.DoNotSerialize(u => u.Timestamp)
				.SetUpdateDocumentMetadata((ca, dm) =>
				{
					ca.TeamId = int.Parse(dm.Id);
					ca.Timestamp = dm.Timestamp;
					ca.UpdatedUtcTime = dm.UpdatedUtcTime;
					return ca;
				}));
		}

		public async Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
		{
			TeamDto teamDto = TeamDto.Create(team);

			Team teamBeforeSave;
			TeamDto savedTeamDto;
			// A null timestamp means the team was never saved. For updates the current state is
			// read first, so the observer receives it and a missing team fails with a concurrency
			// error.
			if (team.Timestamp == null)
			{
				teamBeforeSave = null;
				savedTeamDto = await _documentDatabase.CreateAsync(teamDto, cancellationToken).ConfigureAwait(false);
			}
			else
			{
				teamBeforeSave = await GetAsync(team.TeamId, cancellationToken).ConfigureAwait(false);
				if (teamBeforeSave == null)
				{
					throw new DBConcurrencyException($"Team not found: {team.TeamId}");
				}

				savedTeamDto = await _documentDatabase.UpdateAsync(teamDto, cancellationToken).ConfigureAwait(false);
			}

			Team savedTeam = savedTeamDto?.CreateTeam();
			// A create reports a null before-state, and a delete reports a null after-state.
			_teamSavedObserver.OnNext(new TeamSaved(teamBeforeSave, savedTeam));
			return savedTeam;
		}

		public async Task DeleteAsync(int teamId, CancellationToken cancellationToken)
		{
			Team teamBeforeSave = await GetAsync(teamId, cancellationToken).ConfigureAwait(false);
			if (teamBeforeSave == null)
			{
				// Deleting an absent team does nothing and sends no notification.
				return;
			}

			await _documentDatabase.DeleteAsync<TeamDto>(DocumentQuery.All.WithIds(teamId.ToString()), cancellationToken)
				.ConfigureAwait(false);

			_teamSavedObserver.OnNext(new TeamSaved(teamBeforeSave, null));
		}

		public async Task<Team> GetAsync(int teamId, CancellationToken cancellationToken)
		{
			// SingleOrDefault throws if more than one document matches the id.
			return (await _documentDatabase.GetAsync<TeamDto>(DocumentQuery.All.WithIds(teamId.ToString()), cancellationToken)
				.ConfigureAwait(false))
				.Select(t => t.CreateTeam())
				.SingleOrDefault();
		}

		public async Task<Team[]> GetAllAsync(CancellationToken cancellationToken)
		{
			return (await _documentDatabase.GetAsync<TeamDto>(DocumentQuery.All, cancellationToken).ConfigureAwait(false))
				.Select(t => t.CreateTeam())
				.ToArray();
		}
	}
}
