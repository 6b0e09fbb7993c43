using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.TagCombinations
{
    /// <summary>
    /// Database interface for tag combination lists.
    /// </summary>
    public interface ITagCombinationListDatabase
    {
        /// <summary>
        /// Gets all tag combination lists.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Array of tag combination lists.</returns>
        Task<TagCombinationList[]> GetAllTagCombinationListsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets a tag combination list by ID.
        /// </summary>
        /// <param name="tagCombinationListId">Tag combination list ID.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Tag combination list.</returns>
        Task<TagCombinationList> GetTagCombinationListAsync(int tagCombinationListId, CancellationToken cancellationToken);

        /// <summary>
        /// Saves a tag combination list.
        /// </summary>
        /// <param name="tagCombinationList">Tag combination list to save.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Saved tag combination list.</returns>
        Task<TagCombinationList> SaveTagCombinationListAsync(TagCombinationList tagCombinationList, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes a tag combination list.
        /// </summary>
        /// <param name="tagCombinationListId">Tag combination list ID.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task DeleteTagCombinationListAsync(int tagCombinationListId, CancellationToken cancellationToken);
    }
}
