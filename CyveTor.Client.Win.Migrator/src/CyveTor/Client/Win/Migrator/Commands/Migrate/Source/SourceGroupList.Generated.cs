/*
 * Immutable group list record: its id, a delete-when-not-used flag, an optional color and the ids
 * of its member groups, all fixed by the constructor and exposed through getters.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
public partial class SourceGroupList
{
private readonly int _groupListId;
public int GroupListId { get { return _groupListId; } }
private readonly bool _deleteWhenNotUsed;
public bool DeleteWhenNotUsed { get { return _deleteWhenNotUsed; } }
private readonly int? _color;
public int? Color { get { return _color; } }
private readonly int[] _groupIds;
public int[] GroupIds { get { return _groupIds; } }

public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
{
_groupListId = groupListId;
_deleteWhenNotUsed = deleteWhenNotUsed;
_color = color;
_groupIds = groupIds;
}
}
}
