using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.TagCombinations
{
    /// <summary>
    /// Tag combination lists as "TagCombinationList" documents: a new list gets its id from the document
    /// sequence, a stored one is updated only from the revision it was read at.
    /// </summary>
    public class TagCombinationListDatabase : ITagCombinationListDatabase
    {
        private readonly DocumentDatabase _documentDatabase;

        public TagCombinationListDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            _documentDatabase.Configure(DocumentConfiguration.Create<TagCombinationList>()
                .SetDocumentType("TagCombinationList")
                .SetId(l => l.TagCombinationListId, true)
                .SetComputedTimestamp(l => l.Timestamp, t => RandomSequence.Parse(t).Next().Format())
                .DoNotSerialize(l => l.Timestamp)
                .SetUpdateDocumentMetadata((l, metadata) =>
                {
                    l.TagCombinationListId = int.Parse(metadata.Id);
                    l.Timestamp = metadata.Timestamp;
                    return l;
                }));
        }

        public Task<TagCombinationList[]> GetAllTagCombinationListsAsync(CancellationToken cancellationToken) =>
            _documentDatabase.GetAsync<TagCombinationList>(DocumentQuery.All, cancellationToken);

        public async Task<TagCombinationList> GetTagCombinationListAsync(int tagCombinationListId, CancellationToken cancellationToken) =>
            (await _documentDatabase.GetAsync<TagCombinationList>(DocumentQuery.All.WithIds(tagCombinationListId.ToString()), cancellationToken).ConfigureAwait(false))
            .SingleOrDefault();

        public Task<TagCombinationList> SaveTagCombinationListAsync(TagCombinationList tagCombinationList, CancellationToken cancellationToken) =>
            tagCombinationList.Timestamp == null
                ? _documentDatabase.CreateAsync(tagCombinationList, cancellationToken)
                : _documentDatabase.UpdateAsync(tagCombinationList, cancellationToken);

        public Task DeleteTagCombinationListAsync(int tagCombinationListId, CancellationToken cancellationToken) =>
            _documentDatabase.DeleteAsync<TagCombinationList>(DocumentQuery.All.WithIds(tagCombinationListId.ToString()), cancellationToken);
    }
}
