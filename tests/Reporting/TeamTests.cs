using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Autofac;
using Shared.Storage.DocumentDb;
using Shared.Storage.Teams;
using Xunit;

namespace CyveTor.Tests.Reporting
{
    public class TeamTests
    {
        private static readonly CancellationToken None = CancellationToken.None;

        /// <summary>
        /// Keeps every TeamSaved notification in the order it arrived.
        /// </summary>
        private class Saves : IObserver<TeamSaved>
        {
            public readonly List<TeamSaved> All = new List<TeamSaved>();
            public void OnNext(TeamSaved value) => All.Add(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        [Fact]
        public void TeamsAreSavedReadAndDeletedAndAStaleSaveIsRefused()
        {
            using (var host = new ReportingHost())
            {
                var saves = new Saves();
                var teams = new TeamDatabase(host.Container.Resolve<DocumentDatabase>(), saves);

                // Member 5 is given twice, once with "PC" and once with null. It reads back once,
                // with null. As the asserts show, that entry then includes any second value.
                var created = teams.SaveAsync(Team.CreateNew("Dev").AddMembers(new TeamMember(5, "PC"), new TeamMember(5, null), new TeamMember(6, "PC")), None).Result;
                var renamed = teams.SaveAsync(created.UpdateName("Devs"), None).Result;

                var read = teams.GetAsync(created.TeamId, None).Result;
                Assert.Equal("Devs", read.Name);
                Assert.Equal(new[] { new TeamMember(5, null), new TeamMember(6, "PC") }, read.Members);
                Assert.True(read.Includes(5, "Laptop"));
                // `created` still has the timestamp from before the rename, so this save is
                // refused. Wait wraps the DBConcurrencyException in an AggregateException.
                Assert.IsType<DBConcurrencyException>(Assert.Throws<AggregateException>(() => teams.SaveAsync(created.UpdateName("Old"), None).Wait()).InnerException);

                teams.DeleteAsync(created.TeamId, None).Wait();
                Assert.Empty(teams.GetAllAsync(None).Result);
                // Three notifications: the create (with no Before), the rename and the delete. The
                // refused save adds none.
                Assert.Equal(new[] { (string)null, "Dev", "Devs" }, new[] { saves.All[0].Before?.Name, saves.All[1].Before.Name, saves.All[2].Before.Name });
                Assert.Null(saves.All[2].After);
                // The delete reports the renamed team as its Before, timestamp included.
                Assert.Equal(renamed.Timestamp, saves.All[2].Before.Timestamp);
            }
        }
    }
}
