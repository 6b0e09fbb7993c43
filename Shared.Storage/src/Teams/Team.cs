/*
 * Models a team as an immutable value: every edit returns a new Team from the private constructor,
 * and each member-changing method goes through CreateFromValues, so the member list is
 * deduplicated the same way every time. Id, timestamp and update time carry over unchanged through
 * these edits. A team from CreateNew has id 0 and a null timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Storage.Teams
{
	public class Team
	{
		public int TeamId { get; }

		public string Name { get; }

		public TeamMember[] Members { get; }

		public RandomSequence Timestamp { get; }

		public DateTime UpdatedUtcTime { get; }

		private Team(
			int teamId,
			string name,
			TeamMember[] members,
			RandomSequence timestamp,
			DateTime updatedUtcTime)
		{
			TeamId = teamId;
			Name = name;
			// A null list becomes empty, so Members is never null and Includes can enumerate it
			// without checks.
			Members = members ?? new TeamMember[0];
			Timestamp = timestamp;
			UpdatedUtcTime = updatedUtcTime;
		}

		public static Team CreateNew(string teamName)
		{
			return new Team(
				teamId: 0,
				name: teamName,
				members: null,
				timestamp: null,
				updatedUtcTime: DateTime.UtcNow);
		}

		public static Team CreateFromValues(
			int teamId,
			string name,
			IEnumerable<TeamMember> members,
			RandomSequence timestamp,
			DateTime updatedUtcTime)
		{
			return new Team(
				teamId,
				name,
				GetDistinctMembers(members).ToArray(),
				timestamp,
				updatedUtcTime);
		}

		public bool Includes(TeamMember member)
		{
			return Includes(member.UserId, member.DeviceName);
		}

		public bool Includes(int memberId, string deviceName)
		{
			return Members.Any(m => m.Includes(memberId, deviceName));
		}

		public Team UpdateName(string newName)
		{
			// Returns the same instance when the name is unchanged, so a reference comparison
			// shows whether anything was edited.
			return newName != Name ?
				new Team(TeamId, newName, Members, Timestamp, UpdatedUtcTime) :
				this;
		}

		public Team AddMembers(params TeamMember[] members)
		{
			return AddMembers(members.AsEnumerable());
		}

		public Team AddMembers(IEnumerable<TeamMember> members)
		{
			return SetMembers(Members.Concat(members));
		}

		public Team SetMembers(params TeamMember[] members)
		{
			return SetMembers(members.AsEnumerable());
		}

		public Team SetMembers(IEnumerable<TeamMember> members)
		{
			return CreateFromValues(TeamId, Name, members, Timestamp, UpdatedUtcTime);
		}

		public Team RemoveMember(int memberId)
		{
			// Drops every entry with this user id, whatever its device name.
			return SetMembers(Members.Where(m => m.UserId != memberId));
		}

		private static IEnumerable<TeamMember> GetDistinctMembers(IEnumerable<TeamMember> members)
		{
			if (members == null)
			{
				return Enumerable.Empty<TeamMember>();
			}

			var inputMembers = members.Distinct().ToArray();

			// An entry with a null device name stands for the whole user, and it displaces that
			// user's device-specific entries.
			var membersWithAllSourceNames = inputMembers
				.Where(m => m.DeviceName == null)
				.ToDictionary(m => m.UserId);

			// For example, input (5,null),(5,"pc"),(6,"pc") yields (5,null),(6,"pc").
			return membersWithAllSourceNames.Values
				.Concat(inputMembers.Where(m => m.DeviceName != null && !membersWithAllSourceNames.ContainsKey(m.UserId)));
		}
	}
}
